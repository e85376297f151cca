/*
 * Wraps the native library pac_i8088W.dll for a PWM and digital-input module addressed by slot,
 * and where given, by channel. Each public method forwards its arguments unchanged to a matching
 * P/Invoke declaration in the private NativeMethods class and returns the native short result as
 * is, with no checking or translation. The class holds no fields, so any state between calls lives
 * in the native library. LibDate is the one method that reshapes data: it gives the native side a
 * byte buffer and turns the bytes into a string through AscArr2Str.
 */
using System;
using System.Text;

namespace pac8088WNet
{
    /// <summary>
    /// Static-only wrapper. Callers read success or failure from the short each method returns,
    /// because no method here throws on its own or inspects that value.
    /// </summary>
    public class pac8088W
    {
        public static short LibVersion()
        {
            return NativeMethods.pac_i8088W_GetLibVersion();
        }

        public static short FirmwareVersion(int slot)
        {
            return NativeMethods.pac_i8088W_GetFirmwareVersion(slot);
        }

        /// <summary>
        /// The 32-byte buffer is new and zero-filled on each call. Bytes the native side does not
        /// write stay zero, and AscArr2Str trims them. For example, a buffer starting 0x41, 0x42
        /// followed by zeros gives "AB".
        /// </summary>
        public static string LibDate()
        {
            byte[] libDate = new byte[32];
            NativeMethods.pac_i8088W_GetLibDate(libDate);
            return AscArr2Str(libDate);
        }

        public static short Init(int slot)
        {
            return NativeMethods.pac_i8088W_Init(slot);
        }

        /// <summary>
        /// Only trailing zeros are removed, so a zero byte in the middle stays in the string. Bytes
        /// above 0x7F are not ASCII and come out as '?' through the default ASCII decoder fallback.
        /// </summary>
        static string AscArr2Str(byte[] b)
        {
            // Widens each byte from ASCII to UTF-16 and decodes the whole result, one character per
            // byte; the zero padding after the text is trimmed.
            return Encoding.Unicode.GetString(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, b)).TrimEnd('\0');
        }

