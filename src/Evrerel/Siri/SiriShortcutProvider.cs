/*
 * Creates a new UnitySiriShortcutService as the ISiriShortcutService on each call.
 */
namespace Evrerel.Siri {
	public class SiriShortcutProvider {
		public SiriShortcutProvider() {
		}
		
		public static ISiriShortcutService CreateShortcutService() {
			return new UnitySiriShortcutService();
		}
	}
}
