namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Raised by PexipAdapter when a VMR or one of its participants has changed.
    /// </summary>
    public delegate void VmrChangeHandler(Vmr vmr);
}
