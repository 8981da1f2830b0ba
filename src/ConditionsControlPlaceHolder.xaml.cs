/*
 * Code-behind for a XAML user control whose constructor only loads its markup through
 * InitializeComponent, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace BrinoRix
{
    /// <summary>
    /// Interaction logic for ConditionsControlPlaceHolder.xaml
    /// </summary>
    public partial class ConditionsControlPlaceHolder : UserControl

    {
      

        public ConditionsControlPlaceHolder()
        {
            InitializeComponent();

        }

     
    }
}
