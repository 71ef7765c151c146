namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// A wizard page that ConfigWizard.TransitionTo prepares each time it is shown. Pages read the
    /// configuration manager here and never in their constructors, because the constructors run
    /// before the command-line arguments are applied.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(IManageConfigurations configManager);
    }
}
