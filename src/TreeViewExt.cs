/*
 * Tree view whose generated top-level containers are TreeViewItemExt, which repeats the same
 * container rule for child levels.
 */
using System.Windows.Controls;

namespace BrinoRix
{
    public class TreeViewExt : TreeView
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemExt();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemExt;
        }
    }
}
