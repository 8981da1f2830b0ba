using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;

namespace BrinoRix
{
	/// <summary>
	/// Interaction logic for LoadingOldProtocolWindow.xaml
	/// </summary>
	public partial class LoadingOldProtocolWindow : ModernWindow
	{
		private string capacity = "1";

        public LoadingOldProtocolWindow()
		{
			InitializeComponent();
			// Binding the window to itself lets the XAML bind straight to Capacity.
			this.DataContext = this;
		}

        public string Capacity
        {
            get { return capacity; }
            set
            {
                if (value == capacity) return;
                capacity = value;
            }
        }

        private void OkayBtn_Click(object sender, RoutedEventArgs e)
        {
            Window thisWindow = GetWindow(this);
            thisWindow.Close();
        }

        // prevent non numeric inputs
		public void OnlyDoubleVal_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;

            // Matches any run of characters other than digits, '.', 'e' and '-'. A match sets
            // Handled, so the text never reaches the box.
            string strRegex = @"([^0-9\.e-])+";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);

            // if the user enters something that isn't valid
            e.Handled = re.IsMatch(e.Text); 

            // The length limits apply only to input that passed the character filter. They measure
            // the text before the new input, so "123456" blocks a seventh digit but still accepts
            // ".".
            if (e.Handled != true)
            {
                // if there's no period and the length is at least 6, or there's a period and the length is greater than 6
                if (!textBox.Text.Contains(".") && textBox.Text.Length >= 6 && !e.Text.Equals("."))
                {
                    e.Handled = true;
                }
                else if (textBox.Text.Contains(".") && textBox.Text.Length > 6)
                {
                    e.Handled = true;
                }
            }

            // check if there is already a dot //
            if (e.Text.Equals(".") && textBox.Text.Contains("."))
            {
                // A second dot is refused even when the length checks allowed it.
                e.Handled = true;
            }
        }
	}

}
