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
    /// The drag handler a Protocol creates for its step tree.
    /// </summary>
    public class ProtocolControlDragHandler
    {
    }
}
