/*
 * A closable panel of per-channel volume sliders for one device. Calling SetAudioDevice again
 * replaces the sliders with those of the new device. Close only hides the panel, so the sliders it
 * holds stay live.
 */
using System.Windows;
using System.Windows.Controls;

using NAudio.CoreAudioApi;
using AudioDeviceManager;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for ChannelMixer.xaml
    /// </summary>
    public partial class ChannelMixer : UserControl
    {
        public ChannelMixer()
        {
            InitializeComponent();
        }

        // Shows one slider per channel of the device's endpoint volume, each reading and writing
        // that channel's level.
        public void SetAudioDevice(AudioDevice device)
        {
            // Clearing first makes each call a full rebuild, so sliders of an earlier device do
            // not pile up next to the new ones.
            ChannelsStackPanel.Children.Clear();

            AudioEndpointVolumeChannels channels = device.EndpointVolume.Channels;
            for (int i = 0; i < channels.Count; i++)
            {
                // Copied into a local inside the loop, so each slider's handler captures its own
                // channel rather than the shared index i.
                AudioEndpointVolumeChannel channel = channels[i];
                // Maximum 1 matches the scalar level's 0 to 1 range; Minimum keeps its default of
                // 0.
                Slider slider = new Slider
                {
                    Orientation = Orientation.Vertical,
                    Maximum = 1,
                    Value = channel.VolumeLevelScalar
                };
                // Value is set in the initializer before this handler is attached, so building the
                // slider writes nothing back to the device.
                slider.ValueChanged += (sender, e) => channel.VolumeLevelScalar = (float)e.NewValue;
                ChannelsStackPanel.Children.Add(slider);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
