/*
 * Saves an R2Config to a file in a new random temp folder, then loads it into a second instance
 * and compares every setting, including a password with XML-special characters.
 */
using System.IO;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class R2ConfigTests
    {
        [Fact]
        public void SavedSettingsLoadBack()
        {
            // The random folder does not exist yet, so HasFile starts false; the recursive Delete
            // at the end removes the folder along with the file.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "vAnalytics.config");
            var config = new R2Config(file);
            Assert.False(config.HasFile());
            config.ServerUrl = "http://127.0.0.1:8080/";
            config.ServerUsername = "collector";
            config.ServerPassword = "p<&>w";
            config.ProxyServer = "proxy.local";
            config.ProxyPort = "3128";
            config.ProxyUsername = "pu";
            config.ProxyPassword = "pp";
            // Clearing proxy authentication after setting it must save both proxy username and
            // password as null, as the expected array shows.
            config.UnsetProxyAuthentication();
            config.Save();

            var loaded = new R2Config(file);
            Assert.True(loaded.HasFile());
            // MacAddress is never set here, so the loaded value is compared with whatever the
            // first instance holds.
            Assert.Equal(new[] { "http://127.0.0.1:8080/", "collector", "p<&>w", "proxy.local", "3128", null, null, config.MacAddress },
                new[] { loaded.ServerUrl, loaded.ServerUsername, loaded.ServerPassword, loaded.ProxyServer, loaded.ProxyPort, loaded.ProxyUsername, loaded.ProxyPassword, loaded.MacAddress });
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
