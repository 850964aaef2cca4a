/*
 * Lists selectable locations from the object database, with up to two special rows above them: a
 * current-location row that asks the location service for a position, and a custom-location row.
 * indexShift holds how many special rows precede the cities, so list rows and city indices differ
 * by it throughout. Typing a search query narrows searchIndices, the positions in the location
 * list that are shown. Location-service updates and errors redraw the list. A chosen location is
 * assigned to the observer at the end of the frame, after which OnLocationSelected fires.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

using Evrerel.Interface;
using Evrerel.LocationService;
using Evrerel.Metrics;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{

public class LocationList : ListControl
{
	public delegate void LocationSelectedDelegate ();
	public event LocationSelectedDelegate OnLocationSelected;

	public delegate void CustomLocationDelegate ();
	public event CustomLocationDelegate OnCustomLocationClick;

	List<Location> locations;
	List<int> searchIndices;
	string searchString;
	/// <summary>
	/// Number of special rows before the cities: 2 shows current location then custom location, 1
	/// shows only custom location, 0 shows none.
	/// </summary>
	int indexShift = 2;
	/// <summary>
	/// Holds up to five rows kept for reuse instead of being destroyed.
	/// </summary>
	List<ListItem> itemCache = new List<ListItem> ();

	public LocationList ()
	{
	}

	public override void Awake ()
	{
		base.Awake ();
		MouseControl = true;
		Orientation.Instance.OrientationChanged += OrientationChanged;
		OrientationChanged ();
	}

	void OnDestroy ()
	{
		if (Orientation.HasInstance)
		{
			Orientation.Instance.OrientationChanged -= OrientationChanged;
		}
		// Unsubscribes only when Init has run, since Init subscribes at the same moment it fills
		// locations.
		if (locations != null && LocationManager.HasInstance)
		{
			LocationManager.Instance.OnLocationUpdated -= NewLocation;
			LocationManager.Instance.OnError -= LocationError;
		}
	}

	void Init ()
	{
		// Runs once: the location list and the service subscriptions are set up on first use.
		if (locations == null)
		{
			locations = new List<Location> (ObjectsDB.Locations ());

			searchIndices = new List<int> (locations.Count);
			ResetSearchIndices ();

			LocationManager.Instance.OnLocationUpdated += NewLocation;
			LocationManager.Instance.OnError += LocationError;
		}
	}

	public void Set ()
	{
		Init ();

		indexShift = States.isLocationServiceEnabled ? 2 : 1;
		// Finds the locate button by path under the parent; the button is dimmed and disabled
		// while the location service is off.
		Button locButton = transform.parent.Find ("EditBar(Clone)/LocateButton").GetComponent<Button> ();
		locButton.enabled = States.isLocationServiceEnabled;
		locButton.alpha = States.isLocationServiceEnabled ? 1f : 0.5f;

		UpdateContent ();
	}

	public Location NearestCity (Location location)
	{
		Init ();

		// Linear scan for the closest location. An empty list gives null, and on equal distances
		// the first one found is kept.
		double minDistance = 100000000000;
		Location minLocation = null;

		foreach (Location loc in locations)
		{
			double locDistance = location.Distance (loc);
			if (locDistance < minDistance)
			{
				minDistance = locDistance;
				minLocation = loc;
			}
		}

		return minLocation;
	}

	void ResetSearchIndices ()
	{
		searchIndices.Clear ();
		for (int i=0; i!=locations.Count; i++)
			searchIndices.Add (i);
	}

	public void UpdateContent ()
	{
		ResetSearchIndices ();
		// Scrolls to the top when following the device position or when the observer's location
		// has id -1. Otherwise it scrolls to the city's row, which is its search position plus
		// indexShift.
		if (States.isHere || SkyCore.navigator.GetObserver ().CurrentLocation.id == -1)
		{
			ScrollToItem (0, 0, false);
		}
		else
		{
			int index = FindLocationIndex (SkyCore.navigator.GetObserver ().CurrentLocation.id);
			ScrollToItem (0, index < 0 ? 0 : index + indexShift, false);
		}
	}

	#region LocationManager

	void LocationError (string message)
	{
		States.isHere = false;
		ResetContent ();

		SkyCore.interfaceScript.AlertManager.ShowAlertOk("LocationError", Localization.Localize ("Current_Location"), Localization.Localize ("CITY_LIST_ERROR_MSG"), null);
	}

	/// <summary>
	/// A fix from the service is applied to the observer only while following the device position;
	/// the list is redrawn either way so the current-location row updates.
	/// </summary>
	void NewLocation (Location location)
	{
		if (States.isHere)
		{
			StartCoroutine (UpdateObserverLocation (location));
		}
		ResetContent ();
	}

	#endregion

	#region ListControl

	public override int ItemCount (int section)
	{
		// Zero rows until Init has loaded the locations.
		if (locations == null) return 0;

		return searchIndices.Count + indexShift;
	}

	public override Control CreateItem (int section, int index)
	{
		// With indexShift 2, row 0 gives -2 and is the current-location row, and row 1 gives -1
		// and is the custom row. With indexShift 1, row 0 is the custom row.
		bool isLocate = index - indexShift < -1;
		bool isCustomLocation = index - indexShift < 0;

		ListItem item;
		// Reuses the oldest cached item when there is one; new items get the current-location
		// indicator prefab as their right-hand view.
		if (itemCache.Count > 0)
		{
			item = itemCache [0];
			itemCache.RemoveAt (0);
		}
		else
		{
			item = Utils.CreateComponent <ListItem> ("Prefabs/Interface/ListItem");
			item.Right = Utils.CreateComponent<SpriteBase> ("Prefabs/Interface/Menu/CurrentLocation");
		}
		item.TextColorTag = isLocate || isCustomLocation ? "CurrentLocationItemText" : "cellTextColor";
		item.CommentColorTag = isLocate || isCustomLocation ? "CurrentLocationItemText" : "cellBottomTextColor";

		bool indicatorVisible = false;

		if (isLocate)
		{
			item.Text = CurrentLocationNameInList ();
			item.Comment = CurrentLocationCommentInList ();

			indicatorVisible = States.isHere && LocationManager.Instance.CurrentLocation != null;

			item.transform.position = Vector3.one * -100;
		}
		else if (isCustomLocation)
		{
			item.Text = Localization.Localize ("CUSTOM_LOCATION");
			item.Comment = SkyCore.navigator.GetObserver ().CurrentLocation.ToString (true);

			indicatorVisible = !States.isHere && SkyCore.navigator.GetObserver ().CurrentLocation.type == Location.Type.GPS;
		}
		else
		{
			Location location = locations [searchIndices [index - indexShift]];

			item.Text = location.Name;
			item.Comment = Localization.Localize ("iso3166_" + location.Country, "iso");

			// The indicator marks the city matching the observer's location, but only when not
			// following the device position.
			indicatorVisible = !States.isHere && SkyCore.navigator.GetObserver ().CurrentLocation.id == location.id;
		}
		item.Right.SetActive (indicatorVisible);
		// The click closure captures this row's index, so a reused item reports its new row.
		item.OnButtonClick = ((Button _) => {OnItemClick (0, index);});

		item.transform.ChangeStyleRecursively (Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		item.HasSeparator = !IsLastItemInSection (section, index);
		return item;
	}

    public override bool WillItemDestroy (Control control, int section, int index)
    {
		// Keeps the first five destroyed items for CreateItem to reuse; returning false tells the
		// list not to destroy them.
		if (itemCache.Count < 5)
		{
			itemCache.Add (control as ListItem);
			return false;
		}
		return true;
    }

	string CurrentLocationNameInList () {
		return Localization.Localize ("Current_Location");
	}

	string CurrentLocationCommentInList () {
		if (LocationManager.Instance.CurrentLocation == null)
		{
			return Localization.Localize (LocationManager.Instance.IsUpdating ? "CITY_LIST_WAIT_MSG" : "CITY_LIST_ERROR_MSG");
		}
		return LocationManager.Instance.CurrentLocation.ToString (true);
	}

	public override float GetItemSpace (int section, int index)
	{
		return 56f;
	}

	public void LocateClick ()
	{
		bool needsCallPermissionCallback = !LocationManager.Instance.IsLocationServiceAllowed && LocationManager.Instance.PermissionWasRequested;
		
		States.isHere = true;
		LocationManager.Instance.RequestLocation (true);

		// When a position is already known it is applied right away; otherwise the observer
		// changes when the service reports through NewLocation.
		if (LocationManager.Instance.CurrentLocation != null)
		{
			StartCoroutine (UpdateObserverLocation (LocationManager.Instance.CurrentLocation));
		}
	}

	/// <summary>
	/// Returns a position within searchIndices, not within locations, or -1 when the id is not
	/// among the visible rows.
	/// </summary>
	int FindLocationIndex (int id)
	{
		for (int i=0; i!=searchIndices.Count; i++)
		{
			if (locations [searchIndices [i]].id == id)
			{
				return i;
			}
		}
		return -1;
	}

	public override void OnItemClick (int section, int index)
	{
		index -= indexShift;

		// The current-location row returns early unless the service already has a GPS location;
		// only in that case does the content reset below run.
		if (index < -1)
		{
			LocateClick ();
			Analytics.LogEvent ("MenuItem", "SelectLocation", "Current", false);
			if (LocationManager.Instance.CurrentLocation == null || LocationManager.Instance.CurrentLocation.type != Location.Type.GPS)
			{
				return;
			}
		}
		else if (index < 0)
		{
			OnCustomLocationClick ();
			ResetContent ();
			return;
		}
		else
		{
			Location location = locations [searchIndices [index]];
			// Picking a city marks it as user-chosen and stops following the device position; the
			// coroutine then updates the observer.
			location.type = Location.Type.User;

			States.isHere = false;
			StartCoroutine (UpdateObserverLocation (location));

			Debug.Log ("New location " + location.ToString ());

			string logLocation = "Not Set";
			if (location.Name != null)
			{
				logLocation = location.Name;
				if (location.Country != null)
				{
					logLocation += "(" + location.Country + ")";
				}
			}
			Analytics.LogEvent ("MenuItem", "SelectLocation", logLocation, false);
		}

		ResetContent ();
	}

	IEnumerator UpdateObserverLocation (Location location)
	{
		// Waits until the end of the frame before changing the observer and notifying subscribers.
		yield return new WaitForEndOfFrame ();

		SkyCore.navigator.GetObserver ().CurrentLocation = location;
		
		ResetContent ();
		
		if (OnLocationSelected != null)
		{
			OnLocationSelected ();
		}
	}
	
	public void OnTextChanged (EditText who, string text)
	{
		searchString = text;

		// Special rows show only for an empty query with the location service on. Any typed text
		// drops both, so search results start at row 0.
		if (string.IsNullOrEmpty(searchString) && States.isLocationServiceEnabled)
		{
			indexShift = 2;
		}
		else
		{
			indexShift = 0;
		}

		ResetContent ();

		if (locations == null) return;

		if (text.Length == 0)
		{
			UpdateContent ();
		}
		else
		{
			// Matches the text at the start of a word in the location's search string, ignoring
			// case. For example, "york" matches "New York" and "Yorkshire", but "ork" matches
			// neither.
			var searchPattern = "(\\s|^)" + Regex.Escape (text);
			searchIndices.Clear ();
			for (int i=0; i!=locations.Count; i++)
			{
				var location = locations [i];
				if (Regex.IsMatch (location.Search, searchPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
				{
					searchIndices.Add (i);
				}
			}

			ScrollToItem (0, 0, false);
		}
	}
	#endregion

	void OrientationChanged ()
	{
		// Converts the bottom safe-area inset to list units by dividing by the pixel scale.
		maxInset = SafeZones.GetInterfaceSafeZoneInsets ().bottom / PixelScale;
	}
}

}
