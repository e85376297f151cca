/*
 * Exercises the pac8088W wrapper against its native library by checking each setter against its
 * getter and against the timing the module reports back. Two helpers, Real and Active, read back a
 * channel's timing in tenths and the slot's active-channel mask, and fail the test on any nonzero
 * status. The asserted timings fit a one-microsecond tick, so a requested frequency reads back as
 * the nearest whole-tick period. The burst and watchdog tests sleep and time themselves, so each
 * takes seconds.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using pac8088WNet;
using Xunit;

namespace pac8088WNet.Tests
{
    // One class, so xunit runs these one at a time; each test also keeps to slots of its own.
    public class Pac8088WTests
    {
        // The stand-in's extra export: the input lines belong to the outside world.
        [DllImport("pac_i8088W.dll")]
        static extern short StandIn_SetDI(int slot, int mask);

        /// <summary>
        /// Returns frequency and duty in tenths, as in 10000 for 1000.0 Hz and 250 for 25.0 %.
        /// </summary>
        static (uint hz, ushort duty) Real(int slot, int ch)
        {
            uint deciHz = 0;
            ushort deciDuty = 0;
            Assert.Equal(0, pac8088W.GetRealPWMDuty_Deci(slot, ch, ref deciHz, ref deciDuty));
            return (deciHz, deciDuty);
        }

        static int Active(int slot)
        {
            // Every output starts at -1, so an entry the call never writes fails the bit
            // comparison below.
            int state = -1;
            int[] active = { -1, -1, -1, -1, -1, -1, -1, -1 };
            // Each active[i] must equal bit i of state, so the array and the mask can never
            // disagree.
            Assert.Equal(0, pac8088W.GetPWMActiveState(slot, ref state, active));
            for (int i = 0; i < 8; i++)
                Assert.Equal((state >> i) & 1, active[i]);
            return state;
        }

        [Fact]
        public void LibraryIdentity()
        {
            Assert.True(pac8088W.LibVersion() > 0);
            // The date string must be a capitalized three-letter month, a two-character day that
            // may begin with a space, and a four-digit year.
            Assert.Matches(@"^[A-Z][a-z]{2} [ \d]\d \d{4}$", pac8088W.LibDate());
        }

        [Fact]
        public void SlotModule()
        {
            Assert.Equal(0, pac8088W.Init(0));
            Assert.True(pac8088W.FirmwareVersion(0) > 0);
        }

        [Fact]
        public void PwmFrequencyAndDutyReadBackAsTheClockMakesThem()
        {
            // 250 high and 750 low ticks make a 1000-tick period, which is 1000 Hz at 25 %.
            Assert.Equal(0, pac8088W.SetPWMDutyCount(0, 0, 250, 750));
            Assert.Equal((10000u, (ushort)250), Real(0, 0));
            Assert.Equal(0, pac8088W.SetPWMDuty(0, 1, 1000, 50));
            Assert.Equal((10000u, (ushort)500), Real(0, 1));
            // 1234 Hz at 50.5 % becomes 810 ticks, 409 of them high.
            Assert.Equal(0, pac8088W.SetPWMDuty_Deci(0, 2, 12340, 505));
            // 1 000 000 / 810 = 1234.57 Hz, read back as 12346, and 409 / 810 = 50.49 %, read back
            // as 505.
            Assert.Equal((12346u, (ushort)505), Real(0, 2));
            Assert.Equal(0, pac8088W.SetPWMDuty_Float(0, 3, 333.3f, 25.5f));
            // 333.3 Hz gives a 3000-tick period, read back as 333.3 Hz, and 765 of those ticks
            // high give 25.5 %.
            Assert.Equal((3333u, (ushort)255), Real(0, 3));
        }

        [Fact]
        public void BurstEndsByItself()
        {
            // 100 pulses of 10 ms: one second.
            Assert.Equal(0, pac8088W.SetPWMDutyCount(1, 0, 5000, 5000));
            // Count mode 1 makes the channel stop after the burst count set next.
            Assert.Equal(0, pac8088W.SetPWMCountMode(1, 0, 1));
            Assert.Equal(0, pac8088W.SetBurstCount(1, 0, 100));
            var clock = Stopwatch.StartNew();
            Assert.Equal(0, pac8088W.PWM_Start(1, 0));
            // Bit 0 of the mask is channel 0.
            Assert.Equal(1, Active(1));
            // The loop polls every 20 ms but gives up after 20 s, so a burst that never ends fails
            // the next assert instead of hanging.
            while (Active(1) != 0 && clock.ElapsedMilliseconds < 20000)
                Thread.Sleep(20);
            Assert.Equal(0, Active(1));
            // The 990 ms floor leaves a little slack below the one second that 100 pulses take.
            Assert.InRange(clock.ElapsedMilliseconds, 990, 19999);
        }

        [Fact]
        public void ContinuousChannelRunsUntilStopped()
        {
            Assert.Equal(0, pac8088W.SetPWMDuty(2, 5, 1000, 50));
            // Count mode 0 keeps the channel running with no pulse limit.
            Assert.Equal(0, pac8088W.SetPWMCountMode(2, 5, 0));
            Assert.Equal(0, pac8088W.PWM_Start(2, 5));
            Thread.Sleep(100);
            // Channel 5 is still running after 100 ms, which shows up as bit 5, value 32.
            Assert.Equal(1 << 5, Active(2));
            Assert.Equal(0, pac8088W.PWM_Stop(2, 5));
            Assert.Equal(0, Active(2));
        }

        [Fact]
        public void SyncGroupStartsAndStopsTogether()
        {
            Assert.Equal(0, pac8088W.SetSyncChannel(3, 1, 1));
            Assert.Equal(0, pac8088W.SetSyncChannel(3, 2, 1));
            Assert.Equal(0, pac8088W.SetSyncChannel(3, 3, 0));
            short[] arr = { -1, -1 };
            short[] given = arr;
            // The call must hand back the same array and write only its first element, so arr[1]
            // keeps -1.
            Assert.Equal(0, pac8088W.GetSyncChannel(3, 1, ref arr));
            Assert.Same(given, arr);
            Assert.Equal(new short[] { 1, -1 }, arr);
            // The same array is reused, and its first element goes from 1 to 0 for the channel
            // outside the group.
            Assert.Equal(0, pac8088W.GetSyncChannel(3, 3, ref arr));
            Assert.Equal(0, arr[0]);
            // Channel 4 is started on its own, outside the sync group.
            Assert.Equal(0, pac8088W.PWM_Start(3, 4));
            Assert.Equal(0, pac8088W.Sync_Start(3));
            // Bits 1, 2 and 4 are set: the group channels plus channel 4.
            Assert.Equal(0b10110, Active(3));
            Assert.Equal(0, pac8088W.Sync_Stop(3));
            // Sync_Stop stops only channels 1 and 2, so channel 4 keeps running.
            Assert.Equal(0b10000, Active(3));
        }

        [Fact]
        public void HardwareTrigger()
        {
            Assert.Equal(0, pac8088W.SetHardwareTrigChannel(0, 4, 1));
            Assert.Equal(0, pac8088W.SetHardwareTrigChannel(0, 5, 0));
            int trig = -1;
            Assert.Equal(0, pac8088W.GetHardwareTrigChannel(0, 4, ref trig));
            Assert.Equal(1, trig);
            // trig still holds 1 from the last read, so reading 0 shows the call overwrote it.
            Assert.Equal(0, pac8088W.GetHardwareTrigChannel(0, 5, ref trig));
            Assert.Equal(0, trig);
        }

        [Fact]
        public void DigitalInputAndLowPassFilter()
        {
            Assert.Equal(0, StandIn_SetDI(4, 0xA5));
            int di = -1;
            int[] bits = new int[8];
            // GetDI returns the input mask, and bits holds one entry per line, lowest bit first.
            Assert.Equal(0, pac8088W.GetDI(4, ref di, bits));
            Assert.Equal(0xA5, di);
            // 0xA5 is 1010 0101 in binary, which reads 1,0,1,0,0,1,0,1 from bit 0 upward.
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 1, 0, 1 }, bits);
            Assert.Equal(0, pac8088W.SetLowPassFilter(4, 7));
            int filter = -1;
            Assert.Equal(0, pac8088W.GetLowPassFilter(4, ref filter));
            Assert.Equal(7, filter);
        }

        [Fact]
        public void PowerOnAndSafeValues()
        {
            Assert.Equal(0, pac8088W.SetPowerOnMode(5, 1));
            Assert.Equal(0, pac8088W.WritePowerOnValue(5, 0x5A));
            Assert.Equal(0, pac8088W.WriteSafeValue(5, 0xC3));
            short mode = -1;
            uint powerOn = 0, safe = 0;
            Assert.Equal(0, pac8088W.GetPowerOnMode(5, ref mode));
            Assert.Equal(0, pac8088W.ReadPowerOnValue(5, ref powerOn));
            Assert.Equal(0, pac8088W.ReadSafeValue(5, ref safe));
            Assert.Equal((1, 0x5Au, 0xC3u), (mode, powerOn, safe));
        }

        [Fact]
        public void WatchdogFiresAfterTimeoutAndStaysUntilReset()
        {
            // Timeout 2000 here, and the sleeps below, treat it as milliseconds.
            Assert.Equal(0, pac8088W.SetModuleWDTConfig(6, 1, 2000, 1));
            short en = -1;
            ushort timeout = 0;
            int overwrite = -1;
            Assert.Equal(0, pac8088W.GetModuleWDTConfig(6, ref en, ref timeout, ref overwrite));
            Assert.Equal((1, 2000, 1), (en, timeout, overwrite));
            Thread.Sleep(1200);
            // The refresh restarts the countdown, so the next 1200 ms stays short of 2000.
            Assert.Equal(0, pac8088W.RefreshModuleWDT(6));
            Thread.Sleep(1200);
            Assert.Equal(0, pac8088W.GetModuleWDTStatus(6));
            Thread.Sleep(2500);
            // After 2500 ms without a refresh the timeout has passed and the status reads 1.
            Assert.Equal(1, pac8088W.GetModuleWDTStatus(6));
            Assert.Equal(0, pac8088W.RefreshModuleWDT(6));
            // A refresh does not clear the fired status; only ResetModuleWDT does.
            Assert.Equal(1, pac8088W.GetModuleWDTStatus(6));
            Assert.Equal(0, pac8088W.ResetModuleWDT(6));
            Assert.Equal(0, pac8088W.GetModuleWDTStatus(6));
        }

        [Fact]
        public void Arr2StrDecodesUtf16()
        {
            // Encoding.Unicode produces UTF-16 little-endian bytes, and Arr2Str must decode them
            // back.
            Assert.Equal("PWM 50%", pac8088W.Arr2Str(Encoding.Unicode.GetBytes("PWM 50%")));
        }

        [Fact]
        public void SlotOrChannelOutOfRangeIsRefusedAndChangesNothing()
        {
            // These two valid writes set values that the refused calls below must leave in place.
            Assert.Equal(0, pac8088W.SetLowPassFilter(0, 3));
            Assert.Equal(0, pac8088W.SetPWMDutyCount(7, 0, 100, 300));
            // Valid slots and channels run from 0 to 7, so 8 and -1 are refused.
            Assert.NotEqual(0, pac8088W.Init(8));
            Assert.NotEqual(0, pac8088W.SetLowPassFilter(8, 9));
            Assert.NotEqual(0, pac8088W.SetLowPassFilter(-1, 9));
            Assert.NotEqual(0, pac8088W.SetPWMDutyCount(7, 8, 1, 1));
            Assert.NotEqual(0, pac8088W.SetPWMDuty(7, -1, 1000, 50));
            Assert.NotEqual(0, pac8088W.PWM_Start(7, 9));
            int filter = -1;
            Assert.Equal(0, pac8088W.GetLowPassFilter(0, ref filter));
            Assert.Equal(3, filter);
            // 100 + 300 = 400 ticks, which is 2500 Hz at 25 %, unchanged by the refused calls.
            Assert.Equal((25000u, (ushort)250), Real(7, 0));
            Assert.Equal(0, Active(7));
        }

        [Fact]
        public void BadTimingIsRefusedAndKeepsTheCounts()
        {
            uint hz = 0;
            ushort duty = 0;
            // Channel 7 of slot 7 is never given timing in these tests, and reading it fails.
            Assert.NotEqual(0, pac8088W.GetRealPWMDuty_Deci(7, 7, ref hz, ref duty));
            Assert.Equal(0, pac8088W.SetPWMDuty(7, 1, 2000, 25));
            // A zero frequency is refused in all three input forms, and so is a duty over 100 %.
            Assert.NotEqual(0, pac8088W.SetPWMDuty(7, 1, 0, 50));
            Assert.NotEqual(0, pac8088W.SetPWMDuty_Deci(7, 1, 0, 500));
            Assert.NotEqual(0, pac8088W.SetPWMDuty_Float(7, 1, 0f, 50f));
            Assert.NotEqual(0, pac8088W.SetPWMDuty(7, 1, 1000, 101));
            // The channel keeps 2000 Hz at 25 % from the last call that was accepted.
            Assert.Equal((20000u, (ushort)250), Real(7, 1));
        }
    }
}
