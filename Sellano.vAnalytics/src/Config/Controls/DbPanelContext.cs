/*
 * Groups what a database settings panel needs: the owning stage control, the database settings
 * map, the cancellation manager and the configuration manager. The constructor rejects null for
 * all of these except the settings map, which may be null.
 */
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Utils;

namespace Sellano.vAnalytics.Config.Controls
{
	public class DbPanelContext {
		internal DatabaseSettingsMap DbSettings { get; set; }
		internal ICancellationManager CancellationManager { get; set; }
		internal IManageConfigurations ConfigManager { get; set; }
		internal BaseDeviceSettingsControl ParentControl { get; set; }

		internal DbPanelContext(BaseDeviceSettingsControl parentCtrl,
							  DatabaseSettingsMap dbSettings, 
							  ICancellationManager cancellationManager, 
							  IManageConfigurations cfgManager) {
			// Each argument is checked before it is stored, so a failure leaves no partly filled
			// context.
			if (parentCtrl == null) {
				throw new System.ArgumentNullException("Parent control cannot be null");
			}
			ParentControl = parentCtrl;

			if (cancellationManager == null) {
				throw new System.ArgumentNullException("Cancellation manager cannot be null");
			}
			CancellationManager = cancellationManager;

			if (cfgManager == null) {
				throw new System.ArgumentNullException("Config manager cannot be null");
			}
			ConfigManager = cfgManager;
			DbSettings = dbSettings;
		}
	}
}
