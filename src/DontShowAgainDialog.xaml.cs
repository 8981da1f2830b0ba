using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for DontShowAgainDialog.xaml: a message with Yes and No, and a check box
    /// to remember the choice.
    /// </summary>
    public partial class DontShowAgainDialog : ModernWindow
    {
        public enum ButtonType
        {
            YesOrNo
        }

        private bool okay = false;

        public DontShowAgainDialog(string message)
        {
            InitializeComponent();
            MessageTB.Text = message;
        }

        public ButtonType ButtonTypeValue { get; set; } = ButtonType.YesOrNo;

        /// <summary>
        /// The text of the check box.
        /// </summary>
        public string checkBoxContent
        {
            get { return DontShowAgainCB.Content as string; }
            set { DontShowAgainCB.Content = value; }
        }

        public bool IsCheckBoxSelected
        {
            get { return DontShowAgainCB.IsChecked == true; }
        }

        /// <summary>
        /// True when the dialog was closed with Yes.
        /// </summary>
        public bool isOkay()
        {
            return okay;
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            okay = true;
            Close();
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
