using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
 
using Evrerel.Interface;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.StarWalk;

// Main panel Skylive.
// Displays planets and illumination for current or selected date.
public class SkyliveScript : Panel {

	// Plays the planets movie on the planet sprites.
	private UnityEngine.Video.VideoPlayer movieTexture;
	private Material movieMaterial;

	private Evrerel.Interface.Button closeButton;
	// Current Julian Date used by all info panels.
	private double jd;
	[SerializeField]
	private Control bar;
	[SerializeField]
	private Control safeZoneControl;
	[SerializeField]
	private Control dayPicker;

	private Evrerel.Interface.Button prevButton, nextButton;
	// Current date in text.
	private Evrerel.Interface.SpriteText dayText;

	// Contains sprites for all planets.
	private Dictionary<string, Evrerel.Interface.Sprite> sprite = new Dictionary<string, Evrerel.Interface.Sprite>();
	private Dictionary<string, InfoPanel> info = new Dictionary<string, InfoPanel>();
	private Evrerel.Interface.Sprite[] arrow = new Evrerel.Interface.Sprite[2];
	private Evrerel.Interface.Sprite saturnRings;
	private MoonRoll moonRoll;

	// same order as on texture
	private string[] planetName = new string[] {"Venus", "Mars", "Jupiter", "Saturn", "Sun", "Moon"};

	public SkyliveScript() 
	{
	}

	// Mandatory Unity method.
	// Override from Panel that inherits from MonoBehavior
	// Invoked before all Starts (before Start of any other object) and only once.
	public override void Awake() 
	{
		base.Awake(); // inits Unity transform
		// Transform.Find returns null for a missing child, so each named child must exist or Awake
		// throws.
		moonRoll = transform.Find("MoonRoll").GetComponent<MoonRoll>();
		arrow[0] = transform.Find("arrowPortrait").GetComponent<Evrerel.Interface.Sprite>();
		arrow[1] = transform.Find("arrowLandscape").GetComponent<Evrerel.Interface.Sprite>();
		// safeZoneControl and dayPicker are serialized and must be assigned before Awake runs.
		closeButton = InterfaceScript.CreateButton("BackButton", Control.anchor.MIN_SIDE, Control.anchor.CENTER, safeZoneControl.transform, OnButtonClick);

		dayText = dayPicker.transform.Find("date").GetComponent<Evrerel.Interface.SpriteText>();
		prevButton = InterfaceScript.CreateButton("PrevButton", Control.anchor.MIN_SIDE, Control.anchor.CENTER, dayPicker.transform, OnButtonClick);
		nextButton = InterfaceScript.CreateButton("NextButton", Control.anchor.MAX_SIDE, Control.anchor.CENTER, dayPicker.transform, OnButtonClick);

		// Get sprites and info panels using Unity method Transform.Find()
		// the Moon has no sprite
		for (int i = 0; i != 5; i++) 
		{
			sprite[planetName[i]] = transform.Find(planetName[i] + "Sprite").GetComponent<Evrerel.Interface.Sprite>();
		}

		foreach (string t in planetName) 
		{
			info[t] = transform.Find(t + "Info").GetComponent<InfoPanel>();
		}

		saturnRings = sprite["Saturn"].transform.Find("rings").GetComponent<Evrerel.Interface.Sprite>();
	} // Awake

	// Unity method, lays out the panel within its parent.
	private void Start()
	{
		Layout(get_parent());
	}

	// is injected into corresponding button
	private void OnButtonClick(Evrerel.Interface.Button sender)
	{
		// The click sound plays for every button, before any branch.
		Audio.PlayClick();
		if (sender == closeButton)
		{
			Close();
			return;
		} // backButton clicked
		if (sender == prevButton)
		{
			JD -= 1;
			// The moon strip index is the day offset from the TimeManager date, rounded to the
			// nearest whole day, so one step back gives index -1.
			moonRoll.ScrollToItem((int) Math.Floor(JD - TimeManager.Instance.JD + 0.5), true);
			return;
		}
		if (sender == nextButton)
		{
			JD += 1;
			moonRoll.ScrollToItem((int) Math.Floor(JD - TimeManager.Instance.JD + 0.5), true);
			return;
		}
	} // OnButtonClick

