/*
 * Shows the rise time, set time and maximum altitude of the solar object named by planetName, plus
 * a duration row for the Sun. Awake builds a title and one field per row from prefabs, each field
 * holding a value label and an icon. SetSize sizes these from the screen's smaller side,
 * recomputing only when that side changes. OnLayout stacks the fields below the title. UpdateInfo
 * fills the values from the object's next appearance within one day of JD.
 */
using UnityEngine;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.StarWalk;

public class InfoPanel : Control {

	public string planetName;
	private SolarObject planetObj;

	[HideInInspector]
	public SpriteText title;
	
	[HideInInspector]
	public Control[] field;

	[HideInInspector]
	public SpriteText[] infoLabel;
	[HideInInspector]
	public SpriteText[] infoValue;
	[HideInInspector]
	public Sprite[] infoIcon;

	public bool AmPm;

	float titleHeight;
	float fieldHeight;
	float iconsHeight;
	float titleSize;
	float labelSize;

	float MinSide;
	
	public override void Awake() {
		base.Awake();
		AmPm = Device.Is12HourFormat;

		title = (Instantiate(Resources.Load("Prefabs/Text")) as GameObject).GetComponent<SpriteText>();
		title.Text = Localization.Localize("name_" + planetName, "name");
		title.horizontalAlignment = SpriteText.HorizontalAlignment.Left;
		title.transform.parent = transform;
		title.transform.position = -Vector3.forward;
		title.Anchor = new[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
		
		// The Sun's extra Time row sits at index 1, so UpdateInfo finds set at Length-2 and angle
		// at Length-1 in both layouts.
		int count = planetName == "Sun" ? 4 : 3;
		field = new Control[count];
		infoLabel = new SpriteText[count];
		infoValue = new SpriteText[count];
		infoIcon = new Sprite[count];

		string[] friendlyNameArray = (count == 3) ? new[] { "Rise", "Set", "Angle" } : new[] { "Rise", "Time", "Set", "Angle" };
		for (int i = 0; i != count; ++i)
		{
			field[i] = (Instantiate(Resources.Load("Prefabs/Skylive/LiveField")) as GameObject).GetComponent<Control>();
			field[i].transform.parent = transform;
			
			infoValue[i] = field[i].transform.Find("value").GetComponent<SpriteText>();
			infoValue[i].Anchor[1] = anchor.CENTER;
			infoValue[i].horizontalAlignment = SpriteText.HorizontalAlignment.Left;

			string name = friendlyNameArray[i] + "Icon";
			infoIcon[i] = (Instantiate(Resources.Load("Prefabs/Skylive/" + name)) as GameObject).GetComponent<Sprite>();
			infoIcon[i].transform.parent = field[i].transform;
			infoIcon[i].Anchor[1] = infoValue[i].Anchor[1];
			iconsHeight = Mathf.Max(iconsHeight, infoIcon[i].DesignSize.y);
			// Value text starts 1.2 icon widths in, leaving room for the icon.
			infoValue[i].BorderMin.x = infoIcon[i].DesignSize.x * 1.2f;
		}

		SetSize();
	}

	void SetSize() {
		var minSideNow = Mathf.Min(Screen.width, Screen.height) / PixelScale;

		// MinSide starts at 0, so the first call always computes.
		if (MinSide == minSideNow)
			return;

		MinSide = minSideNow;
		// Sizes scale down below a 640 side. Example: side 320 gives rate 0.5, so the title height
		// is max(iconsHeight, 14.5) before WholePixel.
		float rate = Mathf.Min(1, minSideNow / 640);
		titleHeight = WholePixel(Mathf.Max(iconsHeight, 28 * rate + 0.5f));
		fieldHeight = WholePixel(Mathf.Max(iconsHeight, 35 * rate + 0.5f));
		titleSize = WholePixel(24 * rate + 0.5f);
		title.BaseCharacterSize = titleSize;
		title.DesignSize.y = titleSize;
		for (int i = 0; i != field.Length; ++i)
		{
			infoValue[i].BaseCharacterSize = titleSize - 2;
			infoValue[i].DesignSize.y = titleSize;
		}
		// Must come last: Size reads the heights computed above.
		DesignSize = Size;
	}
	
	string FormatDuration(double duration)
	{
		if (duration <= 0)
			return "-";

		// Duration is in days. Example: 0.3 days is 7.2 hours, so hh is 7, and 432 minutes % 60
		// gives mm 12.
		int hh = (int)(duration * 24);
		var mm = (int) ((duration * 24 * 60) % 60);
		return hh + ":" + Evrerel.StarWalk.TimePicker.date_int(mm);
	}
	
	string FormatMaxAngle(SkyObject obj, double jd)
	{
		// A jd of 0 means no culmination was found.
		if (jd == 0)
			return "-";
		
		// Rounds to one decimal and clamps negative altitudes to 0. Example: 23.46 becomes
		// 234.6+0.5, truncated to 235, so 23.5°.
		float angle = Mathf.Max(0, (int)(obj.GetCorrectedAltitude(jd, SkyCore.navigator) * 10 + 0.5f) / 10f);
		return angle + "°";
	}

	public void UpdateInfo(double JD)
	{	
		var objects = SkyCore.objects;
		var solarObj = objects.SolarObjectByTag(planetName);
		if (solarObj == null)
		{
			return;
		}
		var appearance = solarObj.GetNextAppearance(SkyCore.navigator, JD, JD + 1);
		double riseTime = appearance.rise;
		double setTime = appearance.set;
		infoValue[0].Text = FormatUtils.FormatTime(riseTime);
		infoValue[infoValue.Length-2].Text = FormatUtils.FormatTime(setTime);
		
		if (infoValue.Length == 4)
		{
			// FormatDuration shows "-" when set is not after rise.
			infoValue[1].Text = FormatDuration(setTime - riseTime);
		}
		infoValue[infoValue.Length-1].Text = FormatMaxAngle(solarObj, appearance.max);
	}
	
	public override void OnLayout() {
		SetSize();
		title.DesignSize.y = titleHeight;

		for (int i = 0; i != field.Length; ++i)
		{
			field[i].DesignSize.y = fieldHeight;
			// Field i sits titleHeight + i·fieldHeight below the top.
			field[i].BorderMax.y = fieldHeight * i + titleHeight;
		}
	}
	
	public Vector2 Size {
		get {
			// Width is 4 field heights with 12-hour format, otherwise 3.5.
			return new Vector2(fieldHeight * (AmPm ? 4f : 3.5f), fieldHeight * field.Length + titleHeight);
		}
	}
	
	void OnApplicationPause(bool pause) {
		if (!pause) {
			// The device's time format is re-read on resume, since it may have changed while
			// paused.
			AmPm = Device.Is12HourFormat;
		}
	}
}
