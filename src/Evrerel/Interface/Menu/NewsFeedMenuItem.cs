/*
 * Menu entry that shows a counter badge in the right slot of its control. The badge is kept in
 * step with the news feed provider's count of new items.
 */
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.Menu {
	public class NewsFeedMenuItem : SimpleMenuItem {
		private int newItemsCount;
		private SpriteText counter;

		public NewsFeedMenuItem(string text, string textColorTag, string icon, string button, string actionName, string actionParam) : base(text, textColorTag, icon, button, actionName, actionParam) {
		}

		public override void Init(IMenuController controller, IMenuBuilder builder, UnityEngine.Transform parent) {
			base.Init(controller, builder, parent);
			counter = builder.CreateWithFullPath<SpriteText>("Prefabs/Interface/NewsFeed/MenuItemCounter", null, true);
			_control.Right = counter;
			// Shows any count that arrived through OnUpdateNewsCount before the badge was created.
			OnUpdateNewsCount(newItemsCount);
			NewsFeedProvider.Instance.OnNewItemsCountChanged += OnUpdateNewsCount;
			NewsFeedProvider.Instance.Init(new string[0], 50);
		}

		public void OnUpdateNewsCount(int count) {
			newItemsCount = count;
			// Before Init the counter is null, so the count is only stored for later.
			if (null != counter) {
				// Counts above 99 are capped in the label, e.g. 150 shows "99+". A count of 0
				// hides the badge.
				var captionString = newItemsCount > 99 ? "99+" : newItemsCount.ToString();
				counter.Text = captionString;
				_control.Right.SetActive(newItemsCount > 0);
			}
		}
	}
}
