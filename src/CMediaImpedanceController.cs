using AudioDeviceManager;
using CMediaDriverAPICOMDllLib;

namespace Common
{
    /// <summary>
    /// Hands a device's impedance to the sound card's driver, addressed by the device's filter.
    /// </summary>
    public class CMediaImpedanceController : IAudioDeviceImpedanceController
    {
        private readonly AudioDevice _audioDevice;

        public CMediaImpedanceController(AudioDevice audioDevice)
        {
            _audioDevice = audioDevice;
        }

        public void SetImpedance(EAudioDeviceImpedance impedance)
        {
            CMediaDriverAPICOM pAudDrvApi = new CMediaDriverAPICOM();
            pAudDrvApi.SetImpedance(_audioDevice.FilterName, (int)impedance);
        }
    }
}
