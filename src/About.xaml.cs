using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using BrinoRix.Services;


namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own members.
            DataContext = this;
        }

        /// <summary>
        /// Opens the licence text with the program the shell associates with its file type.
        /// UseShellExecute makes the shell open the file instead of trying to run it.
        /// </summary>
        private void OpenLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Construct the full path to the license file.
                // AppDomain.CurrentDomain.BaseDirectory returns the directory from which the app is run.
                string licenseFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Licenses", "ThirdPartyLicenseInfo.txt");

                // Use ProcessStartInfo so that we can specify UseShellExecute.
                ProcessStartInfo psi = new ProcessStartInfo(licenseFilePath)
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // A missing file or a missing file association ends up here. The error is logged
                // before the user sees the message.
                LogService.WriteToErrorLog(this.GetType().ToString(), "OpenLicense_Click", ex.Message, ex.StackTrace);
                MessageBox.Show(@"Problem loading license. See C:\Valtelin\Software\Valtelin GALRETIA Protocol\Assets\Licenses or contact VALTELIN for assistance");
            }
        }
    }
}
