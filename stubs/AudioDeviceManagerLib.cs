// Stand-in for AudioDeviceManagerLib, the system audio manager's COM server. This plain
// replacement keeps in memory, for the process, what it is told; it changes no system setting.
using System.Collections.Generic;

using NAudio.CoreAudioApi;

namespace AudioDeviceManagerLib
{
    public struct WAVEFORMATEXTENSIBLE
    {
        public ushort nChannels;
        public uint nSamplesPerSec;
        public ushort wBitsPerSample;
        public ushort wValidBitsPerSample;
    }

    public interface AudioDeviceManagerCOM
    {
        void SetDeviceState(string id, bool enabled);
        void SetAsDefaultDevice(DataFlow dataFlow, string id);
        void GetCaptureLoopbackState(string id, out bool enabled);
        void SetCaptureLoopbackState(string id, bool enabled);
        void SetAudioFormat(string id, ref WAVEFORMATEXTENSIBLE format);
    }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
        private static readonly Dictionary<string, bool> s_deviceStates = new Dictionary<string, bool>();
        private static readonly Dictionary<DataFlow, string> s_defaultDevices = new Dictionary<DataFlow, string>();
        private static readonly Dictionary<string, bool> s_loopbackStates = new Dictionary<string, bool>();
        private static readonly Dictionary<string, WAVEFORMATEXTENSIBLE> s_formats = new Dictionary<string, WAVEFORMATEXTENSIBLE>();

        public void SetDeviceState(string id, bool enabled)
        {
            s_deviceStates[id] = enabled;
        }

        public void SetAsDefaultDevice(DataFlow dataFlow, string id)
        {
            s_defaultDevices[dataFlow] = id;
        }

        public void GetCaptureLoopbackState(string id, out bool enabled)
        {
            s_loopbackStates.TryGetValue(id, out enabled);
        }

        public void SetCaptureLoopbackState(string id, bool enabled)
        {
            s_loopbackStates[id] = enabled;
        }

        public void SetAudioFormat(string id, ref WAVEFORMATEXTENSIBLE format)
        {
            s_formats[id] = format;
        }
    }
}
