/*
 * A menu panel for choosing a new observer location. Awake creates a location pick view and a
 * navigation bar under the safe-zone control, and wires the picker so that a chosen location is
 * stored on the observer and the panel closes. WillOpen loads the observer's current location into
 * the picker, or a new Location when it has none. The back button closes the panel with a click
 * sound unless it is already closing.
 */
using Evrerel.Interface.Menu;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.StarWalk;

namespace Evrerel.Interface.Menu
{
  public class NewLocationPickView : Panel
  {

    #region Editor configuration
    [SerializeField] private Transform locationpickViewPrefab;
    [SerializeField] private Transform navigationBarPrefab;
    #endregion

    #region Private variables
    private LocationPickView locationpickView;
    [SerializeField] private SafeZoneControl _safeZoneControl;
    [SerializeField] private float _animationTime;
    [SerializeField] private Rect[] _checkBoxRects;

    #endregion

    #region Panel lifecycle
    public override void Awake()
    {
      base.Awake();
      // When the shift animation ends, OnShiftFinish sets Shift back to 0.
      _shiftAnimation.OnFinish = OnShiftFinish;

      // workaround
      Shift = 0;


      var locationpickViewGO = (Transform)Instantiate(locationpickViewPrefab, _safeZoneControl.transform);
      locationpickView = locationpickViewGO.GetComponent<LocationPickView>();

      // Clears States.isHere, then assigns the picked location to the navigator's observer and
      // closes the panel.
      locationpickView.SettingLocation = (location) =>
      {
        States.isHere = false;
        SkyCore.navigator.GetObserver().CurrentLocation = location;

        Debug.Log("New location " + location);

        Close();
      };

      {
        var navigationBarGO = (Transform)Instantiate(navigationBarPrefab, _safeZoneControl.transform);
        var navigationBar = navigationBarGO.GetComponent<NavigationBar>();

        // The child names must match the prefab; Transform.Find returns null for a missing child,
        // and calling GetComponent on that null throws.
        var titleText = navigationBar.transform.Find("CalendarTitle").GetComponent<Evrerel.Interface.SpriteText>();
        titleText.Text = Localization.Localize("PICK_LOCATION_TITLE");

        var backButton = navigationBar.transform.Find("BackButton").GetComponent<Button>();
        backButton.OnButtonClick += (button) =>
        {
          OnBackButtonPressed();
        };

        var waitWheel = navigationBar.transform.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
        // The bar's wait wheel is hidden for this panel.
        waitWheel.SetActive(false);
      }
    }

    private void Start()
    {
    }

    public override void OnDestroy()
    {

      base.OnDestroy();
    }

    public override void OnBackButtonPressed()
    {
      // Skipping while closing prevents a repeated click sound and a second Close.
      if (IsClosing)
        return;

      Audio.PlayClick();
      Close();
    }

    private void StartAnimation(bool moveLeft)
    {
      _moveLeft = moveLeft;

      // Animates linearly from 1 to 0 over _animationTime seconds.
      _shiftAnimation.StartAnimation(1, 0, Curve.Linear, _animationTime);

      Shift = 0;
    }

    private void OnShiftFinish()
    {
      Shift = 0;
    }

    private AnimatedFloat _shiftAnimation = new AnimatedFloat();

    private Vector2 prevSize;

    private bool _moveLeft = false;
    private float _shift;
    private float Shift
    {
      get { return _shift; }
      set
      {
        _shift = value;
        var half = size.x;
        float x1 = Mathf.Lerp(0, _moveLeft ? -half : half, Shift);
        float x2 = Mathf.Lerp(_moveLeft ? half : -half, 0, Shift);
      }
    }

    #endregion

    public override void WillOpen()
    {
      base.WillOpen();

      // With no observer location, the picker starts from a default-constructed Location.
      if (SkyCore.navigator.GetObserver().CurrentLocation == null)
        locationpickView.locationPicker.CurrentLocation = new LocationService.Location();
			else
        locationpickView.locationPicker.CurrentLocation = SkyCore.navigator.GetObserver().CurrentLocation;


      // Remembers the last size the panel opened with.
      if (prevSize != size)
      {
        prevSize = size;
      }
        
    }

    public override void WillClose()
    {
      base.WillClose();
    }

    public override void DidOpen()
    {
      base.DidOpen();
    }
  }
}
