using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Controls;

namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for ProtocolList.xaml: the step-type picker. It lists the given steps by
    /// label; SelectedItem is the step chosen, and a double-click chooses and closes diag with OK.
    /// </summary>
    public partial class ProtocolList : UserControl
    {
        public ModernDialog diag;

        public ObservableCollection<ControlList> Steps { get; }

        public ControlList SelectedItem { get; private set; }

        public ProtocolList(ObservableCollection<ControlList> steps)
        {
            Steps = steps;
            InitializeComponent();
            DataContext = this;
        }

        private void StepTypesLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItem = StepTypesLB.SelectedItem as ControlList;
        }

        private void StepTypesLB_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedItem != null && diag != null)
            {
                diag.DialogResult = true;
            }
        }
    }
}
