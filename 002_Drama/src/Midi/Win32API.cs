using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Midi
{
    /// <summary>
    /// Thin P/Invoke layer over the winmm MIDI functions; the public wrappers fill in size and flag
    /// arguments so callers cannot get them wrong.
    /// </summary>
    static class Win32API
    {
        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint midiOutGetNumDevs();

        /// <summary>
        /// Private raw import; callers use the two-argument overload, which supplies the struct
        /// size the API expects.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "midiOutGetDevCaps", SetLastError = true)]
        private static extern MMRESULT midiOutGetDevCaps(UIntPtr uDeviceID, out MIDIOUTCAPS caps, uint cbMidiOutCaps);

        /// <summary>
        /// Passes the marshalled size of MIDIOUTCAPS as cbMidiOutCaps, so the buffer length always
        /// matches the struct layout declared below.
        /// </summary>
        public static MMRESULT midiOutGetDevCaps(UIntPtr uDeviceID, out MIDIOUTCAPS caps)
        {
            return midiOutGetDevCaps(uDeviceID, out caps,
                 (uint)Marshal.SizeOf(typeof(MIDIOUTCAPS)));
        }

        /// <summary>
        /// Result of a Win32 Multimedia API function call
        /// </summary>
        public enum MMRESULT : uint
        {
            /// <summary>
            /// BASE is defined by reference to NOERROR, so every MMSYSERR code below is an offset
            /// from zero.
            /// </summary>
            MMSYSERR_BASE = MMSYSERR_NOERROR,
            MMSYSERR_NOERROR = 0,    // Success
            MMSYSERR_ERROR = MMSYSERR_BASE + 1,    // Unspecified error
            MMSYSERR_BADDEVICEID = MMSYSERR_BASE + 2,    // Device ID out of range
            MMSYSERR_NOTENABLED = MMSYSERR_BASE + 3,    // Driver failed enable
            MMSYSERR_ALLOCATED = MMSYSERR_BASE + 4,    // Device already allocated
            MMSYSERR_INVALHANDLE = MMSYSERR_BASE + 5,    // Device handle is invalid
            MMSYSERR_NODRIVER = MMSYSERR_BASE + 6,    // No device driver present
            MMSYSERR_NOMEM = MMSYSERR_BASE + 7,    // Memory allocation error
            MMSYSERR_NOTSUPPORTED = MMSYSERR_BASE + 8,    // Function isn't supported
            MMSYSERR_BADERRNUM = MMSYSERR_BASE + 9,    // Error value out of range
            MMSYSERR_INVALFLAG = MMSYSERR_BASE + 10,   // Invalid flag passed
            MMSYSERR_INVALPARAM = MMSYSERR_BASE + 11,   // Invalid parameter passed
            MMSYSERR_HANDLEBUSY = MMSYSERR_BASE + 12,   // Handle being used
            // simultaneously on another
            // thread (eg callback)
            MMSYSERR_INVALIDALIAS = MMSYSERR_BASE + 13,   // Specified alias not found
            MMSYSERR_BADDB = MMSYSERR_BASE + 14,   // Bad registry database
            MMSYSERR_KEYNOTFOUND = MMSYSERR_BASE + 15,   // Registry key not found
            MMSYSERR_READERROR = MMSYSERR_BASE + 16,   // Registry read error
            MMSYSERR_WRITEERROR = MMSYSERR_BASE + 17,   // Registry write error
            MMSYSERR_DELETEERROR = MMSYSERR_BASE + 18,   // Registry delete error
            MMSYSERR_VALNOTFOUND = MMSYSERR_BASE + 19,   // Registry value not found
            MMSYSERR_NODRIVERCB = MMSYSERR_BASE + 20,   // Driver does not call DriverCallback
            MMSYSERR_MOREDATA = MMSYSERR_BASE + 21,   // More data to be returned
            /// <summary>
            /// Alias, not a new code: it shares the value of MOREDATA and marks the top of the
            /// MMSYSERR range.
            /// </summary>
            MMSYSERR_LASTERROR = MMSYSERR_MOREDATA,  // Last error in range
            /// <summary>
            /// MIDI-specific errors start at 64, separate from the general MMSYSERR range.
            /// </summary>
            MIDIERR_BASE = 64,
            MIDIERR_UNPREPARED = (MIDIERR_BASE + 0),      // Header not prepared
            MIDIERR_STILLPLAYING = (MIDIERR_BASE + 1),      // Still something playing
            MIDIERR_NOMAP = (MIDIERR_BASE + 2),      // No configured instruments
            MIDIERR_NOTREADY = (MIDIERR_BASE + 3),      // Hardware is still busy
            MIDIERR_NODEVICE = (MIDIERR_BASE + 4),      // Port no longer connected
            MIDIERR_INVALIDSETUP = (MIDIERR_BASE + 5),      // invalid MIF
            MIDIERR_BADOPENMODE = (MIDIERR_BASE + 6),      // operation unsupported w/ open mode
            MIDIERR_DONT_CONTINUE = (MIDIERR_BASE + 7),      // thru device 'eating' a message
            /// <summary>
            /// Alias of DONT_CONTINUE (71), marking the end of the MIDI error range rather than a
            /// distinct result.
            /// </summary>
            MIDIERR_LASTERROR = (MIDIERR_BASE + 7),      // last error in range
        }

        /// <summary>
        /// Fixed device-name length used as SizeConst for szPname in both capability structs.
        /// </summary>
        public const UInt32 MAXPNAMELEN = 32;

        [DllImport("winmm.dll", EntryPoint = "midiOutOpen", SetLastError = true)]
        private static extern MMRESULT midiOutOpen(out HMIDIOUT lphmo, UIntPtr uDeviceID, MidiOutProc dwCallback, UIntPtr dwCallbackInstance, MidiOpenFlags dwFlags);

        /// <summary>
        /// Picks the callback flag from the delegate: a null callback opens with no notification
        /// (0), otherwise CALLBACK_FUNCTION. The delegate must stay referenced for as long as the
        /// device is open, or the garbage collector may free it while native code still calls it.
        /// </summary>
        public static MMRESULT midiOutOpen(out HMIDIOUT lphmo, UIntPtr uDeviceID, MidiOutProc dwCallback, UIntPtr dwCallbackInstance)
        {
            return midiOutOpen(out lphmo, uDeviceID, dwCallback, dwCallbackInstance, dwCallback == null ? 0 : MidiOpenFlags.CALLBACK_FUNCTION);
        }

        [DllImport("winmm.dll", EntryPoint = "midiOutReset", SetLastError = true)]
        public static extern MMRESULT midiOutReset(HMIDIOUT hmo);

        [DllImport("winmm.dll", EntryPoint = "midiOutClose", SetLastError = true)]
        public static extern MMRESULT midiOutClose(HMIDIOUT hmo);

        [DllImport("winmm.dll", EntryPoint = "midiOutShortMsg", SetLastError = true)]
        public static extern MMRESULT midiOutShortMsg(HMIDIOUT hmo, UInt32 dwMsg);

        [DllImport("winmm.dll", EntryPoint = "midiOutGetErrorText", SetLastError = true)]
        private static extern MMRESULT midiOutGetErrorText(MMRESULT mmrError, StringBuilder lpText, UInt32 cchText);

        /// <summary>
        /// Uses the builder's Capacity as the buffer length, so the caller must size the
        /// StringBuilder before calling; a zero-capacity builder gives no room for text.
        /// </summary>
        public static MMRESULT midiOutGetErrorText(MMRESULT mmrError, StringBuilder lpText)
        {
            return midiOutGetErrorText(mmrError, lpText, (UInt32)lpText.Capacity);
        }



        [DllImport("winmm.dll", EntryPoint = "midiInGetNumDevs", SetLastError = true)]
        public static extern UInt32 midiInGetNumDevs();

        [DllImport("winmm.dll", EntryPoint = "midiInGetDevCaps", SetLastError = true)]
        private static extern MMRESULT midiInGetDevCaps(UIntPtr uDeviceID, out MIDIINCAPS caps, uint cbMidiInCaps);

        /// <summary>
        /// Same pattern as the output overload: the struct size is computed from the marshalled
        /// layout.
        /// </summary>
        public static MMRESULT midiInGetDevCaps(UIntPtr uDeviceID, out MIDIINCAPS caps)
        {
            return midiInGetDevCaps(uDeviceID, out caps,
                (uint)Marshal.SizeOf(typeof(MIDIINCAPS)));
        }

        [DllImport("winmm.dll", EntryPoint = "midiInOpen", SetLastError = true)]
        private static extern MMRESULT midiInOpen(out HMIDIIN lphMidiIn, UIntPtr uDeviceID, MidiInProc dwCallback, UIntPtr dwCallbackInstance, MidiOpenFlags dwFlags);

        /// <summary>
        /// Same flag rule as midiOutOpen: null callback means 0, otherwise CALLBACK_FUNCTION; keep
        /// the delegate alive while the device is open.
        /// </summary>
        public static MMRESULT midiInOpen(out HMIDIIN lphMidiIn, UIntPtr uDeviceID, MidiInProc dwCallback, UIntPtr dwCallbackInstance)
        {
            return midiInOpen(out lphMidiIn, uDeviceID, dwCallback, dwCallbackInstance, dwCallback == null ? 0 : MidiOpenFlags.CALLBACK_FUNCTION);
        }

        /// <summary>
        /// MidiIn device handle
        /// </summary>
        public struct HMIDIIN
        {
            /// <summary>
            /// Handle held as a pointer-sized value in a wrapper struct so input and output handles cannot
            /// be passed to the wrong function.
            /// </summary>
            public IntPtr handle;
        }

        /// <summary>
        /// Input MIDI device capabilities
        /// </summary>
        public struct MIDIINCAPS
        {
            public UInt16 wMid;         // Manufacturer identifier of the device driver for the MIDI input device
            public UInt16 wPid;         // Product identifier of the MIDI input device
            public UInt32 vDriverVersion; // Version number of the device driver for the MIDI input device
            /// <summary>
            /// The name is marshalled inline as a fixed character buffer of MAXPNAMELEN, not as a
            /// pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAXPNAMELEN)]
            public String szPname;      // Pname
            public UInt32 dwSupport;    // function is reserved, must be zero
        }

        [DllImport("winmm.dll", EntryPoint = "midiInGetErrorText", SetLastError = true)]
        private static extern MMRESULT midiInGetErrorText(MMRESULT mmrError, StringBuilder lpText, UInt32 cchText);

        /// <summary>
        /// Buffer length comes from lpText.Capacity, as in the output variant.
        /// </summary>
        public static MMRESULT midiInGetErrorText(MMRESULT mmrError, StringBuilder lpText)
        {
            return midiInGetErrorText(mmrError, lpText, (UInt32)lpText.Capacity);
        }

        [DllImport("winmm.dll", EntryPoint = "midiInStart", SetLastError = true)]
        public static extern MMRESULT midiInStart(HMIDIIN hMidiIn);

        [DllImport("winmm.dll", EntryPoint = "midiInStop", SetLastError = true)]
        public static extern MMRESULT midiInStop(HMIDIIN hMidiIn);

        [DllImport("winmm.dll", EntryPoint = "midiInReset", SetLastError = true)]
        public static extern MMRESULT midiInReset(HMIDIIN hMidiIn);

        [DllImport("winmm.dll", EntryPoint = "midiInClose", SetLastError = true)]
        public static extern MMRESULT midiInClose(HMIDIIN hMidiIn);

        /// <summary>
        /// MIDI status messages of input device. Used for callback function.
        /// See Win32 documentation:
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd798451(v=vs.85).aspx
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd798460(v=vs.85).aspx
        /// </summary>
        public enum MidiInMessage : uint
        {
            /// <summary>
            /// The values after MIM_OPEN are implicit and consecutive: CLOSE is 0x3C2 through
            /// LONGERROR at 0x3C6.
            /// </summary>
            MIM_OPEN = 0x3C1, // MIDI input device is opened
            MIM_CLOSE,        // MIDI input device is closed
            MIM_DATA,         // MIDI message is received
            MIM_LONGDATA,     // MIDI sysex buffer is returned
            MIM_ERROR,        // Invalid MIDI message is received
            MIM_LONGERROR,    // Invalid MIDI sysex message is received
            /// <summary>
            /// Set explicitly (0x3CC) because it does not follow LONGERROR.
            /// </summary>
            MIM_MOREDATA = 972, // When dwFlags are set to MIDI_IO_STATUS on calling midiInOpen
        }

        /// <summary>
        /// Callback function of MIDI input device delegate to wrting callback functions
        /// </summary>
        /// <param name="hMidiIn">Handle of MIDI input device (HMIDIIN)</param>
        /// <param name="wMsg">MidiInMessage.MIM_***</param>
        /// <param name="dwInstance">A DWORD value that was specified when the MIDI device was opened</param>
        /// <param name="dwParam1">Additional parameter of each message</param>
        /// <param name="dwParam2">Additional parameter of each message</param>
        public delegate void MidiInProc(HMIDIIN hMidiIn, MidiInMessage wMsg, UIntPtr dwInstance, UIntPtr dwParam1, UIntPtr dwParam2);

        /// <summary>
        /// HMIDIOUT handle
        /// </summary>
        public struct HMIDIOUT
        {
            /// <summary>
            /// Output handle wrapper; layout mirrors HMIDIIN.
            /// </summary>
            public IntPtr handle;
        }

        /// <summary>
        /// Output MIDI device capabilities
        /// </summary>
        public struct MIDIOUTCAPS
        {
            public UInt16 wMid;                      // Manufacturer identifier of the device driver
            public UInt16 wPid;                      // Product identifier of the device driver
            public UInt32 vDriverVersion;            // Version number of the device driver
            /// <summary>
            /// Fixed inline name buffer; field order must match the native struct exactly, since
            /// SizeOf and marshalling depend on it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)MAXPNAMELEN)]
            public String szPname;                   // Pname
            /// <summary>
            /// Enum typed as ushort so the field keeps the native 16-bit width.
            /// </summary>
            public MidiDeviceType wTechnology;       // Midi device type
            public UInt16 wVoices;                   // # of voices (internal synth only)
            public UInt16 wNotes;                    // Max # of notes (internal synth only)
            public UInt16 wChannelMask;              // Channels used (internal synth only)
            /// <summary>
            /// A uint-backed flags field; values are bit masks and may be combined.
            /// </summary>
            public MidiExtraFeatures dwSupport;      // Features supported
        }

        /// <summary>
        /// MIDIOUTCAPS.wTechnology Specifies the type of MIDI port, can be one of the following types.
        /// See Win32 documentation:
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd798458(v=vs.85).aspx
        /// </summary>
        public enum MidiDeviceType : ushort
        {
            /// <summary>
            /// Numbering starts at 1; the following types take consecutive values up to MOD_SWSYNTH
            /// at 7.
            /// </summary>
            MOD_MIDIPORT = 1, // A MIDI hardware port
            MOD_SYNTH,        // A MIDI synthesizer
            MOD_SQSYNTH,      // A square wave synthesizer
            MOD_FMSYNTH,      // An FM synthesizer
            MOD_MAPPER,       // The Microsoft MIDI mapper
            MOD_WAVETABLE,    // A hardware wavetable synthesizer
            MOD_SWSYNTH,      // A software synthesizer
        }

        /// <summary>
        /// MIDIOUTCAPS.dwSupport
        /// </summary>
        public enum MidiExtraFeatures : uint
        {
            /// <summary>
            /// Bit flags tested with a bitwise AND against dwSupport.
            /// </summary>
            MIDICAPS_VOLUME = 0x0001,     // Supports volume control
            MIDICAPS_LRVOLUME = 0x0002,   // Separate left-right volume control
            MIDICAPS_CACHE = 0x0004,      // Patch caching available
            MIDICAPS_STREAM = 0x0008,     // Supports stream method
        }

        /// <summary>
        /// MIDI status messages of output device. Used for callback function.
        /// See Win32 documentation:
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd798455(v=vs.85).aspx
        /// </summary>
        public enum MidiOutMessage : uint
        {
            /// <summary>
            /// CLOSE and DONE follow as 0x3C8 and 0x3C9.
            /// </summary>
            MOM_OPEN = 0x3c7, // MIDI output device is opened
            MOM_CLOSE,        // MIDI output device is closed
            MOM_DONE,         // Windows NT: MIDI output buffer is played. Windows 9x: Reserved
        }

        /// <summary>
        /// Callback function of MIDI output device delegate to wrting callback functions
        /// </summary>
        /// <param name="hmo">Handle of MIDI output device (HMIDIOUT)</param>
        /// <param name="wMsg">MidiOutMessage.MOM_***</param>
        /// <param name="dwInstance">A DWORD value that was specified when the MIDI device was opened</param>
        /// <param name="dwParam1">Additional parameter of each message</param>
        /// <param name="dwParam2">Additional parameter of each message</param>
        public delegate void MidiOutProc(HMIDIOUT hmo, MidiOutMessage wMsg, UIntPtr dwInstance, UIntPtr dwParam1, UIntPtr dwParam2);

        /// <summary>
        /// CALLBACK_TYPEMASK Callback mechenism(see Win32 documentation below)
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd798460(v=vs.85).aspx
        /// </summary>
        public enum MidiOpenFlags : uint
        {
            /// <summary>
            /// Mask that isolates the callback type bits from the other flag bits.
            /// </summary>
            CALLBACK_TYPEMASK = 0x70000,
            CALLBACK_NULL = 0,
            CALLBACK_WINDOW = 0x10000,
            CALLBACK_TASK = 0x20000,
            CALLBACK_FUNCTION = 0x30000,
            /// <summary>
            /// Shares the value 0x20000 with CALLBACK_TASK, so the two cannot be told apart.
            /// </summary>
            CALLBACK_THREAD = 0x020000,
            CALLBACK_EVENT = 0x50000,
            /// <summary>
            /// Separate low bit, combined with a callback type by OR; the open wrappers never set
            /// it.
            /// </summary>
            MIDI_IO_STATUS = 0x00000020,
        }
    }
}
