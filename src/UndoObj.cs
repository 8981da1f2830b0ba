using System.Collections.ObjectModel;

namespace BrinoRix
{
    /// <summary>
    /// A snapshot of a protocol's steps for undo and redo: the steps, the step that was selected
    /// and whether the protocol was saved at that point.
    /// </summary>
    public class UndoObj
    {
        public ObservableCollection<ControlList> ProtocolList;
        public ControlList SelectedProtocol;
        public bool saved;
    }
}
