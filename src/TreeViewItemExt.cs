/*
 * Tree item that creates its own type as the container for child items, so its behavior reaches
 * every nested level. It also changes how item removals and resets are handled and what happens
 * when the item is selected.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrinoRix
{
    public class TreeViewItemExt : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemExt();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemExt;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e) 
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // For Remove and Reset, the base handling runs only when no child items are
                    // left; while children remain, the notification is not passed on. All other
                    // actions always reach the base.
                    if (HasItems)
                    {
                    }
                    else
                        base.OnItemsChanged(e);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    if (HasItems)
                    {
                    }
                    else
                    {
                        base.OnItemsChanged(e);
                    }
                    break;
                default:
                    base.OnItemsChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Moves keyboard focus to the item whenever it becomes selected, including selection set
        /// from code. A Ctrl+click adds the item to the multi-selection.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);   
            Focus();                       
            // Keyboard.Modifiers is read at the moment of selection, so a selection made from code
            // while Ctrl is held also takes this path.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                this.SetIsSelected(true);
            }
        }
    }
}
