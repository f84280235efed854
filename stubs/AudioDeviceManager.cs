// Stand-in for AudioDeviceManager, the audio device library: a working replacement over NAudio's
// Core Audio that wraps the system's endpoints, their properties and their supported formats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NAudio.CoreAudioApi;
using NAudio.Wave;
using AudioDeviceManagerLib;

namespace AudioDeviceManager
{
    #region Types

    // The endpoint form factors (PKEY_AudioEndpoint_FormFactor) that the program tells apart.
    public enum EAudioDeviceType
    {
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4
    }

    public enum EAudioDeviceImpedance
    {
        kImpedanceLow,
        kImpedanceMedium,
        kImpedanceHigh
    }

    public interface IAudioDeviceImpedanceController
    {
        void SetImpedance(EAudioDeviceImpedance impedance);
    }

    #endregion

    #region AudioDevice

    public class AudioDevice : IDisposable
    {
        // The path of the endpoint's kernel-streaming filter, beginning with "{2}.".
        private static readonly PropertyKey s_filterNameKey = new PropertyKey(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 2);

        private readonly string _sFriendlyName;
        private EAudioDeviceImpedance _impedance = EAudioDeviceImpedance.kImpedanceLow;

        internal MMDevice MMDevice { get; }

        public string ID { get; }
        public DeviceState State { get; }
        public DataFlow DataFlow { get; }
        public EAudioDeviceType Type { get; }
        public string FilterName { get; set; }
        public IAudioDeviceImpedanceController ImpedanceController { get; set; }

        public AudioDevice(MMDevice mmDevice)
        {
            MMDevice = mmDevice;
            ID = mmDevice.ID;
            State = mmDevice.State;
            DataFlow = mmDevice.DataFlow;
            _sFriendlyName = mmDevice.FriendlyName;

            object formFactor = GetPropertyValue(PropertyKeys.PKEY_AudioEndpoint_FormFactor);
            Type = formFactor != null ? (EAudioDeviceType)Convert.ToInt32(formFactor) : 0;
            FilterName = GetPropertyValue(s_filterNameKey) as string;
        }

        // The device is the default Multimedia endpoint of its flow.
        public bool IsDefault
        {
            get
            {
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                return enumerator.HasDefaultAudioEndpoint(DataFlow, Role.Multimedia) &&
                    enumerator.GetDefaultAudioEndpoint(DataFlow, Role.Multimedia).ID == ID;
            }
        }

        // The shared-mode mix format, read from the device each time it is asked.
        public WaveFormat MixerFormat
        {
            get
            {
                using (AudioClient audioClient = MMDevice.AudioClient)
                {
                    return audioClient.MixFormat;
                }
            }
        }

        public AudioEndpointVolume EndpointVolume
        {
            get { return MMDevice.AudioEndpointVolume; }
        }

        public EAudioDeviceImpedance Impedance
        {
            get { return _impedance; }
            set
            {
                _impedance = value;
                ImpedanceController.SetImpedance(value);
            }
        }

        // A product device holds the unsigned value 1 in the given property. A missing property,
        // or a value of another type, yields false.
        public bool isProductDevice(PropertyKey key)
        {
            try
            {
                object value = GetPropertyValue(key);
                return value is uint && (uint)value == 1;
            }
            catch
            {
                return false;
            }
        }

        private object GetPropertyValue(PropertyKey key)
        {
            PropertyStore properties = MMDevice.Properties;
            return properties.Contains(key) ? properties[key].Value : null;
        }

        public override string ToString()
        {
            return _sFriendlyName;
        }

        public void Dispose()
        {
            MMDevice.Dispose();
        }
    }

    #endregion

    #region Formats

    public class AudioDeviceFormatEnumerator
    {
        private readonly List<WaveFormatExtensible> _supportedFormats = new List<WaveFormatExtensible>();

        // Asks the device, in exclusive mode, which combinations of the given channel counts,
        // sample rates and bit depths it supports.
        public AudioDeviceFormatEnumerator(AudioDevice device, List<int> channelCounts, List<int> sampleRates, List<int> bitDepths)
        {
            using (AudioClient audioClient = device.MMDevice.AudioClient)
            {
                foreach (int channels in channelCounts)
                {
                    foreach (int rate in sampleRates)
                    {
                        foreach (int bits in bitDepths)
                        {
                            WaveFormatExtensible format = new WaveFormatExtensible(rate, bits, channels);
                            if (audioClient.IsFormatSupported(AudioClientShareMode.Exclusive, format))
                            {
                                _supportedFormats.Add(format);
                            }
                        }
                    }
                }
            }
        }

        public List<int> GetChannelConfigs()
        {
            return SelectDistinct(format => true, format => format.Channels);
        }

        public List<int> GetSampleRates(int channels)
        {
            return SelectDistinct(format => format.Channels == channels, format => format.SampleRate);
        }

        public List<int> GetSampleRates(int channels, int bits)
        {
            return SelectDistinct(format => format.Channels == channels && format.BitsPerSample == bits, format => format.SampleRate);
        }

        public List<int> GetBitRates(int channels, int rate)
        {
            return SelectDistinct(format => format.Channels == channels && format.SampleRate == rate, format => format.BitsPerSample);
        }

        public WaveFormatExtensible GetSupportedFormat(int channels, int rate, int bits)
        {
            return _supportedFormats.FirstOrDefault(format =>
                format.Channels == channels && format.SampleRate == rate && format.BitsPerSample == bits);
        }

        private List<int> SelectDistinct(Func<WaveFormatExtensible, bool> filter, Func<WaveFormatExtensible, int> value)
        {
            return _supportedFormats.Where(filter).Select(value).Distinct().ToList();
        }

        public static WAVEFORMATEXTENSIBLE ConvertWaveFormatExtensible(WaveFormatExtensible format)
        {
            return new WAVEFORMATEXTENSIBLE
            {
                nChannels = (ushort)format.Channels,
                nSamplesPerSec = (uint)format.SampleRate,
                wBitsPerSample = (ushort)format.BitsPerSample,
                wValidBitsPerSample = (ushort)format.ValidBitsPerSample
            };
        }
    }

    public static class WaveFormatExtensibleExtensions
    {
        extension(WaveFormatExtensible format)
        {
            // NAudio keeps the valid bits private; they follow the 18-byte WAVEFORMATEX in the
            // format's serialized form.
            public int ValidBitsPerSample
            {
                get
                {
                    using (MemoryStream stream = new MemoryStream())
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        format.Serialize(writer);
                        return BitConverter.ToUInt16(stream.ToArray(), 18);
                    }
                }
            }
        }
    }

    #endregion
}
