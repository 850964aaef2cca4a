/*
 * Menu entry for a video section. Init sets up the video provider and manager singletons, then
 * builds a list-item button with an icon and starts it hidden. Each Update after that shows the
 * button only while the manager allows it. A click is reported to the manager before the
 * controller plays a click sound and performs the configured action.
 */
namespace Evrerel.Interface.Menu {
	public class SWKVideosMenuItem : IMenuItem {
		private const string VimeoAccessToken = "YOUR_VIMEO_ACCESS_TOKEN";
		private const string ConfigURL = "http://cdn.example/SWKVideos/Config.json";

		private Button _control;
		private string _text;
		private string _action;
		public bool _isEnabled = true;

		public SWKVideosMenuItem(string text, string action) {
			_text = text;
			_action = action;
		}

		void IMenuItem.Open() {
		}

		void IMenuItem.Close() {
		}

		void IMenuItem.Update(IMenuController controller) {
			// Requires Init to have run first, since _control is assigned there.
			_control.SetActive(SWKVideosManager.Instance.ShouldShowMenuItem());
		}

		void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent) {
			SWKVideosProvider.InitializeInstance(VimeoAccessToken);
			SWKVideosManager.InitializeInstance(ConfigURL, Evrerel.StarWalk.StoreStrings.SWKMoviesStoreID);
			var button = builder.CreateWithFullPath<ListItem>("Prefabs/Interface/ListItem", parent);
			_control = button;
			// The handler captures the controller passed to Init and uses it for every later
			// click.
			_control.OnButtonClick += delegate(Button b) {
				SWKVideosManager.Instance.RegisterMenuItemClick();
				controller.PlayClick();
				controller.PerformAction(_action, null);
			};
			button.Text = Localization.Localize(_text);
			var imageName = "SWKVideos";
			button.Left = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Icons/Icon");
			var image = builder.CreateWithFullPath<Sprite>("Prefabs/Interface/Menu/Icons/" + imageName);
			// Parents the icon sprite under the Left holder, keeping its local transform because
			// worldPositionStays is false.
			image.transform.SetParent(button.Left.transform, false);
			// Stays hidden until the first Update asks the manager.
			_control.SetActive(false);
		}

		float IMenuItem.Space {
			// Reserves 48 units of height while enabled and none while disabled.
			get { return _isEnabled ? 48f : 0f; }
		}

		string IMenuItem.Name {
			get { return _text; }
		}

		Control IMenuItem.Control {
			get { return _control; }
		}

		bool IMenuItem.IsEnabled {
			set {
				_isEnabled = value;
			}
		}
	}
}
