namespace Sellano.Common
{
    /// <summary>
    /// Read-only key/value configuration handed to AppComponent.Init.
    /// </summary>
    public interface IAppConfig
    {
        /// <summary>
        /// The value of the key, or defaultValue when it has none.
        /// </summary>
        string GetConfig(string key, string defaultValue);
    }

    /// <summary>
    /// A component set up from an IAppConfig before it is used.
    /// </summary>
    public abstract class AppComponent
    {
        public abstract void Init(IAppConfig config);
    }
}
