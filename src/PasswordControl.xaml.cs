/*
 * Collects a password and checks it against three fixed strings. A button click copies the box's
 * text into Password, and so does Return, caught through the host window's KeyDown handler
 * attached on load. IsUserAuthorized compares only that stored copy, so it sees what was last
 * copied, not the live box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls; 

namespace BrinoRix
{
	/// <summary>
	/// Interaction logic for PasswordControl.xaml
	/// </summary>
	public partial class PasswordControl : UserControl
	{
		readonly string globalSafetyLimitsPassword = "<GLOBAL_SAFETY_LIMITS_PASSWORD>";
		readonly string evvivoPassword = "<SECONDARY_PASSWORD>";
		readonly string superUserPassword = "<SUPER_USER_PASSWORD>";
		readonly string pleaseEnterPasswordString = "Please enter a password!"; 

		#region Properties 
		private string password = ""; 
		public string Password 
		{
			get { return password; } 
			set
			{
				if (value == this.password)
					return;
				password = value;
			}
		}
        #endregion

        #region Constructors 
        public PasswordControl()
        {
            InitializeComponent(); 
        }
        #endregion

        private void PasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            Window thisWindow = Window.GetWindow(this);
            Password = this.PasswordBoxName.Password.ToString();

            // On the first empty click the red prompt appears and the window stays open. A second
            // empty click finds the prompt already shown and closes the window.
            if (Password.Equals("") && pleaseEnterPasswordString != statusText.Text)
            {
                statusText.Text = pleaseEnterPasswordString;
                statusText.Foreground = Brushes.Red; 

                return; 
            }
            else
            {
                thisWindow.Close();
            }

        }

        public bool IsUserAuthorized()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return false; 
            }

            // This is true when the password equals any of the three stored strings. The double
            // negation reduces to a plain OR of the first two.
            if (!(!(Password == globalSafetyLimitsPassword) && !(Password == evvivoPassword)) || Password == superUserPassword)
                return true;
            
            // Only a non-empty, unmatched password reaches this dialog. An empty one returns false
            // without a message.
            ModernDialog notAuthorizedDialog = new ModernDialog
            {
                Content = "Password incorrect"
            };
            notAuthorizedDialog.ShowDialog();
            return false;  

            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window thisWindow = Window.GetWindow(this);
            // Hooking the whole window catches Return wherever focus sits inside it.
            thisWindow.KeyDown += HandleKeyPress;
            PasswordBoxName.Focus(); 
        }

        private void HandleKeyPress(object sender, KeyEventArgs e)
        {            
            if (e.Key == Key.Return)
            {
                // Return only copies the password. Unlike the button, it neither checks for empty
                // input nor closes the window.
                Password = this.PasswordBoxName.Password.ToString();
            }
        } 
    }
}