        /// <summary>
        /// Reads the buffer as UTF-16 little-endian, two bytes per character, so 0x41, 0x00, 0x42,
        /// 0x00 gives "AB". Unlike AscArr2Str, it keeps any zero characters. With an odd length,
        /// the last lone byte decodes to U+FFFD.
        /// </summary>
        public static string Arr2Str(byte[] buffer)
        {

            return Encoding.Unicode.GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Hi and Lo are passed through as raw counts. No conversion from frequency or duty is done
        /// here.
        /// </summary>
        public static short SetPWMDutyCount(int slot, int ch, uint Hi, uint Lo)
        {
            return NativeMethods.pac_i8088W_SetPWMDutyCount(slot, ch, Hi, Lo);
        }

        /// <summary>
        /// Whole-number form. Frequency is a uint and duty a ushort, both passed unchanged.
        /// </summary>
        public static short SetPWMDuty(int slot, int ch, uint hz, ushort duty)
        {
            return NativeMethods.pac_i8088W_SetPWMDuty(slot, ch, hz, duty);
        }

        /// <summary>
        /// Uses the same uint/ushort pair as GetRealPWMDuty_Deci below, so values read back there
        /// can be compared with what was set here.
        /// </summary>
        public static short SetPWMDuty_Deci(int slot, int ch, uint deci_Hz, ushort deci_duty)
        {
            return NativeMethods.pac_i8088W_SetPWMDuty_Deci(slot, ch, deci_Hz, deci_duty);
        }

        /// <summary>
        /// Both values go across as 32-bit floats. There is no rounding or range check on the
        /// managed side.
        /// </summary>
        public static short SetPWMDuty_Float(int slot, int ch, float f_hz, float f_duty)
        {
            return NativeMethods.pac_i8088W_SetPWMDuty_Float(slot, ch, f_hz, f_duty);
        }

        /// <summary>
        /// Both ref arguments are passed as pointers to the caller's variables. The native call
        /// writes its results into them, and their starting values do not matter to this wrapper.
        /// </summary>
        public static short GetRealPWMDuty_Deci(int slot, int ch, ref uint deci_Hz, ref ushort deci_duty)
        {
            return NativeMethods.pac_i8088W_GetRealPWMDuty_Deci(slot, ch, ref deci_Hz, ref deci_duty);
        }

        public static short SetPWMCountMode(int slot, int ch, byte countMode)
        {
            return NativeMethods.pac_i8088W_SetPWMCountMode(slot, ch, countMode);
        }

        public static short SetBurstCount(int slot, int ch, ushort burstCount)
        {
            return NativeMethods.pac_i8088W_SetBurstCount(slot, ch, burstCount);
        }

        /// <summary>
        /// Start and stop act on one channel. Sync_Start and Sync_Stop below take only the slot.
        /// </summary>
        public static short PWM_Start(int slot, int ch)
        {
            return NativeMethods.pac_i8088W_PWM_Start(slot, ch);
        }

        public static short PWM_Stop(int slot, int ch)
        {
            return NativeMethods.pac_i8088W_PWM_Stop(slot, ch);
        }


        public static short SetSyncChannel(int slot, int ch, short enBit)
        {
            return NativeMethods.pac_i8088W_SetSyncChannel(slot, ch, enBit);
        }

        /// <summary>
        /// Takes the array by ref but hands the native call its elements, so the native call fills
        /// the caller's own array.
        /// </summary>
        public static short GetSyncChannel(int slot, int ch, ref short[] sycArr)
        {
            // No length goes with the array, so the caller allocates it with enough elements
            // before the call.
            return NativeMethods.pac_i8088W_GetSyncChannel(slot, ch, sycArr);
        }

        public static short Sync_Start(int slot)
        {
            return NativeMethods.pac_i8088W_Sync_Start(slot);
        }

        public static short Sync_Stop(int slot)
        {
            return NativeMethods.pac_i8088W_Sync_Stop(slot);
        }

        /// <summary>
        /// The trigger state is a plain int. GetHardwareTrigChannel reads it back through a ref of
        /// the same type.
        /// </summary>
        public static short SetHardwareTrigChannel(int slot, int ch, int triggerState)
        {
            return NativeMethods.pac_i8088W_SetHardwareTrigChannel(slot, ch, triggerState);
        }        

        public static short GetHardwareTrigChannel(int slot, int ch, ref int triggerState)
        {
            return NativeMethods.pac_i8088W_GetHardwareTrigChannel(slot, ch, ref triggerState);
        }

        /// <summary>
        /// diVal comes back through the ref. diBitArr is filled in place, so the caller allocates
        /// it, and no length is passed.
        /// </summary>
        public static short GetDI(int slot, ref int diVal, int[] diBitArr)
        {
            return NativeMethods.pac_i8088W_GetDI(slot, ref diVal, diBitArr);
        }

        /// <summary>
        /// Same pattern as GetDI: one value by ref, plus a caller-allocated int array that the
        /// native side writes into.
        /// </summary>
        public static short GetPWMActiveState(int slot, ref int pwmOutputState, int[] activeArray)
        {
            return NativeMethods.pac_i8088W_GetPWMActiveState(slot, ref pwmOutputState, activeArray);            
        }

        public static short SetLowPassFilter(int slot, int val)
        {
            return NativeMethods.pac_i8088W_SetLowPassFilter(slot, val);
        }

        /// <summary>
        /// The filter setting is returned through the ref argument, not through the return value,
        /// which carries the status as in the other calls.
        /// </summary>
        public static short GetLowPassFilter(int slot, ref int val)
        {
            return NativeMethods.pac_i8088W_GetLowPassFilter(slot, ref val);
        }

        public static short SetPowerOnMode(int slot, short mode)
        {
            return NativeMethods.pac_i8088W_SetPowerOnMode(slot, mode);
        }

        /// <summary>
        /// The setting comes back through the ref argument. The short return value stays the call's
        /// status.
        /// </summary>
        public static short GetPowerOnMode(int slot, ref short mode)
        {
            return NativeMethods.pac_i8088W_GetPowerOnMode(slot, ref mode);
        }

        /// <summary>
        /// DOval is a full 32-bit value handed over unchanged. ReadPowerOnValue returns it through
        /// a ref UInt32.
        /// </summary>
        public static short WritePowerOnValue(int slot, UInt32 DOval)
        {
            return NativeMethods.pac_i8088W_WritePowerOnValue(slot, DOval);
        }

        public static short ReadPowerOnValue(int slot, ref UInt32 DOval)
        {
            return NativeMethods.pac_i8088W_ReadPowerOnValue(slot, ref DOval);
        }

        /// <summary>
        /// Same shape as WritePowerOnValue, but for the safe value. ReadSafeValue reads it back.
        /// </summary>
        public static short WriteSafeValue(int slot, UInt32 DOval)
        {
            return NativeMethods.pac_i8088W_WriteSafeValue(slot, DOval);
        }

        public static short ReadSafeValue(int slot, ref UInt32 DOval)
        {
            return NativeMethods.pac_i8088W_ReadSafeValue(slot, ref DOval);
        }
        /// <summary>
        /// Takes three settings in one call. GetModuleWDTConfig returns the same three, with
        /// matching types, through refs.
        /// </summary>
        public static short SetModuleWDTConfig(int slot, short enStatus, UInt16 wdtTimeout, int is_Overwrite)
        {
            return NativeMethods.pac_i8088W_SetModuleWDTConfig(slot, enStatus, wdtTimeout, is_Overwrite);
        }

        public static short GetModuleWDTConfig(int slot, ref short enStatus, ref UInt16 wdtTimeout, ref int is_Overwrite)
        {
            return NativeMethods.pac_i8088W_GetModuleWDTConfig(slot, ref enStatus, ref wdtTimeout, ref is_Overwrite);
        }

        public static short RefreshModuleWDT(int slot)
        {
            return NativeMethods.pac_i8088W_RefreshModuleWDT(slot);
        }

        /// <summary>
        /// Unlike the other getters, the status comes back as the return value itself, with no ref
        /// argument.
        /// </summary>
        public static short GetModuleWDTStatus(int slot)
        {
            return NativeMethods.pac_i8088W_GetModuleWDTStatus(slot);
        }

        public static short ResetModuleWDT(int slot)
        {
            return NativeMethods.pac_i8088W_ResetModuleWDT(slot);
        }

        /// <summary>
        /// Private, so only the wrappers above can reach these entry points. The DLL is located and
        /// each function is bound on its first call. A missing DLL throws DllNotFoundException
        /// there, and a missing function name throws EntryPointNotFoundException.
        /// </summary>
        private class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetLibVersion();

            /// <summary>
            /// CharSet only governs string and char marshalling. The byte[] here passes as a
            /// pointer to its bytes either way.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
            public static extern void pac_i8088W_GetLibDate(byte[] libDate);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetFirmwareVersion(int Slot);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_Init(int Slot);

            /// <summary>
            /// UInt32 is the same type as the wrapper's uint, so the values cross with no
            /// conversion.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPWMDutyCount(int slot, int ch, UInt32 Hi, UInt32 Lo);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPWMDuty(int slot, int ch, UInt32 hz, UInt16 duty);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPWMDuty_Deci(int slot, int ch, UInt32 deci_Hz, UInt16 deci_duty);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPWMDuty_Float(int slot, int ch, float f_hz, float f_duty);

            /// <summary>
            /// Each ref parameter becomes a pointer that the native function writes through.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetRealPWMDuty_Deci(int slot, int ch, ref UInt32 deci_Hz, ref UInt16 deci_duty);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPWMCountMode(int slot, int ch, byte countMode);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetBurstCount(int slot, int ch, UInt16 burstCount);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_PWM_Start(int slot, int ch);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_PWM_Stop(int slot, int ch);              

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetSyncChannel(int slot, int ch, short enBit);

            /// <summary>
            /// A plain short[] is marshalled as a pointer to its elements, like the int[]
            /// parameters of GetDI and GetPWMActiveState.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetSyncChannel(int slot, int ch, short[] sycArr);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_Sync_Start(int slot);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_Sync_Stop(int slot);     


            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetHardwareTrigChannel(int slot, int ch, int triggerState);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetHardwareTrigChannel(int slot, int ch, ref int triggerState);
            
            
            /// <summary>
            /// The ref int becomes a pointer. The int[] becomes a pointer to its first element, and
            /// changes made by the native side show up in the managed array.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetDI(int slot, ref int diVal, int[] diBitArr);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetPWMActiveState(int slot, ref int pwmOutputState, int[] activeArray);


            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetLowPassFilter(int slot, int val);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetLowPassFilter(int slot, ref int val);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetPowerOnMode(int slot, short mode);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetPowerOnMode(int slot, ref short mode);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_WritePowerOnValue(int slot, UInt32 DOval);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_ReadPowerOnValue(int slot, ref UInt32 DOval);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_WriteSafeValue(int slot, UInt32 DOval);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_ReadSafeValue(int slot, ref UInt32 DOval);
            
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_SetModuleWDTConfig(int slot, short enStatus, UInt16 wdtTimeout, int is_Overwrite);

            /// <summary>
            /// All three ref parameters are passed as pointers, in the same order as in
            /// pac_i8088W_SetModuleWDTConfig.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetModuleWDTConfig(int slot, ref short enStatus, ref UInt16 wdtTimeout, ref int is_Overwrite);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_RefreshModuleWDT(int slot);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_GetModuleWDTStatus(int slot);

            [System.Runtime.InteropServices.DllImport("pac_i8088W.dll")]
            public static extern short pac_i8088W_ResetModuleWDT(int slot); 
        }

    }
}
