namespace Sellano.vAnalytics.Config.Interfaces
{
    /// <summary>
    /// A settings control hosted by StepDeviceComponent. It is initialized each time it is put on
    /// the page, with the cancellation manager of that hosting.
    /// </summary>
    public interface IEmbeddedInfrastructureControl
    {
        void Initialize(IManageConfigurations configManager, ICancellationManager cancellationManager);
    }
}
