using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrinoRix
{
    /// <summary>
    /// The step tree's multi-selection. A TreeView selects one item only, so each item carries its
    /// own IsItemSelected flag, and selecting or deselecting an item adds or removes its step in
    /// the owning Protocol's SelectedElements, which Copy, Paste, Delete and Insert Into Loop read.
    /// </summary>
    public static class TreeViewSelectionExtensions
    {
        public static readonly DependencyProperty IsItemSelectedProperty = DependencyProperty.RegisterAttached(
            "IsItemSelected", typeof(bool), typeof(TreeViewSelectionExtensions), new PropertyMetadata(false));

        public static bool GetIsItemSelected(DependencyObject item)
        {
            return (bool)item.GetValue(IsItemSelectedProperty);
        }

        public static void SetIsItemSelected(DependencyObject item, bool value)
        {
            item.SetValue(IsItemSelectedProperty, value);
        }

        public static void SetIsSelected(this TreeViewItem item, bool isSelected)
        {
            if (item == null) return;
            SetIsItemSelected(item, isSelected);
            ControlList step = item.DataContext as ControlList;
            Protocol protocol = FindProtocol(item);
            if (step == null || protocol == null) return;
            if (isSelected && !protocol.SelectedElements.Contains(step))
            {
                protocol.SelectedElements.Add(step);
                // The details pane shows the first selected step's actions and conditions.
                if (protocol.SelectedElements.Count == 1)
                {
                    protocol.changeCondition();
                }
            }
            else if (!isSelected)
            {
                protocol.SelectedElements.Remove(step);
            }
        }

        /// <summary>
        /// Makes the item the tree's selected item and adds it to the multi-selection; the item
        /// becomes the anchor that keyboard focus starts from.
        /// </summary>
        public static void SetSelectedAndAnchor(this TreeView treeView, TreeViewItemExt item, bool isSelected)
        {
            if (treeView == null || item == null) return;
            item.IsSelected = isSelected;
            item.SetIsSelected(isSelected);
            if (isSelected)
            {
                item.Focus();
            }
        }

        private static Protocol FindProtocol(DependencyObject element)
        {
            while (element != null && !(element is Protocol))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as Protocol;
        }
    }
}
