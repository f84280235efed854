/*
 * A closable panel that shows the hosting window's title and the running assembly's version, built
 * only when InitializeAboutText is called.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace UISonicStudioSC
{
    /// <summary>
    /// Interaction logic for AboutInfo.xaml
    /// </summary>
    public partial class AboutInfo : UserControl
    {
        public AboutInfo()
        {
            InitializeComponent();
        }

        public void InitializeAboutText()
        {
            // Window.GetWindow returns null until this control sits in a window, so this must run
            // after it has been placed in one.
            AboutTextBlock.Text = Window.GetWindow(this).Title + "\nVersion " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
