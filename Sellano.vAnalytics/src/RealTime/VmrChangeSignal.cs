namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Raised by AcanoAdapter when a participant of the VMR with this id has changed.
    /// </summary>
    public delegate void VmrChangeSignal(string vmrId);
}
