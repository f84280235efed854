/*
 * Turns Core Audio endpoint notifications into refreshes of the main window. State changes of
 * devices that pass the window's filter rebuild both device lists, refresh that device's render
 * data and check device presence. Additions and removals rebuild the lists and check presence.
 * Default-device changes count only for the Multimedia role, and property changes count only for
 * the device format.
 */
using System;

using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace UISonicStudioSC
{
    /// <summary>
    /// Receives the system's endpoint notifications and hands each one to the main window on its
    /// Dispatcher, since the system calls it on its own thread.
    /// </summary>
    public class MMDeviceNotification : IMMNotificationClient
    {
        private readonly MainWindow _mainWindow;

        public MMDeviceNotification(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// BeginInvoke queues the action and returns at once, so the notifying thread never waits
        /// for the UI.
        /// </summary>
        private void Invoke(Action action)
        {
            _mainWindow.Dispatcher.BeginInvoke(action);
        }

        private void UpdateAudioDeviceLists()
        {
            _mainWindow.UpdateRenderAudioDeviceList();
            _mainWindow.UpdateCaptureAudioDeviceList();
        }

        #region IMMNotificationClient

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            Invoke(() =>
            {
                // The device is looked up when the queued action runs, not when the notification
                // arrived.
                MMDevice mmDevice = new MMDeviceEnumerator().GetDevice(deviceId);
                if (_mainWindow.FilterAudioDevice(mmDevice))
                {
                    UpdateAudioDeviceLists();
                    _mainWindow.ForceUpdateRenderAudioDeviceData(deviceId);
                    // SelectMicLineIn runs only for a capture device that has just become active,
                    // not for render devices or other states.
                    if (mmDevice.DataFlow == DataFlow.Capture && newState == DeviceState.Active)
                    {
                        _mainWindow.SelectMicLineIn();
                    }
                    _mainWindow.CheckAudioDevicePresence();
                }
            });
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            Invoke(() =>
            {
                UpdateAudioDeviceLists();
                _mainWindow.CheckAudioDevicePresence();
            });
        }

        public void OnDeviceRemoved(string deviceId)
        {
            Invoke(() =>
            {
                UpdateAudioDeviceLists();
                _mainWindow.CheckAudioDevicePresence();
            });
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // The system reports a default change separately for each role, so following only one
            // role keeps a single switch from refreshing the window more than once.
            if (role != Role.Multimedia)
            {
                return;
            }

            if (flow == DataFlow.Render)
            {
                Invoke(() => _mainWindow.HandleDefaultRenderDeviceChanged(defaultDeviceId));
            }
            else if (flow == DataFlow.Capture)
            {
                Invoke(() => _mainWindow.UpdateCaptureAudioDeviceList());
            }
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            PropertyKey deviceFormatKey = PropertyKeys.PKEY_AudioEngine_DeviceFormat;
            // The key is matched on both its format GUID and its property id. Every other property
            // change is dropped without touching the window.
            if (key.formatId == deviceFormatKey.formatId && key.propertyId == deviceFormatKey.propertyId)
            {
                Invoke(() => _mainWindow.ForceUpdateRenderAudioDeviceData(pwstrDeviceId));
            }
        }

        #endregion
    }
}
