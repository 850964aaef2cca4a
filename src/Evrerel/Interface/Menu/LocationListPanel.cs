/*
 * Builds a menu panel that holds a searchable location list and a custom-location picker side by
 * side, and slides between them. Awake creates the list, two navigation bars and the picker under
 * the safe-zone control and wires their callbacks. Typing in the search field feeds the list.
 * Choosing a custom location loads the observer's location into the picker and slides to it.
 * Confirming a picked location sets it on the observer, resets the list and slides back. Each
 * Update advances an animation whose value, through the Shift setter, moves the horizontal borders
 * of all four views.
 */
using JetBrains.Annotations;
using UnityEngine;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.StarWalk;

namespace Evrerel.Interface.Menu
{
	[UsedImplicitly]

	public class LocationListPanel : Panel
	{
		private LocationList _locationList;
		private LocationPickView _locationPickView;
		private NavigationBar _locationBar;
		private NavigationBar _locationPickBar;
		private Control _searchBar;
		private ClippingPanel _listClippingPanel;
		private EditText _editText;

		[SerializeField] private SafeZoneControl _safeZoneControl;
		[SerializeField] private float _animationTime;

		private readonly AnimatedFloat _shiftAnimation = new AnimatedFloat();
		/// <summary>
		/// True while the picker is the slide target; the Shift setter and OnBackButtonPressed both
		/// read it.
		/// </summary>
		private bool _moveLeft;
		private float _shift;

		public override void Awake()
		{
			base.Awake();

			_locationList = new GameObject("LocationListPanel").AddComponent<LocationList>();
			_locationList.transform.SetParent(_safeZoneControl.transform);

			_locationList.Anchor[0] = anchor.BOTH_SIDE;
			_locationList.Anchor[1] = anchor.BOTH_SIDE;
			_locationList.BorderMax[1] = 32.0f;

			_locationBar = Utils.CreateComponent<NavigationBar>("Prefabs/Interface/Menu/EditBar");
			_locationPickBar = Utils.CreateComponent<NavigationBar>("Prefabs/Interface/TitleBar");
			_locationPickBar.GetComponentInChildren<SpriteText>().Text = Localization.Localize("CUSTOM_LOCATION");
			_locationPickBar.GetComponentInChildren<Button>().OnButtonClick = delegate
			{
				OnBackButtonPressed();
			};
			_locationPickBar.name = "LocationPickBar";

			_locationBar.transform.SetParent(_safeZoneControl.transform);
			_locationBar.transform.localPosition = Vector3.zero;

			_locationPickBar.transform.SetParent(_safeZoneControl.transform);
			_locationPickBar.transform.localPosition = Vector3.zero;

			var locateButton = _locationBar.GetChild<Button>("LocateButton");
			_searchBar = _locationBar.GetChild<Control>("SearchBar");
			_editText = _locationBar.GetChild<EditText>("SearchBar/EditField");
			var backButton = _locationBar.GetChild<Button>("BackButton");

			backButton.OnButtonClick = delegate
			{
				OnBackButtonPressed();
			};

			locateButton.OnButtonClick = delegate
			{
				_locationList.OnItemClick(0, -2);
				// Clears any search text after the locate item is triggered, then toggles
				// visibility as in the selection handler.
				_editText.SetText(string.Empty);
				_editText.SetVisibility(false);
				_editText.SetVisibility(true);
			};

			_editText.OnTextChanged = _locationList.OnTextChanged;

			_locationList.OnLocationSelected += delegate
			{
				//toggle EditText active state to update placeholder visibility in case of EditText empty
				_editText.SetVisibility(false);
				_editText.SetVisibility(true);

				// An uninitialized observer location is not copied, so the picker keeps whatever
				// location it held before.
				if (SkyCore.navigator.GetObserver().CurrentLocation.type == Location.Type.UNINITIALIZED)
				{
					return;
				}

				_locationPickView.locationPicker.CurrentLocation = SkyCore.navigator.GetObserver().CurrentLocation;
			};

			_locationPickView = Utils.CreateComponent<LocationPickView>("Prefabs/Interface/LocationPickView");
			_locationPickView.transform.SetParent(_safeZoneControl.transform);

			_locationList.OnCustomLocationClick += delegate
			{
				_locationPickView.locationPicker.CurrentLocation = SkyCore.navigator.GetObserver().CurrentLocation;
				Switch(true);
			};

			_locationPickView.SettingLocation = delegate(Location location)
			{
				// Clears isHere before replacing the observer's location, and resets the list so
				// it reflects the new location before the slide back.
				States.isHere = false;
				SkyCore.navigator.GetObserver().CurrentLocation = location;
				_locationList.ResetContent();
				Debug.Log("New location " + location);

				Switch(false);
			};

			// The picker and its bar start hidden; the first write to Shift activates them.
			_locationPickView.SetActive(false);
			_locationPickBar.SetActive(false);
		}