	// helper
	// Load movieTexture.
	private void PrepareMovie() 
	{
		// Material has to be independent from prefab to allow different textures in different instances.
		if (null == movieMaterial) 
		{
			// defined at Assets/Resources/Materials/SkyliveMovieUnity
			movieMaterial = Resources.Load("Materials/SkyliveMovieUnity") as Material;

			// Work on a copy so that assigning mainTexture leaves the loaded material asset
			// untouched.
			movieMaterial = new Material(movieMaterial); // make it independent from prefab
			if (true == Evrerel.VideoPlayerHelper.IsSupported) 
			{
				string url = System.IO.Path.Combine(Application.streamingAssetsPath,System.IO.Path.Combine("Video","planets.mp4"));
				movieTexture = this.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
				movieTexture.renderMode = UnityEngine.Video.VideoRenderMode.MaterialOverride;
				movieTexture.source = UnityEngine.Video.VideoSource.Url;
				movieTexture.url = url;
				movieTexture.isLooping= true;
				// Where supported, frames are not skipped to catch up with the clock.
				if (movieTexture.canSetSkipOnDrop)
				{
					movieTexture.skipOnDrop = false;
				}
				// doc: This function (Prepare - download clip) should be called during or before the delegate called by prepareCompleted. You should also set loop mode and target alpha before Prepare is called.
				movieTexture.prepareCompleted+=delegate(UnityEngine.Video.VideoPlayer source) { movieMaterial.mainTexture = movieTexture.texture; };
				movieTexture.errorReceived+=delegate(UnityEngine.Video.VideoPlayer sender,string args)
				{
					Debug.LogError("SkyliveScript.PrepareMovie: ERROR: " + args);
				};
				// Looping, render mode and URL are all set before Prepare is called.
				movieTexture.Prepare();
			} 
			else 
			{
				LoadFrame();
			}

			foreach (string t in planetName) 
			{
				// The Moon has no entry in the sprite dictionary, so looking it up would throw
				// KeyNotFoundException.
				if (t != "Moon") 
				{
					sprite[t].SetMaterial(movieMaterial);
				}
			}
		}
	} // PrepareMovie()

	// helper
	private void LoadFrame() 
	{
		string path = System.IO.Path.Combine(Application.streamingAssetsPath,System.IO.Path.Combine("VideoFrames", "planets_ogg.png"));
		var www = new WWW(Utils.AddAssetBundlePrefix (path));
		// sync loading, wait
		while (!www.isDone) {}
		Texture2D tex = www.texture;
		// If no texture was loaded, the material keeps its original texture.
		if (tex != null)
		{
			tex.wrapMode = TextureWrapMode.Clamp;
			movieMaterial.mainTexture = tex;
		}
	} // LoadFrame()

	// Override from Panel.
	// What to do when the panel is opening.
	public override void WillOpen() 
	{
		base.WillOpen();
		// The setter ignores a value equal to the current one. Info panels are refreshed only when
		// the date actually differs.
		JD = TimeManager.Instance.JD;
		moonRoll.ResetContent();
		// Item 0 is the TimeManager date itself, which is offset zero.
		moonRoll.ScrollToItem(0, false);
		PrepareMovie();
		if (null != movieTexture)
			movieTexture.Play();
		DonateSiriSkyTonight();
	} // WillOpen

	// Override from Panel.
	// What to do when the panel is closing.
	public override void WillClose() 
	{
		moonRoll.ResetContent();
		// The player exists only where video is supported.
		if (null != movieTexture)
			movieTexture.Stop();
		base.WillClose();
	}

	// Override from Panel.
	// Corresponds to Android BackButton, called after panel is closed.
	public override void OnBackButtonPressed() 
	{
		Close();
	}

