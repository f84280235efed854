/*
 * A notice panel whose OK button only hides it, so it stays loaded and can be shown again by
 * setting its Visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for DolbyMessageBox.xaml
    /// </summary>
    public partial class DolbyMessageBox : UserControl
    {
        public DolbyMessageBox()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
