using System;
using pac8088WNet;

// Drives one PWM channel: sets its frequency and duty, reads back what the module makes of them,
// then starts and stops it. Usage: example SLOT CHANNEL HZ DUTY_PERCENT
if (args.Length < 4)
{
    Console.WriteLine("usage: example SLOT CHANNEL HZ DUTY_PERCENT");
    return 1;
}
int slot = int.Parse(args[0]);
int ch = int.Parse(args[1]);
uint hz = uint.Parse(args[2]);
ushort duty = ushort.Parse(args[3]);

Console.WriteLine($"Init(slot {slot}): status {pac8088W.Init(slot)}");
Console.WriteLine($"LibVersion: 0x{pac8088W.LibVersion():X4}");
Console.WriteLine($"LibDate: {pac8088W.LibDate()}");
Console.WriteLine($"FirmwareVersion: 0x{pac8088W.FirmwareVersion(slot):X4}");

Console.WriteLine($"SetPWMDuty(ch {ch}, {hz} Hz, {duty} %): status {pac8088W.SetPWMDuty(slot, ch, hz, duty)}");
uint deciHz = 0;
ushort deciDuty = 0;
short status = pac8088W.GetRealPWMDuty_Deci(slot, ch, ref deciHz, ref deciDuty);
Console.WriteLine($"GetRealPWMDuty_Deci: {deciHz / 10.0:0.0} Hz, {deciDuty / 10.0:0.0} %: status {status}");

Console.WriteLine($"PWM_Start: status {pac8088W.PWM_Start(slot, ch)}");
PrintActive();
Console.WriteLine($"PWM_Stop: status {pac8088W.PWM_Stop(slot, ch)}");
PrintActive();
return 0;

void PrintActive()
{
    int state = 0;
    int[] active = new int[8];
    short ret = pac8088W.GetPWMActiveState(slot, ref state, active);
    string word = (state >> ch & 1) == 1 ? "active" : "stopped";
    Console.WriteLine($"GetPWMActiveState: channel {ch} {word} (output state 0x{state:X2}): status {ret}");
}
