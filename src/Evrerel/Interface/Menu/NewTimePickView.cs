/*
 * Builds a calendar panel at wake-up by cloning a time picker and a navigation bar into the
 * safe-zone container and wiring them together. Each opening seeds the picker from the sky time
 * manager's Julian date. Confirming writes the picked date to the StarWalk time manager, leaves
 * now mode, raises OnTimeSelected and closes. The back button and hardware back both close the
 * panel.
 */
using System;
using UnityEngine;
using Evrerel.Sky;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Interface.Menu;


namespace Evrerel.Interface.Menu {
	public class NewTimePickView : Panel {
		[SerializeField]
		private Transform timepickViewPrefab;

		[SerializeField]
		private Transform navigationBarPrefab;

		private TimePickView timepickView;

		[SerializeField]
		private SafeZoneControl _safeZoneControl;

		public event Action OnTimeSelected;

		public NewTimePickView() {
		}

		public override void Awake() {
			base.Awake();

			Transform timepickViewClone = UnityEngine.Object.Instantiate(timepickViewPrefab, _safeZoneControl.transform) as Transform;
			timepickView = timepickViewClone.GetComponent<TimePickView>();
		
			// The picker's selectable range is bounded by these two fixed Julian-date values.
			timepickView.timePicker.minDate = new TimeStruct(1356538.5);
			timepickView.timePicker.maxDate = new TimeStruct(3912514.5);

			// The event fires before Close is called, so listeners run with the new time already
			// set; returning true reports the selection as handled.
			timepickView.SettingTime = () => {
				double jd = timepickView.timePicker.Time.JD;
				Evrerel.StarWalk.StarWalkTimeManager.Instance.JD = jd;
				Evrerel.StarWalk.StarWalkTimeManager.Instance.NowMode = false;

				if (OnTimeSelected != null) {
					OnTimeSelected();
				}

				this.Close();
				return true;
			};


			Transform navigationBarClone = UnityEngine.Object.Instantiate(navigationBarPrefab, _safeZoneControl.transform) as Transform;
			NavigationBar navigationBar = navigationBarClone.GetComponent<NavigationBar>();

			SpriteText title = navigationBar.transform.Find("CalendarTitle").GetComponent<SpriteText>();
			title.Text = Localization.Localize ("CALENDAR_CUSTOM_TIME");

			Button backButton = navigationBar.transform.Find("BackButton").GetComponent<Button>();
			backButton.OnButtonClick += (Button button) => {
				this.OnBackButtonPressed();
			};

			SimpleWaitWheel simpleWaitWheel = navigationBar.transform.Find ("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
			// The wait wheel belongs to the shared navigation bar and is hidden here.
			simpleWaitWheel.SetActive(false);
		}

		public override void OnBackButtonPressed() {
			// Repeated presses during a close are ignored, so the click sound and Close run once.
			if (this.IsClosing) {
				return;
			}

			Audio.PlayClick();
			this.Close();
		}

		public override void WillOpen() {
			base.WillOpen();
			// Reseeding on every opening makes the picker show the current time rather than the
			// last pick.
			timepickView.timePicker.Time = new TimeStruct(Evrerel.Sky.TimeManager.Instance.JD);
		}

		public override void WillClose() {
			base.WillClose();
		}

		public override void DidOpen() {
			base.DidOpen();
		}
	}
}
