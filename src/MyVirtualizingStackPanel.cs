/*
 * Lets code outside the panel call the protected BringIndexIntoView.
 */
using System.Windows.Controls;

namespace BrinoRix
{
    public class MyVirtualizingStackPanel : VirtualizingStackPanel
    {
        public void BringIntoView(int index)
        {
            this.BringIndexIntoView(index);

        }
    }
}
