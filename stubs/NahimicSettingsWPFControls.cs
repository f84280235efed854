// Stand-in for NahimicSettingsWPFControls, the effect engine's own WPF controls. These are
// code-only replacements: the profile controls work through the in-memory settings service of
// NahimicSettingsControlLib, the volume, mute and meter controls through NAudio's Core Audio. The
// sliders and on/off radios keep their values in the profile's store; the other effect controls
// are plain WPF controls, since the engine behind them is not rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using NAudio.CoreAudioApi;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    public static class NahimicSettingsControl
    {
        public static readonly NSSettings s_NahimicSettings = new NSSettings();

        // The profile of the default application, the one the profile box shows.
        internal static INSProfile OpenApplicationProfile(out Guid profileId)
        {
            INSApplication application;
            INSProfile profile;
            s_NahimicSettings.OpenDefaultApplication(out application);
            application.GetProfile(out profile);
            profile.GetId(out profileId);
            return profile;
        }
    }

    #region Profiles

    public delegate void SettingChangedEventHandler(object sender, Guid profileId, ENahimicSetting setting);

    public class ProfileComboBox : ComboBox
    {
        // Raised while the list is refilled, or while a pick is set on the application, so that
        // neither is taken for a pick of the user.
        private bool _bUpdating = false;

        public event SettingChangedEventHandler SettingChanged;

        public Guid ProfileId
        {
            get
            {
                ComboBoxItem item = SelectedItem as ComboBoxItem;
                return item != null ? (Guid)item.Tag : Guid.Empty;
            }
        }

        public ProfileComboBox()
        {
            NahimicSettingsControl.s_NahimicSettings.Changed += Settings_Changed;
            ProfileValues.ValueWritten += profileId => SettingChanged?.Invoke(this, profileId, ENahimicSetting.ProfileValue);
            UpdateProfiles();
        }

        private void Settings_Changed(object sender, EventArgs e)
        {
            if (!_bUpdating)
            {
                UpdateProfiles();
            }
        }

        private void UpdateProfiles()
        {
            _bUpdating = true;

            Guid applicationProfileId;
            NahimicSettingsControl.OpenApplicationProfile(out applicationProfileId);

            Items.Clear();
            int countOfProfiles;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out countOfProfiles);
            for (int i = 0; i < countOfProfiles; i++)
            {
                INSProfile profile;
                string sName;
                Guid profileId;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out profile);
                profile.GetName(out sName);
                profile.GetId(out profileId);

                ComboBoxItem item = new ComboBoxItem { Content = sName, Tag = profileId };
                Items.Add(item);
                if (profileId == applicationProfileId)
                {
                    SelectedItem = item;
                }
            }

            _bUpdating = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_bUpdating || SelectedItem == null)
            {
                return;
            }

            Guid profileId = ProfileId;
            INSApplication application;
            INSProfile profile;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out profile);

            _bUpdating = true;
            application.SetProfile(profile);
            _bUpdating = false;

            SettingChanged?.Invoke(this, profileId, ENahimicSetting.ApplicationProfile);
        }
    }

    public class ProfileDeleteButton : Button
    {
        public class DeleteRequestEventArgs : EventArgs
        {
        }

        public event EventHandler<DeleteRequestEventArgs> DeleteRequested;

        public ProfileDeleteButton()
        {
            Content = "Delete";
        }

        protected override void OnClick()
        {
            base.OnClick();
            DeleteRequested?.Invoke(this, new DeleteRequestEventArgs());
        }

        // Deletes the default application's profile where it can be deleted; the application then
        // falls back to the first profile.
        public void DeleteProfile()
        {
            Guid profileId;
            NahimicSettingsControl.OpenApplicationProfile(out profileId);
            NahimicSettingsControl.s_NahimicSettings.DeleteProfile(profileId);
        }
    }

    public class ProfileResetButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            ProfileValues.Reset();
        }
    }

    // Keeps the values of the effect controls in the store of the default application's profile,
    // each under its control's Name, and reads them back whenever the settings service reports a
    // change.
    internal static class ProfileValues
    {
        private static readonly Dictionary<FrameworkElement, Action<string>> s_readers =
            new Dictionary<FrameworkElement, Action<string>>();

        // Raised while the values are read back, so that no change this makes, on a control or
        // on the other radio of its pair, is written again.
        private static bool s_bReading = false;

        public static event Action<Guid> ValueWritten;

        static ProfileValues()
        {
            NahimicSettingsControl.s_NahimicSettings.Changed += Settings_Changed;
        }

        // read is given the control's value in the profile, or null where it has none.
        public static void Register(FrameworkElement control, Action<string> read)
        {
            s_readers[control] = read;
        }

        public static void Write(FrameworkElement control, string sValue)
        {
            if (s_bReading)
            {
                return;
            }

            Guid profileId;
            OpenApplicationStore(out profileId).Values[control.Name] = sValue;
            ValueWritten?.Invoke(profileId);
        }

        public static void Reset()
        {
            Guid profileId;
            OpenApplicationStore(out profileId).Values.Clear();
            NahimicSettingsControl.s_NahimicSettings.RaiseChanged();
        }

        private static void Settings_Changed(object sender, EventArgs e)
        {
            Guid profileId;
            NSStore store = OpenApplicationStore(out profileId);

            s_bReading = true;
            foreach (KeyValuePair<FrameworkElement, Action<string>> reader in s_readers)
            {
                string sValue;
                store.Values.TryGetValue(reader.Key.Name, out sValue);
                reader.Value(sValue);
            }
            s_bReading = false;
        }

        private static NSStore OpenApplicationStore(out Guid profileId)
        {
            return ((NSProfile)NahimicSettingsControl.OpenApplicationProfile(out profileId)).Store;
        }
    }

    #endregion

    #region Effect Controls

    public class NahimicSettingsOnOffRadio : RadioButton
    {
        public event EventHandler OnStateChanged;

        public bool State
        {
            get { return IsChecked == true; }
        }

        public NahimicSettingsOnOffRadio()
        {
            ProfileValues.Register(this, sValue => IsChecked = sValue == bool.TrueString);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ProfileValues.Write(this, bool.TrueString);
            OnStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            ProfileValues.Write(this, bool.FalseString);
            OnStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NahimicSettingsHandler
    {
        public bool IsMuted { get; internal set; }
    }

    public class NahimicSettingsOnOff : ToggleButton
    {
        private bool _bUserToggle = false;

        public NahimicSettingsHandler SettingsHandler { get; } = new NahimicSettingsHandler();

        // A toggle by the user goes through OnToggle; any other change of the state is made
        // from code, and SettingsHandler.IsMuted is raised while its handlers run.
        protected override void OnToggle()
        {
            _bUserToggle = true;
            base.OnToggle();
            _bUserToggle = false;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            SettingsHandler.IsMuted = !_bUserToggle;
            base.OnChecked(e);
            SettingsHandler.IsMuted = false;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            SettingsHandler.IsMuted = !_bUserToggle;
            base.OnUnchecked(e);
            SettingsHandler.IsMuted = false;
        }
    }

    public class NahimicSettings3DSpeakersReal : ContentControl
    {
        private EAudioMask _nsAudioMask;

        public EAudioMask NSAudioMask
        {
            get { return _nsAudioMask; }
            set
            {
                _nsAudioMask = value;
                Content = value.ToString();
            }
        }
    }

    public class NahimicSettings3DSpeakersVirtual : Control
    {
    }

    public class NahimicSettingsSlider : Slider
    {
        public NahimicSettingsSlider()
        {
            ProfileValues.Register(this, sValue =>
                Value = sValue != null ? double.Parse(sValue, CultureInfo.InvariantCulture) : Minimum);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ProfileValues.Write(this, newValue.ToString("R", CultureInfo.InvariantCulture));
        }
    }

    public class EQPresetComboBox : ComboBox
    {
    }

    public class NahimicSettings3DSpkPosComboBox : ComboBox
    {
    }

    public class NahimicSettingsReverbComboBox : ComboBox
    {
    }

    #endregion

    #region Windows Audio Controls

    public class AudioSessionVuMeter : ProgressBar
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        private List<AudioMeterInformation> _audioMeterInformations = null;

        public List<AudioMeterInformation> AudioMeterInformations
        {
            get { return _audioMeterInformations; }
            set
            {
                _audioMeterInformations = value;
                _timer.Start();
            }
        }

        public AudioSessionVuMeter()
        {
            Maximum = 1;
            Orientation = Orientation.Vertical;
            _timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Value = _audioMeterInformations.Max(meter => meter.MasterPeakValue);
            }
            catch (COMException)
            {
                Value = 0;
            }
        }
    }

    public class WindowsVolumeSlider : Slider
    {
        private MMDevice _mmDevice = null;
        private bool _bUpdating = false;

        public WindowsVolumeSlider()
        {
            Maximum = 1;
        }

        public string MMDeviceID
        {
            get { return _mmDevice?.ID; }
            set
            {
                _mmDevice?.Dispose();
                _mmDevice = new MMDeviceEnumerator().GetDevice(value);
                _bUpdating = true;
                Value = _mmDevice.AudioEndpointVolume.MasterVolumeLevelScalar;
                _bUpdating = false;
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!_bUpdating && _mmDevice != null)
            {
                _mmDevice.AudioEndpointVolume.MasterVolumeLevelScalar = (float)newValue;
            }
        }
    }

    public class WindowsMuteCheckbox : CheckBox
    {
        private MMDevice _mmDevice = null;
        private bool _bUpdating = false;

        public string MMDeviceID
        {
            get { return _mmDevice?.ID; }
            set
            {
                _mmDevice?.Dispose();
                _mmDevice = new MMDeviceEnumerator().GetDevice(value);
                _bUpdating = true;
                IsChecked = _mmDevice.AudioEndpointVolume.Mute;
                _bUpdating = false;
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            SetMute(true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            SetMute(false);
        }

        private void SetMute(bool bMute)
        {
            if (!_bUpdating && _mmDevice != null)
            {
                _mmDevice.AudioEndpointVolume.Mute = bMute;
            }
        }
    }

    #endregion
}
