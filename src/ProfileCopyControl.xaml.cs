using System.Windows;
using System.Windows.Controls;

using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for ProfileCopyControl.xaml
    /// </summary>
    public partial class ProfileCopyControl : UserControl
    {
        public ProfileCopyControl()
        {
            InitializeComponent();
        }

        // Duplicates the profile selected in the window, names the copy and sets it on the
        // default application. An empty name does nothing.
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string sName = ProfileNameTextBox.Text;
            if (sName == "")
            {
                return;
            }

            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            INSProfile newProfile;
            NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(mainWindow.ProfilesSelectorComboBox.ProfileId, out newProfile);
            newProfile.SetName(sName);

            INSApplication defaultApp;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out defaultApp);
            defaultApp.SetProfile(newProfile);

            Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Hide()
        {
            ProfileNameTextBox.Text = "";
            Visibility = Visibility.Hidden;
        }
    }
}
