/*
 * A closable panel listing devices' volume controls. Each row's slider and mute box are given only
 * the device's ID, and the panel keeps no reference to the devices. Close only hides it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using NAudio.CoreAudioApi;
using AudioDeviceManager;
using NahimicSettingsWPFControls;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for RecordMixer.xaml
    /// </summary>
    public partial class RecordMixer : UserControl
    {
        public RecordMixer()
        {
            InitializeComponent();
        }

        // Shows one row per active capture device: its name, its volume and its mute.
        public void SetAudioDeviceList(HashSet<AudioDevice> devices)
        {
            // Clearing first makes each call a full rebuild, so a device that left the set or
            // stopped being active loses its row.
            DevicesStackPanel.Children.Clear();

            foreach (AudioDevice device in devices)
            {
                if (device.State != DeviceState.Active)
                {
                    continue;
                }

                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new TextBlock { Text = device.ToString(), Width = 200 });
                row.Children.Add(new WindowsVolumeSlider { MMDeviceID = device.ID, Width = 200 });
                row.Children.Add(new WindowsMuteCheckbox { MMDeviceID = device.ID });
                DevicesStackPanel.Children.Add(row);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
