using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for NewVariableCreation.xaml: asks for the name of a new custom variable.
    /// The name starts as "Var" and the number given, the count of the user's variables plus one.
    /// </summary>
    public partial class NewVariableCreation : ModernWindow
    {
        /// <summary>
        /// What was entered; empty when the window was cancelled.
        /// </summary>
        public string VariableName { get; private set; } = string.Empty;

        public NewVariableCreation(int variableNumber)
        {
            InitializeComponent();
            Owner = MainWindow.INSTANCE;
            VariableNameTB.Text = "Var" + variableNumber;
            VariableNameTB.SelectAll();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            VariableName = VariableNameTB.Text.Trim();
            Close();
        }
    }
}
