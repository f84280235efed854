/*
 * A panel that walks through a fixed list of step texts one at a time, with _step holding the
 * shown index. Next moves forward, and on the last step it closes instead. Either way of closing
 * hides the panel and resets it to the first step, so it starts over when shown again.
 */
using System.Windows;
using System.Windows.Controls;

namespace NahimicTutorial
{
    /// <summary>
    /// Interaction logic for UITutorial.xaml
    /// </summary>
    public partial class UITutorial : UserControl
    {
        private static readonly string[] s_steps =
        {
            "Output: choose the output device, its volume and its format.",
            "Input: choose the input device, its volume and its loopback.",
            "Profile: choose, add, delete, export and import the effect profiles.",
            "Effects: set the equalizer, the enhancements and the surround of the profile.",
            "Advanced plug-ins: the radar, the raid mode of the control box and Dolby Home Theater."
        };

        private int _step = 0;

        public UITutorial()
        {
            InitializeComponent();
            ShowStep(0);
        }

        private void ShowStep(int step)
        {
            _step = step;
            StepTextBlock.Text = s_steps[step];
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // With five steps, Next on step 3 shows step 4; on step 4, 4 + 1 is not below 5, so
            // the panel closes.
            if (_step + 1 < s_steps.Length)
            {
                ShowStep(_step + 1);
            }
            else
            {
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Hides the tutorial and goes back to the first step.
        private void Close()
        {
            Visibility = Visibility.Hidden;
            ShowStep(0);
        }
    }
}
