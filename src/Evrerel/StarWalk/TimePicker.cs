/*
 * Shows the date and time held in JD as a clock face, with hour and minute hands, and as
 * expandable year, month, day, hour and minute fields. Update runs once per frame. It refreshes
 * the hands and texts through UpdateTime, then advances two animations: one for the "now" button
 * and one for opening the field strip. UpdateState turns the current animation values into widths
 * and offsets. OnLayout then hides the "now" button, or fades strip fields, that no longer fit the
 * width. Clock clicks toggle Opened, and switcher changes are reported as TimeStruct modes through
 * OnModeChanged.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class TimePicker : Control
	{
	
		public delegate void OnButtonClickDelegate(TimePicker who, string id);
		public OnButtonClickDelegate OnButtonClick;
		
		public delegate void OnModeChangedDelegate(TimePicker who, int mode);
		public OnModeChangedDelegate OnModeChanged;
		
		public double JD;
		public bool AmPm;
		
		Button Now;
		Button Clock;
		
		Transform HourArrow;
		Transform MinuteArrow;
		
		TabControl Switcher;
		CheckBox Year;
		
		SpriteText YearText;
		SpriteText MonthText;
		SpriteText DayText;
		SpriteText HourText;
		SpriteText MinuteText;
		SpriteText AM;
		
		/// <summary>
		/// All fields start at -1, so the first update while opened finds them changed and writes
		/// the texts.
		/// </summary>
		AstroDate lastLocalTime = new AstroDate(-1, -1, -1, -1, -1, -1);
		
		AnimatedFloat nowAnimation = new AnimatedFloat();
		AnimatedFloat openAnimation = new AnimatedFloat();
		
		public Button ClockButton
		{
			get { return Clock; }
		}
		
		public override void Awake()
		{
			base.Awake();

			nowAnimation.target = 0;
			openAnimation.target = 0;
			
			nowAnimation.OnFinish = UpdateState;
			openAnimation.OnFinish = UpdateState;
			
			Now = transform.Find("now").GetComponent<Button>();
			Now.SetButtonStates(transform.Find("normal"), transform.Find("pressed"));
			Now.OnButtonClick = OnNowClick;
			
			Clock = transform.Find("clock").GetComponent<Button>();
			Clock.SetButtonStates(transform.Find("normal"), transform.Find("pressed"));
			Clock.OnButtonClick = OnClockClick;
			HourArrow = transform.Find("clock/hourArrow");
			MinuteArrow = transform.Find("clock/minuteArrow");
			
			Switcher = transform.Find("switcher").GetComponent<TabControl>();
			// The default tab is selected before OnElementSelected is assigned, so this call
			// cannot raise OnModeChanged.
			Switcher.SelectElement("minute");
			Switcher.OnElementSelected = OnSwitcherChanged;
			
			Year = transform.Find("switcher/year").GetComponent<CheckBox>();
			YearText = transform.Find("switcher/year/text").GetComponent<SpriteText>();
			MonthText = transform.Find("switcher/month/text").GetComponent<SpriteText>();
			DayText = transform.Find("switcher/day/text").GetComponent<SpriteText>();
			HourText = transform.Find("switcher/hour/text").GetComponent<SpriteText>();
			MinuteText = transform.Find("switcher/minute/text").GetComponent<SpriteText>();
			AM = transform.Find("switcher/am").GetComponent<SpriteText>();

			AmPm = Device.Is12HourFormat;
			AM.gameObject.SetActive(AmPm);
		}
	
		void Start ()
		{
			UpdateState();
		}
		
		void OnApplicationPause(bool pause)
		{
			if (!pause)
			{
				// Rereads the 12-hour setting on resume. OnLayout then shows or hides the AM label
				// to match.
				AmPm = Device.Is12HourFormat;
			}
		}
	
		void OnNowClick(Button sender)
		{
			if (OnButtonClick != null)
				OnButtonClick(this, sender.name);
			UpdateTime();
		}
		
		void OnClockClick(Button sender)
		{
			if (OnButtonClick != null)
				OnButtonClick(this, sender.name);
			Opened = !Opened;
		}
		
		public void OnSwitcherChanged(TabControl who, CheckBox sender)
		{
			if (OnModeChanged != null)
				OnModeChanged(this, GetSelectedMode());
		}
		
		/// <summary>
		/// Maps the selected tab's name to a TimeStruct constant. No switcher, no selection or an
		/// unknown name all yield MINUTE.
		/// </summary>
		public int GetSelectedMode()
		{
			if (Switcher == null || Switcher.GetSelected() == null)
				return TimeStruct.MINUTE;
			
			if (Switcher.GetSelected().name == "year")
				return TimeStruct.YEAR;
			if (Switcher.GetSelected().name == "month")
				return TimeStruct.MONTH;
			if (Switcher.GetSelected().name == "day")
				return TimeStruct.DAY;
			if (Switcher.GetSelected().name == "hour")
				return TimeStruct.HOUR;
			return TimeStruct.MINUTE;
		}

		public void SetSelectedMode(int mode)
		{
			if (mode == TimeStruct.YEAR)
				SelectedMode = "year";
			else if (mode == TimeStruct.MONTH)
				SelectedMode = "month";
			else if (mode == TimeStruct.DAY)
				SelectedMode = "day";
			else if (mode == TimeStruct.HOUR)
				SelectedMode = "hour";
			else
				SelectedMode = "second";
		}
		
		public string SelectedMode
		{
			set
			{
				if (Switcher == null)
					return;

				var selected = Switcher.GetSelected();
				// Skips SelectElement when the requested tab is already selected.
				if (selected != null && selected.name == value)
					return;

				Switcher.SelectElement(value);
			}
			get
			{
				if (Switcher == null)
					return null;

				var elem = Switcher.GetSelected();
				if (elem == null)
					return null;
				return elem.name;
			}
		}
		
		public bool NowOpened
		{
			set {
				if (NowOpened == value)
					return;
				
				nowAnimation.StartAnimation(value ? 1 : 0, nowAnimation.Current, Curve.Linear, 0.5f );
			}
			// Reports the animation target, not its current value, so a toggle made in
			// mid-animation reverses from the current position.
			get { return nowAnimation.target == 1; }
		}
		
		public bool Opened
		{
			set {
				if (Opened == value)
					return;

				openAnimation.StartAnimation(value ? 1 : 0, openAnimation.Current, Curve.Linear, 0.5f );
			}
			get { return openAnimation.target == 1; }
		}
		
		public void OpenImmediately(bool opened)
		{
			if (Opened == opened)
				return;
			// A zero duration jumps straight to the end state instead of animating over 0.5
			// seconds.
			openAnimation.StartAnimation(opened ? 1 : 0, openAnimation.Current, Curve.Linear, 0);
		}
		
		public bool Active
		{
			set {
				if (Active == value)
					return;
				// Collapses the field strip at once and applies the new layout before the object
				// is shown or hidden.
				openAnimation.StopAnimation();
				openAnimation.StartAnimation(0, openAnimation.Current, Curve.Linear, 0);
				UpdateState();
				SetActive( value );
			}
			get { return this.gameObject.activeSelf; }
		}
		
		/// <summary>
		/// Values 0 to 9 get a leading zero; for example, 7 becomes "07".
		/// </summary>
		public static string date_int(int i)
		{
			return ((i < 10) ? "0" : string.Empty) + i.ToString();
		}
		
		public static string format_year(int y)
		{
			// Treats the year as astronomical. 101 and above print plainly, and 1 to 100 get the
			// AD suffix. 0 and below print as 1 - y with BC, so 0 becomes 1 BC and -43 becomes 44
			// BC.
			if (y > 100)
				return y.ToString();
			if (y > 0)
				return y.ToString() + Localization.Localize("AD");
			return (1 - y).ToString() + Localization.Localize("BC");
		}
		
		public void UpdateTime()
		{
			TimeStruct ts = new TimeStruct(JD);
			AstroDate localTime = new AstroDate(ts.Year, ts.Month, ts.Day, ts.Hour, ts.Minute, 0);
			
			// A full turn is 12 hours × 30° or 60 minutes × 6°. The negative angle turns the hands
			// clockwise.
			HourArrow.rotation = Quaternion.Euler(0, 0, (float)(-localTime.hour * 30));
			MinuteArrow.rotation = Quaternion.Euler(0, 0, (float)(-localTime.minute * 6));
			
			// Texts are rewritten only for fields that changed. lastLocalTime advances only while
			// opened, so on reopening every field changed in the meantime is refreshed.
			if (Opened)
			{
				if (lastLocalTime.year != localTime.year)
				{
					YearText.Text = format_year(localTime.year);
					// Years of -99 and below, labelled 100 BC or earlier, widen the year cell by a
					// tenth of its initial width to the left. UpdateState also adds this amount to
					// the switcher's offset.
					spaceForBC = (localTime.year > -99) ? 0 : Year.InitialSize.x / 10;
					Year.DesignSize.x = Year.InitialSize.x + spaceForBC;
					Year.BorderMin.x = -spaceForBC;
				}
				if (lastLocalTime.month != localTime.month)
					MonthText.Text = date_int(localTime.month);
				if (lastLocalTime.day != localTime.day)
					DayText.Text = date_int(localTime.day);
				// An empty AM label also forces an hour refresh, so the label gets filled.
				if (lastLocalTime.hour != localTime.hour || AM.Text.Equals(string.Empty))
				{
					int hour = localTime.hour;
					// Gives 13 as 1 PM and 12 as 12 PM. 0 falls through to the later check and
					// becomes 12 AM.
					if (AmPm)
					{
						if (hour > 12)
						{
							hour -= 12;
							AM.Text = "PM";
						}
						else if (hour == 12)
						{
							AM.Text = "PM";
						}
						else
						{
							AM.Text = "AM";
						}
						
						if (hour == 0)
						{
							hour = 12;
							AM.Text = "AM";
						}
						HourText.Text = date_int(hour);
					}
					else HourText.Text = date_int(hour);
				}
				if (lastLocalTime.minute != localTime.minute)
					MinuteText.Text = date_int(localTime.minute);
				
				lastLocalTime = localTime;
			}
		}
		
		void UpdateState()
		{
			float nowFactor = nowAnimation.Current;
			float openFactor = openAnimation.Current;
			
			// The strip is active only while partly or fully open. Fully closed, the picker
			// shrinks to the clock's width.
			bool smallSwitcher = openFactor != 0;
			if (Switcher.isActiveAndEnabled != smallSwitcher)
				Switcher.SetActive(smallSwitcher);
			
			float minSwitcherWidth = Clock.DesignSize.x;
			
			if (!smallSwitcher)
			{
				DesignSize.x = minSwitcherWidth;
				return;
			}
			
			// The "now" button is as wide as the picker is tall, scaled by nowFactor. It is offset
			// by half the missing width, so it grows from its middle.
			Now.DesignSize.x = nowFactor * DesignSize.y;
			Now.BorderMin.x = (1 - nowFactor) * DesignSize.y / 2;
			
			// Slides the strip left by the picker's height as the "now" button closes. For
			// example, with BorderMax.x 10 and height 40, the offset is 10 when nowFactor is 1 and
			// -30 when it is 0.
			Switcher.BorderMin.x = Switcher.BorderMax.x * nowFactor + (Switcher.BorderMax.x - Switcher.DesignSize.y) * (1 - nowFactor) + spaceForBC;
			float realSwitchWidth = Switcher.get_sufficient_size(true, true).x + Switcher.BorderMin.x + Switcher.BorderMax.x;
			
			// Blends the full strip width with the clock width. With openFactor 0.5, 300 and 60
			// give 180.
			DesignSize.x = realSwitchWidth * openFactor + minSwitcherWidth * (1 - openFactor);
		}
		
		public void Update()
		{
			TimeLogger.Instance.Start("TimePicker", 300);
			UpdateTime();
			
			bool processing = false;
			
			if (nowAnimation.Processing)
			{
				nowAnimation.Update( Time.deltaTime );
				processing = true;
			}
			if (openAnimation.Processing)
			{
				openAnimation.Update( Time.deltaTime );
				processing = true;
			}
			
			// UpdateState runs only while an animation is moving. Each animation's OnFinish also
			// calls it, so the final values are applied.
			if (processing)
				UpdateState();
			TimeLogger.Instance.Stop("TimePicker");
		}
		
		float spaceForBC;
		
		public override void OnLayout()
		{
			AM.gameObject.SetActive(AmPm);
			
			float pixelSize = size.x / PixelScale;
			// Width left after the clock. The "now" button shows only when this is positive and
			// the button has some width.
			float spaceForNow = pixelSize - Clock.DesignSize.x;
			Now.gameObject.SetActive(Now.DesignSize.x > 0 && spaceForNow > 0);
			
			float sufficientSize = Switcher.BorderMin.x + Switcher.BorderMax.x;
			float spaceForSwitcher = pixelSize - sufficientSize;
			
			for (int i = 0, c = Switcher.transform.childCount; i != c; i++)
			{
				Control child = GetComponent(Switcher.transform.GetChild(i));
				// Sets each field's opacity to the share of it that fits the remaining width. For
				// example, space 100, BorderMin 80 and width 40 give 0.5.
				child.alpha = Mathf.Clamp01((spaceForSwitcher - child.BorderMin.x) / child.DesignSize.x);
			}
		}
	}
}
