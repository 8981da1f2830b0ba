using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrinoRix.Services;

namespace BrinoRix
{
    /// <summary>
    /// The view-model a Protocol creates for itself; it knows the protocol it belongs to.
    /// </summary>
    public class ProtocolControlViewModel
    {
        public Protocol parentProtocol;
    }

    /// <summary>
    /// The drag handler a Protocol creates for its step tree: a step dragged by its drag bar and
    /// dropped on another step moves to that step's place, in that step's list.
    /// </summary>
    public class ProtocolControlDragHandler
    {
        public Protocol parentProtocol;

        /// <summary>
        /// A step dragged down lands after the target, one dragged up before it. A drop on itself,
        /// on one of its own children or outside a step does nothing.
        /// </summary>
        public void Drop(object sender, DragEventArgs e)
        {
            try
            {
                ControlList dragged = e.Data.GetData(typeof(ControlList)) as ControlList;
                ControlList target = Protocol.VisualUpwardSearch(e.OriginalSource as DependencyObject)?.DataContext as ControlList;
                if (dragged == null || target == null || dragged == target || Contains(dragged.ChildControlList, target)
                    || !parentProtocol.RemoveStep(parentProtocol.TreeControlList, dragged))
                {
                    return;
                }
                parentProtocol.InsertAtSelectedPos(parentProtocol.TreeControlList, dragged, target, dragged.LineNumber < target.LineNumber ? 1 : 0);
                parentProtocol.CheckForEmptyLoopsAndDelete(parentProtocol.TreeControlList);
                parentProtocol.UpdateLineNumbers();

                parentProtocol.TreeList.UpdateLayout();
                TreeViewItem movedContainer = Protocol.FindTreeViewSelectedItemContainer(parentProtocol.TreeList, dragged);
                if (movedContainer != null)
                {
                    parentProtocol.DeSelectAllSelected();
                    parentProtocol.TreeList.SetSelectedAndAnchor(movedContainer as TreeViewItemExt, true);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(GetType().ToString(), nameof(Drop), ex.Message, ex.StackTrace);
            }
        }

        private static bool Contains(ObservableCollection<ControlList> steps, ControlList step)
        {
            return steps != null && steps.Any(s => s == step || Contains(s.ChildControlList, step));
        }
    }
}
