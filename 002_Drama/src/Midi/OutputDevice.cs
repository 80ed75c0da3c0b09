using System;
using System.Collections.Generic;

namespace Midi
{
    /// <summary>
    /// A MIDI output device of the Windows multimedia API, opened through Win32API.
    /// </summary>
    public class OutputDevice
    {
        readonly UIntPtr deviceId;
        Win32API.HMIDIOUT handle;

        OutputDevice(UIntPtr id)
        {
            deviceId = id;
        }

        /// <summary>
        /// One device for each id that midiOutGetNumDevs reports.
        /// </summary>
        public static List<OutputDevice> InstalledDevices
        {
            get
            {
                var devices = new List<OutputDevice>();
                uint count = Win32API.midiOutGetNumDevs();
                for (uint i = 0; i < count; i++)
                    devices.Add(new OutputDevice((UIntPtr)i));
                return devices;
            }
        }

        public void Open()
        {
            var result = Win32API.midiOutOpen(out handle, deviceId, null, UIntPtr.Zero);
            if (result != Win32API.MMRESULT.MMSYSERR_NOERROR)
                throw new InvalidOperationException("midiOutOpen failed: " + result);
        }
    }
}
