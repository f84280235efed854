/*
 * A warning panel with two ways out: OK hides it and leaves the program running, while Exit closes
 * the main window. SetMainWindow must be called before Exit is clicked, since _mainWindow starts
 * out null.
 */
using System.Windows;
using System.Windows.Controls;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for PowerWarning.xaml
    /// </summary>
    public partial class PowerWarning : UserControl
    {
        private MainWindow _mainWindow = null;

        public PowerWarning()
        {
            InitializeComponent();
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.Close();
        }
    }
}