	// Override from Panel
	// Tells the Panel that its size has changed and it's time to rearrange the elements.
	public override void OnLayout() 
	{
		// The bar height covers the safe zone plus its upper border.
		bar.DesignSize.y = safeZoneControl.DesignSize.y + safeZoneControl.BorderMax.y;
		var size = get_size(true);
		float minimum = Mathf.Min(size.x, size.y);
		float maximum = Mathf.Max(size.x, size.y);

		// portrait or landscape ?
		bool portrait = (Screen.width < Screen.height);
		float moon_display_size = Mathf.Min(minimum * 0.65f, maximum * 0.45f);

		float rings_diameter_display_size = saturnRings.InitialSize.x;
		float planet_aspect_size = sprite["Venus"].InitialSize.x;
		float planet_display_size = Mathf.Min(minimum * 0.2f, maximum * 0.15f);
		// Snaps the planet size down to a whole number of half-widths of the source sprite, at
		// least one half. With a 128 source and 200 available: 200 / 128 * 2 = 3.125, truncated to
		// 3, so the planet is 3 * 128 / 2 = 192.
		float planet_diameter_density = Mathf.Max(1, (int)(planet_display_size / planet_aspect_size * 2));
		float planet_diameter_display_size = planet_diameter_density * planet_aspect_size / 2;
		// The rings are scaled by the same ratio as the planet so they stay in proportion to
		// Saturn's disc.
		float rings_diameter_corrected_size = rings_diameter_display_size * planet_diameter_display_size / planet_aspect_size;
		Vector2 info_size = info["Venus"].Size;
		sprite["Sun"].DesignSize = Vector2.one * moon_display_size;
		// Venus, Mars, Jupiter, Saturn
		for (int m = 0; m != 4; m++) 
		{
			sprite[planetName[m]].DesignSize = Vector2.one * planet_diameter_display_size;
			info[planetName[m]].DesignSize = info_size;
		}
		info["Moon"].DesignSize = info_size;
		info["Sun"].DesignSize = info["Sun"].Size;
		saturnRings.DesignSize = Vector2.one * rings_diameter_corrected_size;

		float height = size.y - bar.DesignSize.y;
		float padding = planet_display_size / 2;
		if (portrait)
			padding = Mathf.Min(padding, (size.x - 2 * (planet_diameter_display_size + info_size.x)) / 3);
		float width = size.x - padding;

		if (portrait) 
		{
			float padding_portrait = padding;
			float info_width_coef = 1.25F;
			float side_internal = Mathf.Max(info_size.y, planet_diameter_display_size);
			float sun_y = height - info["Sun"].DesignSize.y - padding_portrait / 2;
			// Vertical space left after the Sun info, the Moon info, two planet rows and the
			// padding is split into three equal gaps.
			float free_space_y = (height - padding_portrait * 1.5f - 
				info["Sun"].DesignSize.y - info_size.y - 2 * side_internal) / 3;
			float pos1_y = padding_portrait + side_internal * 1.5f + free_space_y;
			float pos2_y = height - 
				info["Sun"].DesignSize.y - padding_portrait / 2 - free_space_y - info_size.y * 0.5f;
			float pos3_y = padding_portrait + side_internal / 2;
			sprite["Venus"].BorderMin = WholeVector (
				padding_portrait,
				pos1_y - planet_diameter_display_size * 0.5f);
			info["Venus"].BorderMin = WholeVector (
				padding_portrait * info_width_coef + planet_diameter_display_size,
				pos1_y - info_size.y * 0.5f);

			sprite["Jupiter"].BorderMin = WholeVector (
				padding_portrait,
				pos3_y - planet_diameter_display_size * 0.5f);
			info["Jupiter"].BorderMin = WholeVector (
				padding_portrait * info_width_coef + planet_diameter_display_size,
				pos3_y - info_size.y * 0.5f);

			sprite["Mars"].BorderMin = WholeVector (
				width - info_size.x - planet_diameter_display_size - padding_portrait * 0.25F,
				pos1_y - planet_diameter_display_size * 0.5f);
			info["Mars"].BorderMin = WholeVector (
				width - info_size.x,
				pos1_y - info_size.y * 0.5f);

			sprite["Saturn"].BorderMin = WholeVector (
				width - info_size.x - planet_diameter_display_size - padding_portrait * 0.25F,
				pos3_y - planet_diameter_display_size * 0.5f);
			info["Saturn"].BorderMin = WholeVector (
				width - info_size.x,
				pos3_y - info_size.y * 0.5f);

			info["Sun"].BorderMin = WholeVector (
				width - info["Sun"].DesignSize.x,
				sun_y);

			info["Moon"].BorderMin = WholeVector (
				width - (info_size.x),
				pos2_y - info_size.y / 2);
			// The arrow is scaled to 80% of the panel width, keeping its aspect ratio.
			arrow[0].DesignSize = arrow[0].InitialSize * size.x * 0.8f / arrow[0].InitialSize.x;
			arrow[0].BorderMin = new Vector2 (
				0, pos2_y - arrow[0].DesignSize.y / 2 * 1.6f);
			moonRoll.MoonOffset = pos2_y - arrow[0].DesignSize.y * 0.35f / 0.8f * 0.9f;
			moonRoll.MoonCoef = size.x;
		} 
		else 
		{
			float padding_landscape = padding / 2;
			float info_width = Mathf.Max(info_size.x, planet_diameter_display_size);
			float free_space_x = (width - info_width - padding - info["Sun"].DesignSize.x);
			// The remaining width is split into three gaps, then shifted by half a column so the
			// positions mark column centres.
			free_space_x = (free_space_x - 2 * info_width) / 3 + info_width / 2;

			float pos1_x = padding + info["Sun"].DesignSize.x + free_space_x;
			float pos2_x = width - info_width - free_space_x;
			float pos3_x = width - info_width / 2;

			sprite["Venus"].BorderMin = WholeVector (
				pos2_x - planet_diameter_display_size / 2,
				height - planet_diameter_display_size);
			info["Venus"].BorderMin = WholeVector (
				pos2_x - info_size.x / 2,
				Mathf.Max (height - planet_diameter_display_size - info_size.y, height / 2));

			sprite["Mars"].BorderMin = WholeVector (
				pos3_x - planet_diameter_display_size / 2,
				height - planet_diameter_display_size);
			info["Mars"].BorderMin = WholeVector (
				pos3_x - info_size.x / 2,
				Mathf.Max (height - planet_diameter_display_size - info_size.y, height / 2));

			sprite["Jupiter"].BorderMin = WholeVector (
				pos2_x - planet_diameter_display_size / 2,
				Mathf.Min (info_size.y + padding_landscape, height / 2 - planet_diameter_display_size));
			info["Jupiter"].BorderMin = WholeVector (
				pos2_x - info_size.x / 2,
				padding_landscape);

			sprite["Saturn"].BorderMin = WholeVector (
				pos3_x - planet_diameter_display_size / 2,
				Mathf.Min (info_size.y + padding_landscape, height / 2 - planet_diameter_display_size));
			info["Saturn"].BorderMin = WholeVector (
				pos3_x - info_size.x / 2,
				padding_landscape);

			info["Sun"].BorderMin = WholeVector (
				padding,
				padding_landscape);

			info["Moon"].BorderMin = WholeVector (
				pos1_x - info_size.x / 2,
				padding_landscape);

			// The arrow is scaled to 80% of the panel height, keeping its aspect ratio.
			arrow[1].DesignSize = arrow[1].InitialSize * size.y * 0.8f / arrow[1].InitialSize.y;
			arrow[1].BorderMin = new Vector2 (
				pos1_x - arrow[1].DesignSize.x / 2 * 0.8f,
				size.y - arrow[1].DesignSize.y);

			moonRoll.MoonOffset = pos1_x + arrow[1].DesignSize.x * 0.35f / 0.8f * 0.9f;
			moonRoll.MoonCoef = size.y;
		}

		// Only the arrow for the current orientation is shown.
		arrow[0].SetActive(portrait);
		arrow[1].SetActive(!portrait);
	} // OnLayout()

	public static string FormatDate(double jd) 
	{
		// The date is shown in the local time zone for that Julian Date.
		var date = new AstroDate(jd, Evrerel.TimeUtils.LocalZoneHour(jd));
		return TimePicker.format_year(date.year) + "." 
			+ TimePicker.date_int(date.month) + "."
			+ TimePicker.date_int(date.day);
	} // FormatDate

	// Property current JD, updates all children info panels on setter.
	public double JD 
	{
		get { return jd; }
		set 
		{
			if (jd != value) 
			{
				jd = value;
				dayText.Text = FormatDate(jd);
				foreach (var t in info) { t.Value.UpdateInfo(jd); }
			} // if jd != value
		} // set
	} // JD

	private void DonateSiriSkyTonight()
	{
		if (States.isSiriSkyTonightShortcutDonated)
			SkyTonightSiriService.Instance.DonateSiri();
	} // DonateSiriSkyTonight()
}
