/*
 * Drives the main window of an audio control panel built on NAudio's Core Audio wrappers and
 * several COM helpers. Initialize, run from Window_Loaded, fills the render and capture list boxes
 * with endpoints passing a device-property filter, picks a default in each, loads the selected
 * device's format, volume and loopback state, binds the meters and registers for endpoint
 * notifications; Uninitialize undoes the registration once. Selection changes flow through
 * UpdateAudioDeviceData into three format combo boxes whose handlers push formats back to the
 * device. The shared flags _bUpdateUI and _bMuteAudioFormatComboBoxes let code set controls
 * without their handlers acting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using NAudio.CoreAudioApi;
using AudioDeviceManager;
using AudioDeviceManagerLib;
using NahimicSettingsWPFControls;
using NahimicSettingsControlLib;
using NahimicTutorial;
using CMediaDriverAPICOMDllLib;
using System.Collections.Generic;
using System;
using System.Linq;
using NAudio.Wave;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace UISonicStudioSC
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cached ID of the default multimedia render endpoint, seeded in Initialize.
        /// HandleDefaultRenderDeviceChanged compares against it to ignore repeated reports for the
        /// same device, and ForceUpdateRenderAudioDeviceData reselects it.
        /// </summary>
        private string _sDefaultRenderDeviceID = "";
        /// <summary>
        /// True only between the end of Initialize and the first Uninitialize, so the teardown runs
        /// at most once even though both Unloaded and dispatcher shutdown call Uninitialize.
        /// </summary>
        private bool m_IsInit = false;

        #region Public Members

        /// <summary>
        /// Null until the first UpdateRenderAudioDeviceList; each refresh disposes every device of
        /// the previous set and builds a new one, so an AudioDevice kept from here across a refresh
        /// is a disposed object. The set also becomes the render list box's ItemsSource.
        /// </summary>
        public HashSet<AudioDevice> RenderDevices = null;
        /// <summary>
        /// Same lifecycle as RenderDevices for capture endpoints; several handlers treat null as
        /// "not built yet" and return early.
        /// </summary>
        public HashSet<AudioDevice> CaptureDevices = null;

        #endregion

        #region Private Members

        /// <summary>
        /// Built for the selected Active render device in UpdateAudioDeviceData and set to null
        /// when no Active device is selected; the combo-box helpers then fall back to empty lists.
        /// </summary>
        private AudioDeviceFormatEnumerator _audioFormatEnumerator = null;
        /// <summary>
        /// Kept in a field because the same instance must unregister the notification callback in
        /// Uninitialize.
        /// </summary>
        private MMDeviceEnumerator _mmDeviceEnumerator = null;
        private MMDeviceNotification _mmDeviceNotification = null;
        /// <summary>
        /// Raised while UpdateAudioDeviceData refills the three format combo boxes, so their
        /// SelectionChanged handlers return instead of writing a half-updated format back to the
        /// device.
        /// </summary>
        private bool _bMuteAudioFormatComboBoxes = false;
        /// <summary>
        /// Set by the mic or line-in pop-up buttons when they change the default capture device;
        /// the next SelectMicLineIn call clears it and keeps the pop-up closed that one time.
        /// </summary>
        private bool _bDontDisplayPopUp = false;
        /// <summary>
        /// Shared guard: while true, RenderDeviceListBox_SelectionChanged skips its activation
        /// logic and the raid-mode and DolbyCheckBox handlers ignore changes, letting code set
        /// those controls without the handlers acting.
        /// </summary>
        public bool _bUpdateUI = false;

        #endregion

        public MainWindow()
        {
            InitializeComponent();
        }

        #region Event Handling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the window its own binding source, so bindings without an explicit source
            // resolve against its public members such as RenderDevices.
            this.DataContext = this;

            Initialize();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both this handler and Dispatcher_ShutdownStarted call Uninitialize; m_IsInit turns
            // the second call into a no-op.
            Uninitialize();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninitialize();
        }

        #endregion

        #region Init

        private void Initialize()
        {
            // Subscribed so teardown also runs when the dispatcher shuts down without Unloaded
            // being raised; Uninitialize removes the subscription again.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Gives the process an explicit AppUserModelID through the shell helper, which the
            // shell uses to group the process's windows on the taskbar.
            Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("ObroDorcomputer.Inc.nhBriveriaStrix");

            // Shows the power warning pop-up if the helper reports a problem; setup continues
            // either way.
            CheckStrixPowerStatus();

            // Order matters: both lists must be filled and a default selected before
            // UpdateAudioDeviceData, which reads the list boxes' SelectedItem.
            UpdateRenderAudioDeviceList();
            UpdateCaptureAudioDeviceList();
            UpdateAudioDeviceData(DataFlow.Render);
            UpdateAudioDeviceData(DataFlow.Capture);
            UpdateGlobalVUMeters();

            // The notification object is handed this window and registered only after the default
            // render ID below has been cached.
            _mmDeviceNotification = new MMDeviceNotification(this);
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            MMDevice defaultRenderDevice = _mmDeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
            // If the default-endpoint lookup throws, the rest of Initialize is skipped, m_IsInit
            // stays false and Uninitialize later does nothing.
            _sDefaultRenderDeviceID = defaultRenderDevice.ID;
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(_mmDeviceNotification);

            // Each plug-in initializer decides on its own whether its panel is shown or hidden.
            InitializeSonicRadar();
            InitializeStrixRaidMode();
            InitializeDolbyHomeTheater();

            m_IsInit = true;
        }

        private void Uninitialize()
        {
            if (m_IsInit)
            {
                // Cleared first, so a nested call made during teardown falls through the guard.
                m_IsInit = false;

                // Runs whether or not InitializeStrixRaidMode succeeded.
                UninitializeStrixRaidMode();

                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(_mmDeviceNotification);

                Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            }
        }

        #endregion

        #region HeaderBar

        // Header MouseLeftButtonDown event handler
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Begin dragging the window
            this.DragMove();
        }

        // Minimize the window
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region AboutAndTutorialButton

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            // The about text is rebuilt on every click before the panel is shown.
            AboutInfoControl.InitializeAboutText();
            AboutInfoControl.Visibility = Visibility.Visible;
        }

        private void TutorialButton_Click(object sender, RoutedEventArgs e)
        {
            Tutorial.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        #region VolumeButtons

        private void ButtonConfigPlaybackVolume_Click(object sender, RoutedEventArgs e)
        {
            // Only an Active render device opens the channel mixer; with no selection, or a
            // Disabled or Unplugged one, the click does nothing.
            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (device != null && device.State == DeviceState.Active)
            {
                ChannelMixerControl.SetAudioDevice(device);
                ChannelMixerControl.Visibility = Visibility.Visible;
            }
        }

        private void ButtonConfigRecordVolume_Click(object sender, RoutedEventArgs e)
        {
            // The record mixer gets the whole capture set, not just the selected device.
            RecordMixerControl.SetAudioDeviceList(CaptureDevices);
            RecordMixerControl.Visibility = Visibility.Visible;
        }

        #endregion

        #region HeaderGrid

        private void HeaderGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Begin dragging the window
            this.DragMove();
        }
        #endregion

        #region Device Manager Handling

        public void UpdateRenderAudioDeviceList()
        {
            // A fresh enumerator for each refresh, separate from the one held for notifications.
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

            // Old wrappers are disposed before the set is replaced; anything still bound to them,
            // such as the list box, gets the new set below.
            if (RenderDevices != null)
            {
                foreach (AudioDevice device in RenderDevices)
                {
                    device.Dispose();
                }
            }
            RenderDevices = new HashSet<AudioDevice>();

            // Any failure in enumeration, filtering, selection or the name derivation below is
            // swallowed, leaving RenderDevices with whatever had been added before it.
            try
            {
                // Disabled and Unplugged endpoints are listed too, so they appear in the list; the
                // selection handler treats any non-Active choice specially.
                MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);

                foreach (MMDevice mmDevice in devices)
                {
                    AudioDevice audioDevice = new AudioDevice(mmDevice);
				    // Each render wrapper gets an impedance controller bound to itself; the
				    // impedance menu items later set Impedance on these objects.
				    audioDevice.ImpedanceController = new Common.CMediaImpedanceController(audioDevice);
                    // Endpoints failing the product filter are disposed at once rather than kept.
                    if (FilterRenderAudioDevice(audioDevice))
                    {
                        RenderDevices.Add(audioDevice);
                    }
                    else
                    {
                        audioDevice.Dispose();
                    }
                }

                // The list box shows the HashSet's enumeration order, which is also the order that
                // "first Active" and "first Speakers" below refer to.
                RenderDeviceListBox.ItemsSource = RenderDevices;
                RenderDeviceListBox.Items.Refresh();

                // An empty ID makes ChooseDefaultDevice prefer the device whose IsDefault is set,
                // then the first Active one.
                ChooseDefaultDevice(DataFlow.Render, "");


                // Holds the FilterName of the first Speakers device found; it is the template for
                // the headphones filter name below.
                string defaultSpeakerDeviceID = null;
                string headphonesFilterName = null;
                // Iterates a ToList snapshot rather than the set itself.
                foreach (AudioDevice device in RenderDevices.ToList())
                {
                    if (device.Type == EAudioDeviceType.Speakers)
                    {
                        defaultSpeakerDeviceID = device.FilterName;
                        break;
                    }
                }

                // Only the first Headphones device is considered: if it already has a FilterName
                // the loop stops without change, otherwise its FilterName is derived from the
                // speakers one.
                foreach (AudioDevice device in RenderDevices.ToList())
                {
                    if (device.Type == EAudioDeviceType.Headphones)
                    {
                        if (device.FilterName != null) break;
                        // Keeps the path up to and including its last backslash and replaces the
                        // last segment with hpout00wave; a name starting with '{' also loses its
                        // first four characters. Example: for {a}.X\Y\speaker the last backslash
                        // is at index 7, Substring(4, 7 + 1 - 4) gives X\Y\ and the result is
                        // X\Y\hpout00wave; X\Y\speaker without the prefix gives the same result
                        // through Substring(0, 4).
                        if (defaultSpeakerDeviceID[0] == '{') headphonesFilterName = defaultSpeakerDeviceID.Substring(4, defaultSpeakerDeviceID.LastIndexOf("\\") + 1 - 4) + "hpout00wave";
                        else headphonesFilterName = defaultSpeakerDeviceID.Substring(0, defaultSpeakerDeviceID.LastIndexOf("\\") + 1) + "hpout00wave";
                        device.FilterName = headphonesFilterName;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        public void UpdateCaptureAudioDeviceList()
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

            if (CaptureDevices != null)
            {
                foreach (AudioDevice device in CaptureDevices)
                {
                    device.Dispose();
                }
            }
            CaptureDevices = new HashSet<AudioDevice>();

            // Unlike the render refresh there is no try/catch here, so an enumeration or wrapping
            // failure propagates to the caller.
            MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);

            foreach (MMDevice mmDevice in devices)
            {
                // Capture wrappers get no impedance controller, unlike render ones.
                AudioDevice audioDevice = new AudioDevice(mmDevice);
                if (FilterCaptureAudioDevice(audioDevice))
                {
                    CaptureDevices.Add(audioDevice);
                }
                else
                {
                    audioDevice.Dispose();
                }
            }

            CaptureDeviceListBox.ItemsSource = CaptureDevices;
            CaptureDeviceListBox.Items.Refresh();

            // Same selection rule as for render: IsDefault first, else the first Active entry.
            ChooseDefaultDevice(DataFlow.Capture, "");
        }

        public bool FilterRenderAudioDevice(AudioDevice audioDevice)
        {
            // Keeps only endpoints for which isProductDevice reports a match on the property key
            // formed by this GUID and property ID 0; the render, capture and generic filters all
            // use the same key.
            return audioDevice.isProductDevice(new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0));
        }

        public bool FilterCaptureAudioDevice(AudioDevice audioDevice)
        {
            return audioDevice.isProductDevice(new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0));
        }

        public bool FilterAudioDevice(AudioDevice audioDevice)
        {
            return audioDevice.isProductDevice(new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0));
        }

        /// <summary>
        /// Same test on a raw MMDevice, reading the property store directly instead of going
        /// through an AudioDevice.
        /// </summary>
        public bool FilterAudioDevice(MMDevice mmDevice)
        {
            PropertyKey key = new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0);
            bool bFind = false;

            try
            {
                // Reading a key the store lacks, or unboxing a value that is not a uint, throws;
                // both cases end in the catch and yield false.
                PropertyStoreProperty property = mmDevice.Properties[key];
                if (property != null)
                {
                    // Only the exact value 1 counts; 0, 2 or any other number gives false.
                    bFind = (uint)property.Value == 1;
                }
            }
            catch
            {
                bFind = false;
            }

            return bFind;
        }

        /// <summary>
        /// Selects an entry in the render or capture list box. An exact ID match wins when
        /// defaultDeviceID is non-empty, otherwise the entry whose IsDefault is set; if neither is
        /// found, the first Active entry in list order. A non-empty ID that matches nothing skips
        /// the IsDefault search entirely. If nothing is Active, the current selection is left as it
        /// is.
        /// </summary>
        public void ChooseDefaultDevice(DataFlow dataFlow, string defaultDeviceID)
        {
            if (dataFlow == DataFlow.Render)
            {
                // Raised so the SelectionChanged event caused by the assignments below only
                // refreshes device data and does not try to enable or switch to the chosen device.
                _bUpdateUI = true;
                bool bFind = false;

                try
                {
                    if (defaultDeviceID != "")
                    {
                        foreach (AudioDevice device in RenderDeviceListBox.Items)
                        {
                            if (device.ID == defaultDeviceID)
                            {
                                RenderDeviceListBox.SelectedItem = device;
                                bFind = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (AudioDevice device in RenderDeviceListBox.Items)
                        {
                            if (device.IsDefault)
                            {
                                RenderDeviceListBox.SelectedItem = device;
                                bFind = true;
                                break;
                            }
                        }
                    }

                    if (!bFind)
                    {
                        for (int i = 0; i < RenderDeviceListBox.Items.Count; i++)
                        {
                            if (((AudioDevice)RenderDeviceListBox.Items[i]).State == DeviceState.Active)
                            {
                                RenderDeviceListBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
                // Reset after the catch, so an exception inside the search still clears the guard.
                _bUpdateUI = false;
            }
            else
            {
                // The capture branch sets no guard; its SelectionChanged handler never reads
                // _bUpdateUI.
                bool bFind = false;

                try
                {
                    if (defaultDeviceID != "")
                    {
                        foreach (AudioDevice device in CaptureDeviceListBox.Items)
                        {
                            if (device.ID == defaultDeviceID)
                            {
                                CaptureDeviceListBox.SelectedItem = device;
                                bFind = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (AudioDevice device in CaptureDeviceListBox.Items)
                        {
                            if (device.IsDefault)
                            {
                                CaptureDeviceListBox.SelectedItem = device;
                                bFind = true;
                                break;
                            }
                        }
                    }

                    if (!bFind)
                    {
                        for (int i = 0; i < CaptureDeviceListBox.Items.Count; i++)
                        {
                            if (((AudioDevice)CaptureDeviceListBox.Items[i]).State == DeviceState.Active)
                            {
                                CaptureDeviceListBox.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // On any exception the first capture entry is selected whether or not it is
                    // Active; the capture handler may then revert it.
                    CaptureDeviceListBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Handles a render choice. Picking an inactive Speakers or Headphones entry enables it
        /// through the COM manager if Disabled, then switches the hardware output terminal with
        /// SetOutputDevice. Any other inactive choice, or a failure during that, reverts the
        /// selection.
        /// </summary>
        private void RenderDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (!_bUpdateUI)
            {
                // Active choices need no action beyond the data refresh at the end.
                if (device != null && device.State != DeviceState.Active)
                {
                    bool bRevertToPrevious = true;

                    try
                    {
                        if (device.Type == EAudioDeviceType.Speakers || device.Type == EAudioDeviceType.Headphones)
                        {
                            if (device.State == DeviceState.Disabled)
                            {
                                AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
                                audioDeviceManager.SetDeviceState(device.ID, true);
                            }
                            this.SetOutputDevice(device.Type);
							// Set only after both calls succeed; an exception leaves it true and
							// triggers the revert.
							bRevertToPrevious = false;
                        }
                    }
                    catch
                    {
                    }

                    if (bRevertToPrevious)
                    {
                        // The previous entry is restored only if it is still Active; if it is not,
                        // the inactive new choice stays selected. With no previous entry the
                        // selection is cleared.
                        if (e.RemovedItems.Count > 0)
                        {

                            AudioDevice oldAudioDevice = (AudioDevice)e.RemovedItems[0];
                            if (oldAudioDevice != null && oldAudioDevice.State == DeviceState.Active)
                            {
                                // Assigning SelectedItem raises this handler again for the
                                // restored Active entry, which then only refreshes data.
                                RenderDeviceListBox.SelectedItem = e.RemovedItems[0];
                            }
                        }
                        else
                        {
                            RenderDeviceListBox.SelectedItem = null;
                        }
                    }
                }
            }
            // Runs whether or not the guard is set, so programmatic selections still reload the
            // format boxes, volume bindings and 3D controls.
            UpdateAudioDeviceData(DataFlow.Render);
        }

        private void RenderDeviceListBox_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the right-button press handled in the tunnelling phase, so it never reaches
            // the list items and a right-click does not change the selection.
            e.Handled = true;
        }

        /// <summary>
        /// Capture entries cannot be activated from here: an inactive choice reverts to the
        /// previous entry if that is Active, or clears the selection when there was no previous
        /// entry; an inactive previous entry leaves the inactive choice selected.
        /// </summary>
        private void CaptureDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioDevice device = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            
            if (device != null && device.State != DeviceState.Active)
            {
                if (e.RemovedItems.Count > 0)
                {
                    AudioDevice oldAudioDevice = (AudioDevice)e.RemovedItems[0];
                    if (oldAudioDevice != null && oldAudioDevice.State == DeviceState.Active)
                    {
                        CaptureDeviceListBox.SelectedItem = oldAudioDevice;
                    }
                }
                else
                {
                    CaptureDeviceListBox.SelectedItem = null;
                }
            }
            UpdateAudioDeviceData(DataFlow.Capture);
        }

        /// <summary>
        /// Acts only when the reported ID differs from the cached default, so repeated reports for
        /// the same endpoint do nothing. The ID is cached before reselecting, and the meters are
        /// then rebound to the new default endpoint.
        /// </summary>
        public void HandleDefaultRenderDeviceChanged(string deviceid)
        {
            if (deviceid != _sDefaultRenderDeviceID)
            {
                _sDefaultRenderDeviceID = deviceid;
                ChooseDefaultDevice(DataFlow.Render, deviceid);
                UpdateGlobalVUMeters();

                UpdateAudioDeviceData(DataFlow.Render);
            }
        }

        /// <summary>
        /// Decides whether the render selection must be redone after a change to deviceid. Selected
        /// device is deviceid and Active: reload its data. Selected device is deviceid but not
        /// Active: nothing. Another device is selected and not Active, or nothing is selected:
        /// reselect the cached default ID, falling back to the first Active entry. Another Active
        /// device is selected: nothing.
        /// </summary>
        public void ForceUpdateRenderAudioDeviceData(string deviceid)
        {
            bool bMustUpdateSelectedDevice = false;

            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (device != null)
            {
                if (device.ID == deviceid)
                {
                    if (device.State == DeviceState.Active)
                    {
                        UpdateAudioDeviceData(DataFlow.Render);
                    }
                }
                else if (device.State != DeviceState.Active)
                {
                    bMustUpdateSelectedDevice = true;
                }
            }
            else
            {
                bMustUpdateSelectedDevice = true;
            }

            if (bMustUpdateSelectedDevice)
            {
                ChooseDefaultDevice(DataFlow.Render, _sDefaultRenderDeviceID);
            }
        }

        /// <summary>
        /// Reloads controls from the selected device. Render: an Active selection gets a new format
        /// enumerator, refilled combo boxes, volume and mute bound by ID, and refreshed 3D and
        /// mixer controls; otherwise only the enumerator is cleared. Capture: any selection binds
        /// volume and mute and reads the loopback state, but the loopback checkbox is enabled only
        /// for an Active device.
        /// </summary>
        public void UpdateAudioDeviceData(DataFlow dataFlow)
        {
            if (dataFlow == DataFlow.Render)
            {
                AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
                if (device != null && device.State == DeviceState.Active)
                {
                    try
                    {
                        // Candidates given to the enumerator: 2, 4, 6 or 8 channels, six rates
                        // from 44.1 to 192 kHz, and depths 16 and 24. The boxes then list only
                        // what GetChannelConfigs, GetSampleRates and GetBitRates return from it.
                        _audioFormatEnumerator = new AudioDeviceFormatEnumerator(device, new List<int>() { 2, 4, 6, 8 }, new List<int>() { 44100, 48000, 88200, 96000, 176400, 192000 }, new List<int>() { 16, 24 });
                        _bMuteAudioFormatComboBoxes = true;

                        UpdatePlaybackConfigurationComboBox(device);
                        UpdateSampleRateComboBox(device);
                        UpdateBitDepthsComboBox(device);

                        _bMuteAudioFormatComboBoxes = false;

                        PlaybackVolumeSlider.MMDeviceID = device.ID;
                        PlaybackMuteCheckbox.MMDeviceID = device.ID;

                        // Any exception here, including the one Update3DNSControls throws for a
                        // channel count other than 2, 4, 6 or 8, is swallowed by the catch below.
                        Update3DNSControls();
                        UpdateChannelMixer();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // The combo boxes keep the previous device's items; only the enumerator is
                    // dropped.
                    _audioFormatEnumerator = null;
                }
            }
            else
            {
                AudioDevice device = (AudioDevice)CaptureDeviceListBox.SelectedItem;
                if (device != null)
                {
                    RecordVolumeSlider.MMDeviceID = device.ID;
                    RecordMuteCheckbox.MMDeviceID = device.ID;

                    string sSelectedMicDeviceID = device.ID;
                    bool bLoopbackEnabled;
                    try
                    {
                        AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
                        // A COMException from creating the manager or reading the state is treated
                        // as loopback off.
                        audioDeviceManager.GetCaptureLoopbackState(sSelectedMicDeviceID, out bLoopbackEnabled);
                    }
                    catch (COMException)
                    {
                        bLoopbackEnabled = false;
                    }
                    // Setting IsChecked to a different value raises the Checked or Unchecked
                    // handler, which writes the same state back through SetCaptureLoopbackState.
                    MicLoopbackCheckbox.IsChecked = bLoopbackEnabled;

                    if (device.State == DeviceState.Active)
                    {
                        MicLoopbackCheckbox.IsEnabled = true;
                    }
                    else
                    {
                        MicLoopbackCheckbox.IsEnabled = false;
                    }
                }
                else
                {
                    MicLoopbackCheckbox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shows the mic/line-in choice pop-up only when at least two capture devices exist and no
        /// suppression is pending. With no list, fewer than two devices or _bDontDisplayPopUp set,
        /// the pop-up is hidden and the flag cleared, so a suppression lasts exactly one call.
        /// </summary>
        public void SelectMicLineIn()
        {
            if (CaptureDevices == null || CaptureDevices.Count < 2 || _bDontDisplayPopUp)
            {
                _bDontDisplayPopUp = false;
                MicLineInPopUpMainBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Already visible: leave it as it is.
                if (MicLineInPopUpMainBorder.Visibility == Visibility.Visible)
                {
                    return;
                }
                MicLineInPopUpMainBorder.Visibility = Visibility.Visible;
            }
        }

        public void CheckAudioDevicePresence()
        {
            // The main grid stays enabled while either list has at least one entry; with both
            // counts at 0 it is disabled.
            bool bEnabled = RenderDeviceListBox.Items.Count > 0 || CaptureDeviceListBox.Items.Count > 0;

            MainGrid.IsEnabled = bEnabled;
        }
        private void MicLoopbackCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while the capture list has not been built yet or the list box is missing.
            if (CaptureDevices == null || CaptureDeviceListBox == null)
            {
                return;
            }

            AudioDevice device = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (device != null)
            {
                string sSelectedMicDeviceID = device.ID;

                // A COMException is ignored and the checkbox keeps its new value.
                try
                {
                    AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
                    audioDeviceManager.SetCaptureLoopbackState(sSelectedMicDeviceID, true);
                }
                catch (COMException)
                {

                }
            }
        }

        private void MicLoopbackCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CaptureDevices == null || CaptureDeviceListBox == null)
            {
                return;
            }

            AudioDevice device = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (device != null)
            {
                string sSelectedMicDeviceID = device.ID;

                try
                {
                    AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
                    audioDeviceManager.SetCaptureLoopbackState(sSelectedMicDeviceID, false);
                }
                catch (COMException)
                {

                }
            }

        }

        /// <summary>
        /// Makes the microphone the capture input: every Microphone entry is enabled and set as
        /// default and every LineLevel entry disabled; other types are left alone. If a microphone
        /// was not already default, the next SelectMicLineIn call is suppressed.
        /// </summary>
        private void MicLineInPopUpMicButton_Click(object sender, RoutedEventArgs e)
        {
            MicLineInPopUpMainBorder.Visibility = Visibility.Collapsed;

            if (CaptureDevices == null)
            {
                return;
            }

            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
            foreach (AudioDevice device in CaptureDevices.ToList())
            {
                if (device.Type == EAudioDeviceType.Microphone)
                {
                    if (!device.IsDefault)
                    {
                        _bDontDisplayPopUp = true;
                    }
                    // Enabled before it is made default.
                    audioDeviceManager.SetDeviceState(device.ID, true);
                    audioDeviceManager.SetAsDefaultDevice(device.DataFlow, device.ID);
                }
                else if (device.Type == EAudioDeviceType.LineLevel)
                {
                    audioDeviceManager.SetDeviceState(device.ID, false);
                }
            }
        }

        /// <summary>
        /// Mirror of the microphone button: LineLevel entries are enabled and made default,
        /// Microphone entries disabled.
        /// </summary>
        private void MicLineInPopUpLineInButton_Click(object sender, RoutedEventArgs e)
        {
            MicLineInPopUpMainBorder.Visibility = Visibility.Collapsed;

            if (CaptureDevices == null)
            {
                return;
            }

            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
            foreach (AudioDevice device in CaptureDevices.ToList())
            {
                if (device.Type == EAudioDeviceType.LineLevel)
                {
                    if (!device.IsDefault)
                    {
                        _bDontDisplayPopUp = true;
                    }
                    audioDeviceManager.SetDeviceState(device.ID, true);
                    audioDeviceManager.SetAsDefaultDevice(device.DataFlow, device.ID);
                }
                else if (device.Type == EAudioDeviceType.Microphone)
                {
                    audioDeviceManager.SetDeviceState(device.ID, false);
                }
            }
        }

        private void MenuItemAsDefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is expected to be the AudioDevice the menu was opened
            // for; anything else makes the cast throw.
            Control sender_control = (Control)sender;
            AudioDevice device = (AudioDevice)sender_control.DataContext;
            AudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();
            audioDeviceManager.SetAsDefaultDevice(device.DataFlow, device.ID);
        }

        private void MenuItemOutputLowImpedance_Click(object sender, RoutedEventArgs e)
        {
            Control sender_control = (Control)sender;
            AudioDevice device = (AudioDevice)sender_control.DataContext;
            // Render wrappers carry the impedance controller attached in
            // UpdateRenderAudioDeviceList.
            device.Impedance = EAudioDeviceImpedance.kImpedanceLow;
        }

        private void MenuItemOutputMediumImpedance_Click(object sender, RoutedEventArgs e)
        {
            Control sender_control = (Control)sender;
            AudioDevice device = (AudioDevice)sender_control.DataContext;
            device.Impedance = EAudioDeviceImpedance.kImpedanceMedium;
        }

        private void MenuItemOutputHighImpedance_Click(object sender, RoutedEventArgs e)
        {
            Control sender_control = (Control)sender;
            AudioDevice device = (AudioDevice)sender_control.DataContext;
            device.Impedance = EAudioDeviceImpedance.kImpedanceHigh;
        }

        private void MenuItemInputSelectDevice_Click(object sender, RoutedEventArgs e)
        {
            // Opens the pop-up regardless of how many capture devices exist, unlike
            // SelectMicLineIn.
            MicLineInPopUpMainBorder.Visibility = Visibility.Visible;
        }

        #endregion

        #region Speaker Headphone Handling
        private void SpeakerHeadphonePopUpSpeakerButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden before the switch, so the pop-up closes even if SetOutputDevice throws.
            SpeakerHeadphonePopUpMainBorder.Visibility = Visibility.Collapsed;
            SetOutputDevice(EAudioDeviceType.Speakers);
        }

        private void SpeakerHeadphonePopUpHeadphoneButton_Click(object sender, RoutedEventArgs e)
        {
            SpeakerHeadphonePopUpMainBorder.Visibility = Visibility.Collapsed;
            SetOutputDevice(EAudioDeviceType.Headphones);
        }

        private void MenuItemSpeakerHeadphoneSelectDevice_Click(object sender, RoutedEventArgs e)
        {
            SpeakerHeadphonePopUpMainBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches the hardware output terminal. The target path is the first Speakers device's
        /// FilterName with its last segment replaced by globaltopo, using the same prefix rule as
        /// the headphones name, so {a}.X\Y\speaker gives X\Y\globaltopo. SetTerminalType then gets
        /// 2 for Headphones or 1 for Speakers, only when RenderDevices holds a device of the
        /// requested type.
        /// </summary>
        private void SetOutputDevice(EAudioDeviceType audiodevicetype)
        {
            string pVirtualSrcSetting = null;
            CMediaDriverAPICOM pAudDrvApi = new CMediaDriverAPICOM();
            if (pAudDrvApi != null)
            {
                // With no Speakers device the path stays null and is still passed to
                // SetTerminalType below.
                foreach(AudioDevice device in RenderDevices.ToList())
                { 
                    if (device.Type == EAudioDeviceType.Speakers)
                    {
                        if (device.FilterName[0] == '{') pVirtualSrcSetting = device.FilterName.Substring(4, device.FilterName.LastIndexOf("\\") + 1 - 4) + "globaltopo";
                        else pVirtualSrcSetting = device.FilterName.Substring(0, device.FilterName.LastIndexOf("\\") + 1) + "globaltopo";
                        break;
                    }
                }
                foreach (AudioDevice device in RenderDevices.ToList())
                {
                    if (device.Type == audiodevicetype)
                    {
                        if (device.Type == EAudioDeviceType.Headphones)
                        {
                            pAudDrvApi.SetTerminalType(pVirtualSrcSetting, 2);
                        }
                        else if (device.Type == EAudioDeviceType.Speakers)
                        {
                            pAudDrvApi.SetTerminalType(pVirtualSrcSetting, 1);
                        }
                        break;
                    }
                }
            }
        }
        #endregion


        #region Strix Manager

        private void CheckStrixPowerStatus()
        {
            // The pop-up is given this window before it is shown.
            if (!StrixRaidModeLib.CheckStrixBoxPowerStatus())
            {
                PowerWarningPopUp.SetMainWindow(this);
                PowerWarningPopUp.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Profiles

        private void ShowStoryboard(string storyboardname)
        {
            // A missing key makes the resource indexer return null, so the call does nothing.
            Storyboard storyboard = (Storyboard)this.Resources[storyboardname];
            if (storyboard != null)
            {
                storyboard.Begin(this);
            }
        }

        /// <summary>
        /// Plays the saved-profile flash animation for each setting change the profile combo box
        /// reports; the arguments are not used.
        /// </summary>
        private void ProfileComboBox_SettingChanged
            (object sender, Guid profileId, ENahimicSetting value)
        {
            ShowStoryboard("FlashProfileSavedStoryboard");
        }

        /// <summary>
        /// Returns an empty string when FindResource throws for a missing key or the resource is
        /// not a string.
        /// </summary>
        private string GetResourceString(string resName)
        {
            string resString = "";

            try
            {
                resString = (string)FindResource(resName);
            }
            catch { }

            return resString;
        }

        private void AddProfileButton_Click(object sender, RoutedEventArgs e)
        {
            ProfileCopyControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Exports the selected profile's store to a file. If OpenProfile yields null nothing
        /// happens; otherwise the save dialog suggests the profile's name with the .nsx2 extension.
        /// </summary>
        private void ExportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            Guid currentProfileId = ProfilesSelectorComboBox.ProfileId;
            INSProfile currentProfile;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(currentProfileId, out currentProfile);
            if (currentProfile == null)
            {
                return;
            }

            string currentProfileName;
            currentProfile.GetName(out currentProfileName);

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = currentProfileName;
            saveFileDialog.DefaultExt = ".nsx2";
            try
            {
                // The filter label comes from the PresetDocumentType resource, with a fixed
                // English label when it is missing; a resource value of Presets gives the filter
                // Presets|*.nsx2.
                string filterExtensionPreset = (string)FindResource("PresetDocumentType");
                saveFileDialog.Filter = filterExtensionPreset + "|*.nsx2";
            }
            catch
            {
                saveFileDialog.Filter = "Profile|*.nsx2";
            }

            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ValidateNames = true;
            bool? result = saveFileDialog.ShowDialog();
            // The export runs only when ShowDialog returned true; false or null skip it.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                INSStore currentStore;
                currentProfile.OpenStore(out currentStore);

                currentStore.ExportToFile(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Imports .nsx2 files, each as a profile named after its file (Gaming.nsx2 becomes
        /// Gaming). An existing deletable profile of that name is overwritten after a Yes/No
        /// prompt; a non-deletable one is refused with a message; otherwise the last targeted
        /// profile is duplicated, renamed and filled from the file. The last profile written
        /// becomes the default application's profile.
        /// </summary>
        private void ImportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            try
            {
                string filterExtensionPreset = (string)FindResource("PresetDocumentType");
                openFileDialog.Filter = filterExtensionPreset + "|*.nsx2";
            }
            catch
            {
                openFileDialog.Filter = "Profile|*.nsx2";
            }
            openFileDialog.Multiselect = true;

            bool? result = openFileDialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                // Tracks the profile most recently written; new profiles are duplicated from it,
                // so with two new files the second starts as a copy of the first import rather
                // than of the originally selected profile.
                Guid currentProfileId = ProfilesSelectorComboBox.ProfileId;
                bool somethingImported = false;

                foreach (string filepath in openFileDialog.FileNames)
                {
                    string wantedProfileName = System.IO.Path.GetFileNameWithoutExtension(filepath);
                    // Defaults kept when no name matches; IsProfilePresent overwrites them only on
                    // a match.
                    bool canBeDeleted = true;
                    Guid foundProfileId = currentProfileId;

                    if (IsProfilePresent(wantedProfileName, ref foundProfileId, ref canBeDeleted))
                    {
                        if (canBeDeleted)
                        {
                            bool wannaOverwrite = false;

                            // Ask the user if he wants to overwrite
                            try
                            {
                                // The prompt text comes from a resource; if the lookup throws, a
                                // fixed English question is shown instead, with the profile name
                                // as caption in both cases.
                                string importMessage = (string)FindResource("PresetImportOverwriteMessage");
                                MessageBoxResult r =
                                    MessageBox.Show(importMessage, wantedProfileName, MessageBoxButton.YesNo);
                                wannaOverwrite = r == System.Windows.MessageBoxResult.Yes;
                            }
                            catch
                            {
                                MessageBoxResult r =
                                    MessageBox.Show("Do you want to replace this profile ?", wantedProfileName, MessageBoxButton.YesNo);
                                wannaOverwrite = r == System.Windows.MessageBoxResult.Yes;
                            }

                            if (wannaOverwrite)
                            {
                                INSProfile profileFound;
                                INSStore currentStore;
                                // The overwritten profile becomes the one pushed to the default
                                // application and the source for later duplicates.
                                currentProfileId = foundProfileId;

                                // CoCreate the current Profile
                                NahimicSettingsControl.s_NahimicSettings.OpenProfile(currentProfileId, out profileFound);
                                // Open its store
                                profileFound.OpenStore(out currentStore);
                                // Import the file into this profile
                                currentStore.ImportFromFile(filepath);
                                somethingImported = true;
                            }
                        }
                        else
                        {
                            // Non-deletable profiles are never overwritten; the file is skipped
                            // after the message.
                            MessageBox.Show(GetResourceString("CannotOverwriteProfileMessage"), wantedProfileName);
                        }
                    }
                    else
                    {
                        INSProfile newProfile;
                        INSStore newProfileStore;

                        // The copy inherits every setting of the source profile before the file's
                        // contents are imported over them.
                        NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(currentProfileId, out newProfile);
                        // Rename it
                        newProfile.SetName(wantedProfileName);

                        newProfile.OpenStore(out newProfileStore);
                        newProfileStore.ImportFromFile(filepath);
                        somethingImported = true;

                        // The new profile becomes the source for the next duplicate and the one
                        // pushed at the end.
                        newProfile.GetId(out currentProfileId);
                    }
                }

                // Skipped when every file was declined or refused, leaving the default
                // application's profile unchanged.
                if (somethingImported)
                {
                    // Push it
                    INSApplication currentDefaultApp;
                    NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out currentDefaultApp);

                    INSProfile currentProfile;
                    NahimicSettingsControl.s_NahimicSettings.OpenProfile(currentProfileId, out currentProfile);
                    currentDefaultApp.SetProfile(currentProfile);
                }
            }
        }

        /// <summary>
        /// Looks up a profile by exact, case-sensitive name. All profiles are fetched by index
        /// first and then compared in index order; the first match fills profileId and canbeDeleted
        /// through the refs and returns true. With no match the refs keep the caller's values and
        /// false is returned.
        /// </summary>
        private bool IsProfilePresent(string profileName, ref Guid profileId, ref bool canbeDeleted)
        {
            Int32 countOfProfiles;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out countOfProfiles);

            List<INSProfile> profiles = new List<INSProfile>(countOfProfiles);
            for (int i = 0; i < countOfProfiles; i++)
            {
                INSProfile profile;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out profile);
                profiles.Add(profile);
            }

            foreach (var profile in profiles)
            {
                string name;
                profile.GetName(out name);
                if (name == profileName)
                {
                    profile.GetId(out profileId);
                    profile.CanBeDeleted(ref canbeDeleted);
                    return true;
                }
            }

            return false;
        }

        private void DeleteButton_DeleteRequested(object sender, ProfileDeleteButton.DeleteRequestEventArgs e)
        {
            // Deletion waits for the confirmation control; OK deletes and Cancel only hides it.
            DeleteProfileConfirmationControl.Visibility = Visibility.Visible;
        }

        private void DeleteProfileConfirmationButton_OK_Click(object sender, RoutedEventArgs e)
        {
            ProfileDeleteButton.DeleteProfile();
            DeleteProfileConfirmationControl.Visibility = Visibility.Hidden;
        }

        private void DeleteProfileConfirmationButton_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DeleteProfileConfirmationControl.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Form Combox Handling

        /// <summary>
        /// Wraps a channel count for the playback-configuration box: ToString gives the shown label
        /// (6 shows as 5.1) and Equals compares counts, so a freshly built item can be matched to
        /// the previous selection.
        /// </summary>
        class ChannelConfig
        {
            public int ChannelCount { get; set; }

            public ChannelConfig(int channelCount)
            {
                ChannelCount = channelCount;
            }

            public override string ToString()
            {
                if (ChannelCount == 2) { return "Stereo"; }
                else if (ChannelCount == 4) { return "4.0"; }
                else if (ChannelCount == 6) { return "5.1"; }
                else if (ChannelCount == 8) { return "7.1"; }
                return "Unknown";
            }

            /// <summary>
            /// Two distinct instances with the same count are equal; null or another type never is.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ChannelConfig)
                {
                    ChannelConfig channel = (ChannelConfig)obj;
                    return channel.ChannelCount == ChannelCount;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Same pattern for rates in Hz: 44100 shows as 44.1 kHz, and rates outside the six known
        /// values show Unknown.
        /// </summary>
        class SampleRate
        {
            public int Rate { get; set; }

            public SampleRate(int rate)
            {
                Rate = rate;
            }

            public override string ToString()
            {
                if (Rate == 44100) { return "44.1 kHz"; }
                else if (Rate == 48000) { return "48 kHz"; }
                else if (Rate == 88200) { return "88.2 kHz"; }
                else if (Rate == 96000) { return "96 kHz"; }
                else if (Rate == 176400) { return "176.4 kHz"; }
                else if (Rate == 192000) { return "192 kHz"; }
                return "Unknown";
            }

            public override bool Equals(object obj)
            {
                if (obj is SampleRate)
                {
                    SampleRate sampleRate = (SampleRate)obj;
                    return sampleRate.Rate == Rate;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Same pattern for bit depths; 32 has a label although the enumerator is only given 16 and
        /// 24 as candidates.
        /// </summary>
        class BitDepth
        {
            public int Depth { get; set; }

            public BitDepth(int depth)
            {
                Depth = depth;
            }

            public override string ToString()
            {
                if (Depth == 16) { return "16 bits"; }
                else if (Depth == 24) { return "24 bits"; }
                else if (Depth == 32) { return "32 bits"; }
                return "Unknown";
            }

            public override bool Equals(object obj)
            {
                if (obj is BitDepth)
                {
                    BitDepth bitDepth = (BitDepth)obj;
                    return bitDepth.Depth == Depth;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// A channel change first refreshes bit depths using the current sample-rate selection,
        /// then sample rates for the new channel count and refreshed depth, then writes the format
        /// and redraws the 3D controls. Replacing ItemsSource or SelectedItem in those helpers can
        /// raise the other boxes' SelectionChanged handlers, which are not muted here, so
        /// SetAudioFormat may run more than once for one user change.
        /// </summary>
        private void PlaybackConfigurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bMuteAudioFormatComboBoxes)
            {
                return;
            }
            UpdateBitDepthsComboBoxItemsSource();
            UpdateSampleRateComboBoxItemsSource();

            SetAudioFormat();
            Update3DNSControls();
        }

        /// <summary>
        /// A rate change only alters which bit depths are offered; the channel list stays as it is.
        /// </summary>
        private void SampleRateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bMuteAudioFormatComboBoxes)
            {
                return;
            }
            UpdateBitDepthsComboBoxItemsSource();

            SetAudioFormat();
        }

        private void BitDepthsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bMuteAudioFormatComboBoxes)
            {
                return;
            }
            SetAudioFormat();
        }

        /// <summary>
        /// Fills the channel box from the enumerator and selects the entry equal to the mixer's
        /// channel count; if that count is not offered, for example a one-channel mix, nothing is
        /// selected.
        /// </summary>
        private void UpdatePlaybackConfigurationComboBox(AudioDevice device)
        {
            ChannelConfig itemToSelect = null;
            int deviceNumChannel = device.MixerFormat.Channels;

            List<int> channelCounts = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetChannelConfigs() : new List<int>();
            List<ChannelConfig> values = new List<ChannelConfig>();
            foreach (var channelCount in channelCounts)
            {
                ChannelConfig item = new ChannelConfig(channelCount);
                values.Add(item);

                if (deviceNumChannel == item.ChannelCount)
                {
                    itemToSelect = item;
                }
            }

            PlaybackConfigurationComboBox.ItemsSource = values;
            PlaybackConfigurationComboBox.SelectedItem = itemToSelect;
        }

        /// <summary>
        /// Offers the rates the enumerator lists for the mixer's channel count and selects the one
        /// equal to the mixer's rate.
        /// </summary>
        private void UpdateSampleRateComboBox(AudioDevice device)
        {
            SampleRate itemToSelect = null;
            int deviceSamplingRate = device.MixerFormat.SampleRate;

            List<int> sampleRates = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetSampleRates(device.MixerFormat.Channels) : new List<int>();
            List<SampleRate> values = new List<SampleRate>();
            foreach (var sampleRate in sampleRates)
            {
                SampleRate item = new SampleRate(sampleRate);
                values.Add(item);

                if (deviceSamplingRate == item.Rate)
                {
                    itemToSelect = item;
                }
            }

            SampleRateComboBox.ItemsSource = values;
            SampleRateComboBox.SelectedItem = itemToSelect;
        }

        private void UpdateBitDepthsComboBox(AudioDevice device)
        {
            BitDepth itemToSelect = null;
            // A 32-bit container holding 24 valid bits is shown as 24. Example: BitsPerSample 32
            // with ValidBitsPerSample 24 selects the 24 bits entry, while a plain 32-bit format
            // selects 32 only if the enumerator lists it.
            int trueValidBitsPerSample = device.MixerFormat.BitsPerSample;
            if (device.MixerFormat is WaveFormatExtensible)
            {
                WaveFormatExtensible waveFormatExtensible = (WaveFormatExtensible)device.MixerFormat;
                if (waveFormatExtensible.BitsPerSample == 32 && waveFormatExtensible.ValidBitsPerSample == 24)
                {
                    trueValidBitsPerSample = 24;
                }
            }

            List<int> bitDepths = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetBitRates(device.MixerFormat.Channels, device.MixerFormat.SampleRate) : new List<int>();
            List<BitDepth> values = new List<BitDepth>();
            foreach (var bitDepth in bitDepths)
            {
                BitDepth item = new BitDepth(bitDepth);
                values.Add(item);
                if (trueValidBitsPerSample == bitDepth)
                {
                    itemToSelect = item;
                }
            }

            BitDepthsComboBox.ItemsSource = values;
            BitDepthsComboBox.SelectedItem = itemToSelect;
        }

        /// <summary>
        /// Rebuilds the rate list for the selected channel count and bit depth, keeping the
        /// previous rate if still offered, otherwise the first rate in the enumerator's order.
        /// Example: 192 kHz was selected and the pair now offers only 44.1 and 48 kHz, so 44.1 kHz
        /// is selected. With nothing offered, the box gets an empty list and a console message.
        /// </summary>
        private void UpdateSampleRateComboBoxItemsSource()
        {
            // Captured first; the new list holds new SampleRate objects, so the old selection is
            // matched by value through Equals.
            SampleRate sampleRate = (SampleRate)SampleRateComboBox.SelectedItem;
            ChannelConfig channelConfig = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
            if (channelConfig == null)
            {
                return;
            }
            BitDepth bitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;
            if (bitDepth == null)
            {
                return;
            }

            // bitDepth is read from the bit-depth box, which the caller has just refreshed. If
            // that box has no selection here, the sample rates are left as they are.
            List<int> sampleRates = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetSampleRates(channelConfig.ChannelCount, bitDepth.Depth) : new List<int>();
            List<SampleRate> values = new List<SampleRate>();
            SampleRate itemToSelect = null;
            foreach (var sampleRateSupported in sampleRates)
            {
                SampleRate item = new SampleRate(sampleRateSupported);
                values.Add(item);
                if (item.Equals(sampleRate))
                {
                    itemToSelect = item;
                }
            }

            SampleRateComboBox.ItemsSource = values;
            if (itemToSelect != null)
            {
                SampleRateComboBox.SelectedItem = itemToSelect;
            }
            else
            {
                if (values.Count > 0)
                {
                    SampleRateComboBox.SelectedIndex = 0;
                }
                else
                {
                    System.Console.WriteLine("No available sample rate !!!");
                }
            }
        }

        /// <summary>
        /// Same rebuild for bit depths, keyed on the selected channel count and sample rate;
        /// returns early if either is unselected.
        /// </summary>
        private void UpdateBitDepthsComboBoxItemsSource()
        {
            // Captured first and matched by value against the new BitDepth objects.
            BitDepth bitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;
            ChannelConfig channelConfig = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
            SampleRate sampleRate = (SampleRate)SampleRateComboBox.SelectedItem;

            if (channelConfig == null || sampleRate == null)
            {
                return;
            }

            List<int> bitDepths = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetBitRates(channelConfig.ChannelCount, sampleRate.Rate) : new List<int>();
            List<BitDepth> values = new List<BitDepth>();
            BitDepth itemToSelect = null;

            foreach (var bitDepthSupported in bitDepths)
            {
                BitDepth item = new BitDepth(bitDepthSupported);

                values.Add(item);
                if (item.Equals(bitDepth))
                {
                    itemToSelect = item;
                }
            }

            BitDepthsComboBox.ItemsSource = values;
            if (itemToSelect != null)
            {
                BitDepthsComboBox.SelectedItem = itemToSelect;
            }
            else
            {
                if (values.Count > 0)
                {
                    BitDepthsComboBox.SelectedIndex = 0;
                }
                else
                {
                    System.Console.WriteLine("No available bit rate !!!");
                }
            }
        }

        /// <summary>
        /// Writes the boxes' selected format to the selected render device. Returns without change
        /// if any box or the device is unselected, or if the enumerator has no matching format. The
        /// COM call is made only when the converted format differs from the current mixer format.
        /// </summary>
        private void SetAudioFormat()
        {
            ChannelConfig channelConfig = (ChannelConfig)PlaybackConfigurationComboBox.SelectedItem;
            SampleRate sampleRate = (SampleRate)SampleRateComboBox.SelectedItem;
            BitDepth bitDepth = (BitDepth)BitDepthsComboBox.SelectedItem;

            if (channelConfig == null || sampleRate == null || bitDepth == null)
            {
                return;
            }

            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (device == null)
            {
                return;
            }

            WaveFormatExtensible waveFormatExtensible = _audioFormatEnumerator != null ? _audioFormatEnumerator.GetSupportedFormat(channelConfig.ChannelCount, sampleRate.Rate, bitDepth.Depth) : null;
            if (waveFormatExtensible == null)
            {
                System.Console.WriteLine("Error: null audio format for channels '{0}' sample rate '{1}' bit rate '{2}'",
                    channelConfig.ChannelCount, sampleRate.Rate, bitDepth.Depth);
                return;
            }
            // Converted to the structure the COM manager takes by ref.
            WAVEFORMATEXTENSIBLE waveFormat = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(waveFormatExtensible);

            WaveFormat currentWaveFormat = device.MixerFormat;
            WaveFormatExtensible currentWaveFormatExtensible = currentWaveFormat is WaveFormatExtensible ? (WaveFormatExtensible)currentWaveFormat : null;

            // Differs if rate, channels or container size differ, or valid bits differ when the
            // current format is extensible. Example: a mixer at 2 channels, 48000 Hz, 16 bits with
            // 44.1 kHz selected gives 48000 != 44100, so the format is sent; selecting the current
            // values again sends nothing.
            bool needToUpdateFormat =
                currentWaveFormat.SampleRate != waveFormat.nSamplesPerSec ||
                currentWaveFormat.Channels != waveFormat.nChannels ||
                currentWaveFormat.BitsPerSample != waveFormat.wBitsPerSample ||
                (currentWaveFormatExtensible != null && currentWaveFormatExtensible.ValidBitsPerSample != waveFormat.wValidBitsPerSample);
            if (needToUpdateFormat)
            {
                AudioDeviceManagerCOM audioManager = new AudioDeviceManagerCOMClass();
                try
                {
                    audioManager.SetAudioFormat(device.ID, ref waveFormat);
                }
                catch
                {
                    // A failed set is only logged; the boxes keep showing the rejected format.
                    System.Console.WriteLine("Cannot set the audio format " + waveFormat);
                }
            }
        }

        /// <summary>
        /// Chooses the 3D panel from the selected device's mixer channel count. Stereo shows the
        /// virtual-surround controls, and the radio button picks the virtual or the real speaker
        /// view, the real one masked to FL and FR. Other counts show the upmix controls and a real
        /// speaker view whose mask lists the channels present.
        /// </summary>
        private void Update3DNSControls()
        {
            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;

            if (device != null)
            {
                if (device.MixerFormat.Channels == 2)
                {
                    VirtualSurroundControlGrid.Visibility = System.Windows.Visibility.Visible;
                    UpmixControlGrid.Visibility = System.Windows.Visibility.Hidden;

                    if (VirtualSurroundOnRadioButton.State)
                    {
                        NahimicSettings3DSpeakersVirtual.Visibility = System.Windows.Visibility.Visible;
                        NahimicSettings3DSpeakersReal.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        NahimicSettings3DSpeakersVirtual.Visibility = System.Windows.Visibility.Hidden;
                        NahimicSettings3DSpeakersReal.Visibility = System.Windows.Visibility.Visible;
                        NahimicSettings3DSpeakersReal.NSAudioMask = EAudioMask.FL | EAudioMask.FR;
                    }
                }
                else
                {
                    VirtualSurroundControlGrid.Visibility = System.Windows.Visibility.Hidden;
                    UpmixControlGrid.Visibility = System.Windows.Visibility.Visible;
                    NahimicSettings3DSpeakersVirtual.Visibility = System.Windows.Visibility.Hidden;
                    NahimicSettings3DSpeakersReal.Visibility = System.Windows.Visibility.Visible;

                    // 4 channels: front and rear pairs; 6: adds FC and SW; 8: also adds SL and SR.
                    // Any other count throws; only the call from UpdateAudioDeviceData sits inside
                    // a catch.
                    switch (device.MixerFormat.Channels)
                    {
                        case 4:
                            NahimicSettings3DSpeakersReal.NSAudioMask =
                                EAudioMask.FL | EAudioMask.FR | EAudioMask.RL | EAudioMask.RR;
                            break;
                        case 6:
                            NahimicSettings3DSpeakersReal.NSAudioMask =
                                EAudioMask.FL | EAudioMask.FC | EAudioMask.FR |
                                EAudioMask.RL | EAudioMask.RR | EAudioMask.SW;
                            break;
                        case 8:
                            NahimicSettings3DSpeakersReal.NSAudioMask =
                                EAudioMask.FL | EAudioMask.FC | EAudioMask.FR |
                                EAudioMask.RL | EAudioMask.RR | EAudioMask.SL |
                                EAudioMask.SR | EAudioMask.SW;
                            break;
                        default:
                            throw new Exception("Unkwoned Audio Format");
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the mixer only while it is visible and the selection is Active; otherwise it
        /// keeps its previous device until reopened.
        /// </summary>
        private void UpdateChannelMixer()
        {
            if (ChannelMixerControl.Visibility != Visibility.Visible)
            {
                return;
            }
            AudioDevice device = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (device != null && device.State == DeviceState.Active)
            {
                ChannelMixerControl.SetAudioDevice(device);
            }
        }

        private void VirtualSurroundRadioButtons_State_Change(object sender, EventArgs e)
        {
            Update3DNSControls();
        }

        #endregion
        #region Global GUI Controls

        /// <summary>
        /// Points all eight channel meters at one shared list holding the default render endpoint's
        /// meter information, so they follow the system default and not the list box selection. A
        /// COMException, such as when no default endpoint exists, is swallowed and the meters keep
        /// their previous source.
        /// </summary>
        public void UpdateGlobalVUMeters()
        {
            try
            {
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                if (enumerator != null)
                {
                    MMDevice defaultDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
                    if (defaultDevice != null)
                    {
                        List<AudioMeterInformation> audioMeterInformations =
                        (
                            new List<AudioMeterInformation> { defaultDevice.AudioMeterInformation }
                        );
                        if (audioMeterInformations != null)
                        {
                            GlobalVUMeterFL.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterFR.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterFC.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterSW.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterRL.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterRR.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterSL.AudioMeterInformations = audioMeterInformations;
                            GlobalVUMeterSR.AudioMeterInformations = audioMeterInformations;
                        }
                    }
                }
            }
            catch (COMException)
            {
            }
        }

        #endregion

        #region SonicRadar
        private void InitializeSonicRadar()
        {
            // The radar panel is always shown; no availability check is made.
            SonicRadarPlugin.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Launches the service executable with /Start arguments; skipped while the control's
        /// settings handler reports muted. The Unchecked handler sends the matching /Stop.
        /// </summary>
        private void SonicRadarOnOff_Checked(object sender, EventArgs e)
        {
            if (SonicRadarOnOff.SettingsHandler.IsMuted)
            {
                return;
            }
             
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = "nhBriveriaStrixsvc32.exe";
            pro.StartInfo.Arguments = "/Start SM::Radar ApplicationDetection SonicMapperProfile";
            pro.Start();
        }

        private void SonicRadarOnOff_Unchecked(object sender, EventArgs e)
        {
            if (SonicRadarOnOff.SettingsHandler.IsMuted)
            {
                return;
            }

            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = "nhBriveriaStrixsvc32.exe";
            pro.StartInfo.Arguments = "/Stop SM::Radar ApplicationDetection SonicMapperProfile";
            pro.Start();
        }

        private void SonicRadarButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new SonicRadar process on every click; nothing checks for one already
            // running.
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = "SonicRadar.exe";
            pro.Start();
        }

        #endregion

        #region Strix Raid Mode
        /// <summary>
        /// Populates the raid-mode combo box and checkbox only when the helper's initialization,
        /// which receives this window, succeeds. _bUpdateUI is raised around the population so the
        /// combo box and checkbox handlers do not send the loaded values back.
        /// </summary>
        private void InitializeStrixRaidMode()
        {
            if (StrixRaidModeLib.InitializeStrixRaidMode(this))
            {
                _bUpdateUI = true;
                StrixRaidModeLib.InitializeStrixRaidModeComboBox(StrixRaidModeComboBox);
                bool bPluginEnabled, bIsCustomMode;
                StrixRaidModeLib.GetStrixRaidModeStatus(out bPluginEnabled, out bIsCustomMode);
                // The panel can be visible yet disabled when the helper reports the plugin as off.
                StrixRaidModePlugin.IsEnabled = bPluginEnabled;
                StrixRaidModeCheckBox.IsChecked = bIsCustomMode;
                _bUpdateUI = false;
                StrixRaidModePlugin.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                StrixRaidModePlugin.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void UninitializeStrixRaidMode()
        {
            StrixRaidModeLib.UninitializeStrixRaidMode();
        }

        private void StrixRaidModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bUpdateUI)
            {
                return;
            }

            // Hands the selected item object back to the helper that filled the combo box.
            StrixRaidModeLib.SelectStrixRaidModeComboBoxItem(StrixRaidModeComboBox.SelectedItem);
        }

        private void StrixRaidModeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_bUpdateUI)
            {
                return;
            }

            // Only user changes reach the helper; loads done under _bUpdateUI return above.
            StrixRaidModeLib.SetStrixRaidModeCustomMode(true);
        }

        private void StrixRaidModeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_bUpdateUI)
            {
                return;
            }

            StrixRaidModeLib.SetStrixRaidModeCustomMode(false);
        }
        #endregion

        #region DolbyHomeTheater

        private void InitializeDolbyHomeTheater()
        {
            // The helper receives this window; on failure the panel is hidden and no state is
            // read.
            if (DolbyHomeTheaterLib.InitializeDolbyHomeTheater(this))
            {
                UpdateDolbyHomeTheater();
                DolbyPlugin.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                DolbyPlugin.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Syncs DolbyCheckBox and the effect controls with the helper's state; nothing changes
        /// when GetDolbyState fails. The checkbox is set without raising _bUpdateUI, so its Checked
        /// or Unchecked handler runs if the value changes.
        /// </summary>
        public void UpdateDolbyHomeTheater()
        {
            bool bEnabled = false;
            if (DolbyHomeTheaterLib.GetDolbyState(out bEnabled))
            {
                DolbyCheckBox.IsChecked = bEnabled;
                // Passes the inverse: with the state on, the effect controls are disabled and
                // masked.
                EnableRenderEffectControls(!bEnabled);
            }
        }

        /// <summary>
        /// bEnabled refers to the effect controls. Example: true enables the profile and tuning
        /// areas, collapses both masks, disables DolbyButton and hides DolbyMsgBox if shown; false
        /// does the opposite and leaves the message box as it is.
        /// </summary>
        private void EnableRenderEffectControls(bool bEnabled)
        {
            DolbyButton.IsEnabled = !bEnabled;
            ProfileStackPanel.IsEnabled = bEnabled;
            AudioEnhancementGrid.IsEnabled = bEnabled;
            AudioEnhancementGridMask.Visibility = bEnabled ? Visibility.Collapsed : Visibility.Visible;

            TuningGrid.IsEnabled = bEnabled;
            TuningGridMask.Visibility = bEnabled ? Visibility.Collapsed : Visibility.Visible;

            if (bEnabled && DolbyMsgBox.Visibility == Visibility.Visible)
            {
                DolbyMsgBox.Visibility = Visibility.Hidden;
            }
        }

        private void DolbyButton_Click(object sender, RoutedEventArgs e)
        {
            DolbyHomeTheaterLib.OpenDolbyHomeTheaterUI();
        }

        private void DolbyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_bUpdateUI)
            {
                return;
            }

            // Skipped while _bUpdateUI is set, so only changes made outside guarded code reach the
            // helper.
            DolbyHomeTheaterLib.SetDolbyState(false);
        }

        private void DolbyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_bUpdateUI)
            {
                return;
            }

            DolbyHomeTheaterLib.SetDolbyState(true);
        }

       

        private void DolbyMask_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking a mask shows the message box; EnableRenderEffectControls(true) hides it
            // again.
            DolbyMsgBox.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