		private void Start()
		{
			_locationPickView.transform.localPosition = Vector3.zero;
			_locationList.transform.localPosition = Vector3.one * -2.0f;
		}

		public override void Update()
		{
			base.Update();

			if (_shiftAnimation.Processing)
			{
				// The value from this animation step becomes the new Shift.
				var shift = _shiftAnimation.Update(Time.deltaTime);

				// Checked again after Update: the last frame writes the final shift, and the frame
				// after it, when the animation stops, writes nothing.
				if (_shiftAnimation.Processing)
				{
					Shift = shift;
				}
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void Switch(bool enablePickView)
		{
			StartAnimation(enablePickView);
		}

		public override void OnBackButtonPressed()
		{
			// Presses are ignored while the panel closes or a slide runs, so a second press cannot
			// restart a slide halfway.
			if (IsClosing || IsSwitchingTabs)
			{
				return;
			}

			// When the picker is showing, Back slides to the list instead of closing the panel.
			if (_moveLeft)
			{
				Audio.PlayClick();
				Switch(false);
			}
			else
			{
				Close();
			}
		}

		private void StartAnimation(bool moveLeft)
		{
			// Set before the animation starts, so every Shift write in this slide uses the new
			// direction.
			_moveLeft = moveLeft;
			// The animation always runs from 0 to 1; the direction comes only from _moveLeft in
			// the Shift setter.
			_shiftAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, _animationTime);
		}

		private float Shift
		{
			get { return _shift; }
			set
			{
				_shift = value;

				var size = this.size.x;
				// With width 320 and _moveLeft true, shift 0 gives 0 and shift 1 gives -320, so
				// the list slides out to the left while the picker, offset by one width, slides
				// in.
				var shiftX = Mathf.Lerp(_moveLeft ? 0.0f : -size, _moveLeft ? -size : 0.0f, Shift);

				if (_locationList != null)
				{
					_locationList.BorderMin.x = shiftX;
				}

				if (_locationList != null)
				{
					_locationList.BorderMax.x = -shiftX;
				}

				if (_locationBar != null)
				{
					_locationBar.BorderMax.x = -shiftX;
				}

				if (_locationBar != null)
				{
					_locationBar.BorderMin.x = shiftX;
				}

				if (_locationPickView != null)
				{
					// The picker's borders sit one width to the right of the list's: with width
					// 320 and _moveLeft true, shift 0 gives BorderMin 320 (off screen) and shift 1
					// gives 0.
					_locationPickView.BorderMin.x = size + shiftX;
				}

				if (_locationPickView != null)
				{
					_locationPickView.BorderMax.x = -size - shiftX;
				}

				if (_locationPickBar != null)
				{
					_locationPickBar.BorderMin.x = size + shiftX;
				}

				if (_locationPickBar != null)
				{
					_locationPickBar.BorderMax.x = -size - shiftX;
				}

				// Runs once, on the first Shift write. It moves the list's ClippingPanel under the
				// safe zone and shows the picker views, so they appear only once a slide has
				// begun.
				if (_listClippingPanel == null)
				{
					_listClippingPanel = _locationList.GetComponentInChildren<ClippingPanel>();
					_listClippingPanel.transform.SetParent(_safeZoneControl.transform);
					_listClippingPanel.BorderMax[1] = 32.0f;
					_locationPickView.SetActive(true);
					_locationPickBar.SetActive(true);
				}
			}
		}

		/// <summary>
		/// True only while the slide animation runs.
		/// </summary>
		public bool IsSwitchingTabs
		{
			get
			{
				return _shiftAnimation.Processing;
			}
		}

		public override void WillOpen()
		{
			base.WillOpen();
			// The list is refreshed before the panel opens.
			_locationList.Set();
		}

		public override void WillClose()
		{
			base.WillClose();
			// The search field is hidden during the close and shown again only after the panel has
			// fully opened.
			_editText.SetVisibility(false);
		}

		public override void DidOpen()
		{
			base.DidOpen();
			_editText.SetVisibility(true);
		}
	}
}
