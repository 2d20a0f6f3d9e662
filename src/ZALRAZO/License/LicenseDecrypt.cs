/*
 * Wraps a native license module and adds managed helpers that call it. The module supplies the
 * version, the dongle ID, license decryption and USB event hooks. DecryptModule.Initialize passes
 * the shared plugin folder and a folder for the running process width to PathEx.AddtoEnvPath. Core
 * makes its two native calls one at a time behind a single lock. One returns a LicensePacket whose
 * system bits IsSystemEnabled tests, and the other formats a dongle ID as four hex groups. Core
 * also holds result-code names, a 32-round TEA pair for 64-bit blocks, and a lazily found logger
 * whose debug calls compile away unless DEBUG_LICENSE_CORE is defined.
 */
using System;
using System.Runtime.InteropServices;
using ZALRAZO.License;
using ZALRAZO.Utils.IO;
using UnityEngine;

namespace ZALRAZO.License
{
    public static class DecryptModule
    {
        /// <summary>
        /// Every DllImport here, including those in the nested USB class, loads from this one
        /// module name, so changing it moves all entry points at once.
        /// </summary>
        const string modulepath = "License.Decrypt";

        [DllImport(modulepath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetVersion();

        /// <summary>
        /// Fills both fields of serialPacket in place and returns a status that
        /// Core.GetEncryptedPrivateDongleID passes out unchanged as its errorCode.
        /// </summary>
        [DllImport(modulepath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetEncryptedPrivateDongleID(uint productID, ref Core.SerialPacket serialPacket);

        /// <summary>
        /// PhoneSerial is marshalled as a UTF-16 pointer and LicensePacket is filled in place.
        /// privateDongleID defaults to 0 here and in Core.DecryptLicense, which forwards it. The
        /// short result becomes DecryptLicense's errorCode.
        /// </summary>
        [DllImport(modulepath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern short Decrypt(uint productID, [MarshalAs(UnmanagedType.LPWStr)] string PhoneSerial, ref Core.LicensePacket LicensePacket, uint privateDongleID = 0);

        /// <summary>
        /// Set only after the folders have been passed on, so later Initialize calls return without
        /// adding them again.
        /// </summary>
        static bool initialized;

        public static void Initialize()
        {
            if (!initialized)
            {
                var path = "Plugins";
                PathEx.AddtoEnvPath(path, Application.dataPath);

                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, which picks the x86
                // or the x86_64 folder. Any other size adds only the shared Plugins folder.
                if (IntPtr.Size == 4)
                {
                    var paths = "Plugins\\ZALRAZO\\Assets\\_License\\Plugins\\x86";
                    PathEx.AddtoEnvPath(paths, Application.dataPath);
                }
                else if (IntPtr.Size == 8)
                {
                    var paths = "Plugins\\ZALRAZO\\Assets\\_License\\Plugins\\x86_64";
                    PathEx.AddtoEnvPath(paths, Application.dataPath);
                }

                initialized = true;
            }
        }

        /// <summary>
        /// This class is CASE SENSITIVE ONLINE when connecting to the native library, as specified by the WIN32 specification
        /// </summary>
        public static class USB
        {
            /// <summary>
            /// The specified function is called when a drive is attached or removed
            /// </summary>
            /// <param name="bInserted">If bInserted is 1, then it is inserted. If 0, then it is being removed.</param>
            /// <param name="sDrive">the drive letter</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VolumeEventCallback(bool bInserted, [MarshalAs(UnmanagedType.LPWStr)] string sDrive);

            /// <summary>
            /// The specified function is called when a change type event is fired, such as when a cable is connected/disconnected
            /// </summary>
            /// <param name="bInserted">If bInserted is 1, then it is inserted. If 0, then it is being removed.</param>
            /// <param name="ADevType">The device type can be 'CBLU_VOLUME', 'CBLU_MODEM', 'CBLU_NET', 'CBLU_PORT', 'CBLU_HID' and 'CBLU_UNKNOWN'.</param>
            /// <param name="ADriverName">The driver name of the device that corresponds to the drive letter.</param>
            /// <param name="AFriendlyName">The common name of the device that corresponds to the drive letter.</param>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void ChangeEventCallback(bool bInserted, [MarshalAs(UnmanagedType.LPWStr)] string ADevType, [MarshalAs(UnmanagedType.LPWStr)] string ADriverName, [MarshalAs(UnmanagedType.LPWStr)] string AFriendlyName);

            /// <summary>
            /// Registers the specified function to receive notification of volume change events
            /// </summary>
            [DllImport(modulepath, EntryPoint = "RegisterUsbVolumeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int RegisterVolumeEvent([MarshalAs(UnmanagedType.FunctionPtr)] VolumeEventCallback volumeEventCallback);

            /// <summary>
            /// Unregisters the specified function from receiving notifications of volume changes
            /// </summary>
            [DllImport(modulepath, EntryPoint = "UnregisterUsbVolumeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int UnregisterVolumeEvent([MarshalAs(UnmanagedType.FunctionPtr)] VolumeEventCallback volumeEventCallback);

            /// <summary>
            /// Registers the specified function to receive notification of change type events such as when a cable is connected/disconnected
            /// </summary>
            [DllImport(modulepath, EntryPoint = "RegisterUsbChangeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int RegisterChangeEvent([MarshalAs(UnmanagedType.FunctionPtr)] ChangeEventCallback changeEventCallback);

            /// <summary>
            /// Unregisters the specified function from receiving notification of change type events such as when a cable is connected/disconnected
            /// </summary>
            [DllImport(modulepath, EntryPoint = "UnregisterUsbChangeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern int UnregisterChangeEvent([MarshalAs(UnmanagedType.FunctionPtr)] ChangeEventCallback changeEventCallback);
        }
    }

    /// <summary>
    /// Managed layer over DecryptModule: packet layouts and result codes shared with the native
    /// side, plus wrappers that take criticalSection so their native calls never overlap.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Status values from the native module. DecryptLicense reports them as a short,
        /// GetEncryptedPrivateDongleID as a uint, and ResultToString names each one. Values 11 to
        /// 19 have no constant here.
        /// </summary>
        public const int R_SUCCESS = 0;
        public const int R_DGL_NOT_FOUND = 1;
        public const int R_LPT_BUSY = 2;
        public const int R_LPT_OPEN_ERROR = 3;
        public const int R_NO_LPT_PORT_FOUND = 4;
        public const int R_AUTHENTICATION_REQUIRED = 5;
        public const int R_AUTHENTICATION_FAILED = 6;
        public const int R_FUNCTION_NOT_SUPPORTED = 7;
        public const int R_PARAMETER_INVALID = 8;
        public const int R_SIGNATURE_INVALID = 9;
        public const int R_USB_BUSY = 10;
        public const int R_SERIAL_NUMBER_DONT_MATCH = 20;
        public const int R_MISSING_OR_INVALID_CHAR_IN_SERIAL = 21;

        /// <summary>
        /// Returns the constant's own name, so 20 gives "R_SERIAL_NUMBER_DONT_MATCH". Any value
        /// without a case, such as 11 or uint.MaxValue, gives "R_UNKNOWN_CODE".
        /// </summary>
        static string ResultToString(uint value)
        {
            switch (value)
            {
                case R_SUCCESS:
                    return "R_SUCCESS";
                case R_DGL_NOT_FOUND:
                    return "R_DGL_NOT_FOUND";
                case R_LPT_BUSY:
                    return "R_LPT_BUSY";
                case R_LPT_OPEN_ERROR:
                    return "R_LPT_OPEN_ERROR";
                case R_NO_LPT_PORT_FOUND:
                    return "R_NO_LPT_PORT_FOUND";
                case R_AUTHENTICATION_REQUIRED:
                    return "R_AUTHENTICATION_REQUIRED";
                case R_AUTHENTICATION_FAILED:
                    return "R_AUTHENTICATION_FAILED";
                case R_FUNCTION_NOT_SUPPORTED:
                    return "R_FUNCTION_NOT_SUPPORTED";
                case R_PARAMETER_INVALID:
                    return "R_PARAMETER_INVALID";
                case R_SIGNATURE_INVALID:
                    return "R_SIGNATURE_INVALID";
                case R_USB_BUSY:
                    return "R_USB_BUSY";
                case R_SERIAL_NUMBER_DONT_MATCH:
                    return "R_SERIAL_NUMBER_DONT_MATCH";
                case R_MISSING_OR_INVALID_CHAR_IN_SERIAL:
                    return "R_MISSING_OR_INVALID_CHAR_IN_SERIAL";

                default:
                    return "R_UNKNOWN_CODE";
            }
        }

        /// <summary>
        /// Sequential layout with Pack 4 keeps fields in declaration order: the 4-byte dongleID,
        /// then two 2-byte fields, 8 bytes in all. Reordering or retyping a field breaks the match
        /// with what native Decrypt writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct LicensePacket
        {
            /// <summary>
            /// uint
            /// </summary>
             [MarshalAs(UnmanagedType.U4)]
            public uint dongleID;

            /// <summary>
            /// unsigned short
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public ushort applicationID;

            /// <summary>
            /// unsigned short
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public SystemID systemID;
        };

        /// <summary>
        /// Two 4-byte numbers, 8 bytes in all, filled by native GetEncryptedPrivateDongleID.
        /// GetEncryptedPrivateDongleID below splits them into four 16-bit groups.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct SerialPacket
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint numberA;
            [MarshalAs(UnmanagedType.U4)]
            public uint numberB;
        };

        /// <summary>
        /// Each member is one bit, so a license can enable several systems at once; for example,
        /// Classic|Cave is 0x3. The ushort base matches the U2 marshalling of the field in
        /// LicensePacket.
        /// </summary>
        [Flags]
        public enum SystemID : ushort
        {
            Classic = 0x1,
            Cave = 0x2,
            Rift = 0x4,
            Vive = 0x8,
        }

        /// <summary>
        /// True only when every bit of systemID is set in the packet. A packet of 0x3 queried with
        /// Classic|Cave gives 0x3 == 0x3, true, while a query of 0x5 gives 0x1 != 0x5, false. A
        /// query of 0 always returns true.
        /// </summary>
        public static bool IsSystemEnabled(LicensePacket LicensePacket, SystemID systemID)
        {
            return (LicensePacket.systemID & systemID) == systemID;
        }

        /// <summary>
        /// Returns an all-zero packet unless native Decrypt runs. errorCode is -1 when phoneSerial
        /// is null or empty and the native status otherwise, so callers must check errorCode and
        /// not rely on the packet alone.
        /// </summary>
        public static LicensePacket DecryptLicense(uint productID, string phoneSerial, out short errorCode, uint privateDongleID = 0)
        {
            LicensePacket LicensePacket;
            LicensePacket = new LicensePacket();

            // Shares criticalSection with GetEncryptedPrivateDongleID, so the two wrappers never
            // call into the module at the same time.
            lock (criticalSection)
            {
                errorCode = -1;

                if (!string.IsNullOrEmpty(phoneSerial))
                {
                    errorCode = DecryptModule.Decrypt(productID, phoneSerial, ref LicensePacket, privateDongleID);
               }
            }

            return LicensePacket;
        }

        /// <summary>
        /// Returns the two native numbers as four 4-digit uppercase hex groups joined by dashes.
        /// When the library cannot be loaded, errorCode stays uint.MaxValue and the result stays
        /// empty. The string is still built when the native status reports an error.
        /// </summary>
        public static string GetEncryptedPrivateDongleID(uint productID, out uint errorCode)
        {
            errorCode = uint.MaxValue;
            string ret = string.Empty;

            lock (criticalSection)
            {
                SerialPacket serialPacket = new SerialPacket();
                serialPacket.numberA = 0;
                serialPacket.numberB = 0;

                try
                {
                    errorCode = DecryptModule.GetEncryptedPrivateDongleID(productID, ref serialPacket);

                    uint[] serials = new uint[2];
                    serials[0] = serialPacket.numberA;
                    serials[1] = serialPacket.numberB;

                    ushort[] serials16 = new ushort[4];
                    // BlockCopy copies 8 bytes in memory order. On a little-endian machine,
                    // numberA 0x12345678 and numberB 0x9ABCDEF0 become groups 5678, 1234, DEF0 and
                    // 9ABC, giving "5678-1234-DEF0-9ABC".
                    Buffer.BlockCopy(serials, 0, serials16, 0, serials16.Length * sizeof(ushort));

                    for (int i = 0; i < serials16.Length; ++i)
                    {
                        // X4 pads each group to four digits, so 0x00AF prints as 00AF and every
                        // non-empty result is 19 characters long.
                        string temp = string.Format("{0:X4}", serials16[i]);
                        ret += temp;
                        if (i < serials16.Length - 1) ret += "-";
                    }
                }
                catch (DllNotFoundException e)
                {
                    // Only a missing library is caught here; it is logged and the empty string
                    // goes back to the caller.
                    Debug.LogException(e);
                }
            }

            return ret;
        }

        /// <summary>
        /// One TEA block encryption: 32 rounds over the two 32-bit words of InData with the four
        /// key words Key[0..3], written as two words to OutData. All arithmetic wraps modulo 2^32.
        /// </summary>
        public static void TeaEncipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
        {
            uint y = InData[0]; uint z = InData[1]; uint sum = 0; uint delta = 0x9e3779B9;
            uint k0 = Key[0]; uint k1 = Key[1]; uint k2 = Key[2]; uint k3 = Key[3];
            uint n = 32;

            while (n-- > 0) { sum += delta; y += ((z << 4) + k0) ^ (z + sum) ^ ((z >> 5) + k1); z += ((y << 4) + k2) ^ (y + sum) ^ ((y >> 5) + k3); }
            OutData[0] = y; OutData[1] = z;
        }

        /// <summary>
        /// Inverse of TeaEncipher. sum starts at 0xC6EF3720, which is 32 × 0x9E3779B9 modulo 2^32.
        /// Each round undoes the encipher steps in reverse order (z first, then y, then subtract
        /// delta), so deciphering an enciphered block with the same key gives back the input.
        /// </summary>
        public static void TeaDecipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
        {
            uint y = InData[0]; uint z = InData[1]; uint sum = 0xC6EF3720; uint delta = 0x9e3779B9;
            uint k0 = Key[0]; uint k1 = Key[1]; uint k2 = Key[2]; uint k3 = Key[3];
            uint n = 32;
            while (n-- > 0) { z -= ((y << 4) + k2) ^ (y + sum) ^ ((y >> 5) + k3); y -= ((z << 4) + k0) ^ (z + sum) ^ ((z >> 5) + k1); sum -= delta; }
            OutData[0] = y; OutData[1] = z;
        }

        /// <summary>
        /// The one lock taken by DecryptLicense and GetEncryptedPrivateDongleID around their native
        /// calls.
        /// </summary>
        static object criticalSection = new object();
        static ZALRAZO.Utils.Log.ILogger _logger;

        /// <summary>
        /// Looked up on first access through Implementator.Get&lt;ILogging&gt;. If no logging
        /// implementation is found it returns null and tries again on the next access; once found,
        /// the same logger is reused.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();

                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "LICENSE_CORE");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Conditional: without DEBUG_LICENSE_CORE, calls to it and the evaluation of their
        /// arguments are removed from callers.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_LICENSE_CORE")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_LICENSE_CORE")]
        public static void LogLicensePacket(LicensePacket LicensePacket)
        {
        }

        [System.Diagnostics.Conditional("DEBUG_LICENSE_CORE")]
        public static void LogSerialPacket(SerialPacket serialPacket)
        {
        }
    }
}
