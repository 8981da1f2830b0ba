using System.Windows;
using System.Windows.Controls;

namespace BrinoRix.ViewModel
{
    /// <summary>
    /// Interaction logic for NewUserControl.xaml: asks for a new user's name inside the dialog that
    /// shows it. The name becomes a folder, so it may hold letters, digits, spaces and '_.-' only.
    /// </summary>
    public partial class NewUserControl : UserControl
    {
        /// <summary>
        /// What was entered; empty when the dialog was cancelled.
        /// </summary>
        public string NewUserName { get; private set; } = string.Empty;

        public NewUserControl()
        {
            InitializeComponent();
        }

        private void CreateBtn_Click(object sender, RoutedEventArgs e)
        {
            string userName = UserNameTB.Text.Trim();
            if (string.IsNullOrEmpty(userName) || HelperMethods.ContainsFunnyCharacters(userName, true))
            {
                ErrorTB.Text = "A user name may only contain letters, numbers, spaces and '_.-'.";
                ErrorTB.Visibility = Visibility.Visible;
                return;
            }
            NewUserName = userName;
            Window.GetWindow(this)?.Close();
        }
    }
}
