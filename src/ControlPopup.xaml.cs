/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace BrinoRix
{
	public partial class ControlPopup : UserControl
	{
		public ControlPopup()
		{
			InitializeComponent();
		}
	}
}
