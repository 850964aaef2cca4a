/*
 * Runs a portrait-only camera screen with preset and manual ISO and exposure modes. OnEnable locks
 * rotation to portrait and creates a CameraView child; OnDisable destroys it and restores the
 * rotation and sleep settings. When the camera raises ParamsReady, the ISO and exposure sliders
 * are rebuilt from its ranges and the selected mode is applied. In Manual mode, slider changes go
 * straight to the camera; in Auto mode, OnLayout polls the camera's actual values about once a
 * second and moves the sliders to match. Capturing disables the capture button until the saved
 * image has been loaded, shown on the last-photo button and saved to the gallery.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Share;

namespace Evrerel.StarWalk
{
    public class PhotoView : Panel
    {
        /// <summary>
        /// Created in OnEnable and destroyed in OnDisable, so it is null whenever the panel is
        /// disabled. Handlers that call into the camera check it for null first.
        /// </summary>
        private CameraView _cameraView;

        [SerializeField]
        private Control _mainView;

        [SerializeField]
        private NavigationBar _bar;

        [SerializeField]
        private Control _controlArea;

        [SerializeField]
        private SpriteText _expTitleLabel;

        [SerializeField]
        private SpriteText _expValueLabel;

        [SerializeField]
        private PhotoParamControl _expControl;

        [SerializeField]
        private SpriteText _isoTitleLabel;

        [SerializeField]
        private SpriteText _isoValueLabel;

        [SerializeField]
        private PhotoParamControl _isoControl;

        [SerializeField]
        private Button _captureButton;

        [SerializeField]
        private Button _mirrorButton;

        [SerializeField]
        private Button _lastPhotoButton;

        [SerializeField]
        private PhotoModeControl _modeControl;

        [SerializeField]
        private GameObject _lastPhotoPrefab;

        /// <summary>
        /// Texture of the latest capture. The previous texture is destroyed when a new capture
        /// replaces it, and the full-screen last-photo view shows this texture.
        /// </summary>
        private Texture2D _lastPhoto;
        private Button _changeCameraButton;

        private bool _isMirrored;
        /// <summary>
        /// Flipped by the change-camera button. That button is shown only after ParamsReady finds a
        /// telephoto camera.
        /// </summary>
        private bool _isTelephotoCameraEnabled;
        /// <summary>
        /// Slider values built from the camera's ranges in UpdateValuesForIsoExpControls. They are
        /// null until the first ParamsReady, and every slider index is checked against their length
        /// before use.
        /// </summary>
        private float[] _isoValues;
        private float[] _expValues;
        /// <summary>
        /// Seconds since the last actual-value poll in Auto mode; OnLayout adds frame time and
        /// resets it to exactly zero.
        /// </summary>
        private float _sinceLastTimerUpdate;

        /// <summary>
        /// Camera settings for one mode. A null ISO, exposure or focus leaves that camera parameter
        /// untouched when ApplyPhotoMode runs.
        /// </summary>
        private struct PhotoModeSettings {

            public bool IsAutoModeEnabled { get; set; }
            public float? DesiredIso { get; set; }
            public float? DesiredExposure { get; set; }
            public float? DesiredFocus { get; set; }
        }

        private bool _isInitialized;

        /// <summary>
        /// Auto hands everything to the camera's auto mode. Manual fixes only focus and takes ISO
        /// and exposure from the sliders. Land, Moon and Star each fix focus, ISO and exposure. A
        /// mode missing from this map makes ApplyPhotoMode return without changing anything.
        /// </summary>
        private Dictionary<PhotoModeControl.Mode, PhotoModeSettings> _photoModeSettingsMap =
            new Dictionary<PhotoModeControl.Mode, PhotoModeSettings>()
            {
                [PhotoModeControl.Mode.Auto] = new PhotoModeSettings()
                {
                    IsAutoModeEnabled = true,
                },

                [PhotoModeControl.Mode.Land] = new PhotoModeSettings()
                {
                    IsAutoModeEnabled = false,
                    DesiredFocus = 0.0f,
                    DesiredIso= 100.0f,
                    DesiredExposure= 0.0015625f,
                },

                [PhotoModeControl.Mode.Manual] = new PhotoModeSettings()
                {
                    IsAutoModeEnabled = false,
                    DesiredFocus = 0.0f,
                },

                [PhotoModeControl.Mode.Moon] = new PhotoModeSettings()
                {
                    IsAutoModeEnabled = false,
                    DesiredFocus = 0.0f,
                    DesiredIso = 100.0f,
                    DesiredExposure = 0.1f,
                },

                [PhotoModeControl.Mode.Star] = new PhotoModeSettings()
                {
                    IsAutoModeEnabled = false,
                    DesiredFocus = 0.0f,
                    DesiredIso = 200.0f,
                    DesiredExposure = 0.2f,
                },
            };

        protected override void OnEnable()
        {
            base.OnEnable();

            // While the camera is shown, only the two portrait orientations may autorotate.
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            // Any device orientation other than portrait or upside-down portrait, including flat
            // ones, forces the screen to portrait first. The screen is then either handed back to
            // autorotation or its current orientation is reassigned, depending on
            // Utils.autorotateActive.
            if (Input.deviceOrientation != DeviceOrientation.Portrait && Input.deviceOrientation != DeviceOrientation.PortraitUpsideDown)
            {
                Screen.orientation = ScreenOrientation.Portrait;

                // Sets manualy orientation with rotation
                if (Utils.autorotateActive)
                {
                    Screen.orientation = ScreenOrientation.AutoRotation;
                }
                else
                {
                    Screen.orientation = Screen.orientation;
                }
            }

            if (!_isInitialized)
                Init();

            // A camera view that is still present is logged as an error and kept. No second view
            // or subscriptions are created, and the sleep timeout is not changed.
            if (_cameraView != null)
            {
                Debug.LogError("PhotoView.OnEnable: camera view is not null");
                return;
            }

            var go = new GameObject("CameraView");
            go.transform.parent = _mainView.transform;
            _cameraView = go.AddComponent<CameraView>();
            // Stretched on both axes inside the main view, inset by the control area's height on
            // the min side and by the navigation bar's height on the max side.
            _cameraView.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            _cameraView.BorderMin = new Vector2(0, _controlArea.DesignSize.y);
            _cameraView.BorderMax = new Vector2(0, _bar.DesignSize.y);

            _cameraView.CameraUnavailable += CameraView_CameraUnavailable;
            _cameraView.StillImageCaptured += CameraView_StillImageCaptured;
            _cameraView.ParamsReady += CameraView_ParamsReady;

            // Keeps the screen awake while the camera is open; OnDisable restores the system
            // setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (_cameraView == null)
            {
                Debug.LogError("PhotoView.OnDisable: camera view is null");
            }
            else
            {
                _cameraView.ParamsReady -= CameraView_ParamsReady;
                _cameraView.StillImageCaptured -= CameraView_StillImageCaptured;
                _cameraView.CameraUnavailable -= CameraView_CameraUnavailable;
                _cameraView.SetIsAutoModeEnabled(true);
                Destroy(_cameraView.gameObject);
                _cameraView = null;
            }

            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // Rotation is allowed to all four orientations again, and the screen orientation is
            // set to match how the device is held. Face-up, face-down or unknown orientations
            // leave it unchanged before the autorotate step below.
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                Screen.orientation = ScreenOrientation.LandscapeLeft;

            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                Screen.orientation = ScreenOrientation.LandscapeRight;

            if(Input.deviceOrientation == DeviceOrientation.Portrait)
                Screen.orientation = ScreenOrientation.Portrait;

            if(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                Screen.orientation = ScreenOrientation.PortraitUpsideDown;

            // Sets manualy orientation with rotation
            if (Utils.autorotateActive)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
            else
            {
                Screen.orientation = Screen.orientation;
            }
        }

        /// <summary>
        /// Runs once, from the first OnEnable, before the camera view exists. The change-camera
        /// button starts hidden until ParamsReady checks for a telephoto camera.
        /// </summary>
        private void Init()
        {
            _bar.ForceInit();

            var backButton = _bar.GetChild<Button>("BackButton");
            backButton.OnButtonClick = _ => BackClicked();

            var title = _bar.GetChild<SpriteText>("Title");
            title.Text = Localization.Localize("Astrophoto");

            _changeCameraButton = _bar.GetChild<Button>("ChangeCameraButton");
            _changeCameraButton.OnButtonClick = _ => ChangeCameraClicked();
            _changeCameraButton.SetActive(false);

            _captureButton.OnButtonClick = _captureButton_OnButtonClick;
            _mirrorButton.OnButtonClick = _mirrorButton_OnButtonClick;
            _lastPhotoButton.OnButtonClick = _lastPhotoButton_OnButtonClick;

            _modeControl.SelectedModeChanged += PhotoModeControl_SelectedModeChanged;
            _isoControl.SelectedValueIndexChanged += _isoControl_SelectedIndexChanged;
            _expControl.SelectedValueIndexChanged += _expControl_SelectedIndexChanged;

            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            _isInitialized = true;
        }

        public override void OnLayout()
        {
            base.OnLayout();

            // Polls only in Auto mode, and only when the timer is exactly zero. That happens on
            // the first layout after enabling and on the frame after each reset. At 60 frames per
            // second: a poll happens, about 60 frames add up to 1.0, the timer resets to 0, and
            // the next frame polls again.
            if (_sinceLastTimerUpdate == 0.0f && _modeControl.SelectedMode == PhotoModeControl.Mode.Auto)
            {
                UpdateWithActualIsoExp();
            }

            _sinceLastTimerUpdate += Time.deltaTime;

            if (_sinceLastTimerUpdate >= 1.0f)
            {
                _sinceLastTimerUpdate = 0.0f;
            }
        }

        /// <summary>
        /// Called after panel was finished its opening animation
        /// </summary>
        public override void DidOpen()
        {
            base.DidOpen();

            // The capture button is put into the same fully visible, clickable state that a
            // finished capture restores.
            _captureButton.alpha = 1.0f;
            _captureButton.MouseControl = true;
        }

        /// <summary>
        /// Does nothing until the camera view exists and has reported both ranges. A mode change
        /// before ParamsReady therefore takes effect only when ParamsReady calls this again.
        /// </summary>
        private void ApplyPhotoMode()
        {
            if (_cameraView == null)
                return;

            if (_cameraView.IsoRange == null || _cameraView.ExposureRange == null)
                return;

            PhotoModeSettings settings;
            if (_photoModeSettingsMap.TryGetValue(_modeControl.SelectedMode, out settings) == false)
                return;

            // The sliders accept touch only in Manual mode; in the other modes they just display
            // values.
            var isSliderControlEnabled = _modeControl.SelectedMode == PhotoModeControl.Mode.Manual;
            _isoControl.MouseControl = isSliderControlEnabled;
            _expControl.MouseControl = isSliderControlEnabled;

            if (settings.IsAutoModeEnabled)
            {
                _cameraView.SetIsAutoModeEnabled(true);
                return;
            }

            _cameraView.SetIsAutoModeEnabled(false);

            float? desiredIso = settings.DesiredIso;
            float? desiredExposure = settings.DesiredExposure;
            // Manual mode reads ISO and exposure from the sliders' current indices. Because the
            // Manual preset has no values, an out-of-range index leaves that parameter unset.
            if (_modeControl.SelectedMode == PhotoModeControl.Mode.Manual)
            {
                int index = _isoControl.SelectedValueIndex;
                if (_isoValues != null && index >= 0 && index < _isoValues.Length)
                {
                    desiredIso = _isoValues[index];
                }

                index = _expControl.SelectedValueIndex;
                if (_expValues != null && index >= 0 && index < _expValues.Length)
                {
                    desiredExposure = _expValues[index];
                }
            }

            if (desiredIso != null)
            {
                _cameraView.SetIso(desiredIso.Value);

                // The slider and label move to the index FindIndexForNearest returns for the
                // requested value. When it returns null, they stay as they were.
                int? index = PhotoViewUtils.FindIndexForNearest(desiredIso.Value, _isoValues);
                if (index != null)
                {
                    _isoValueLabel.Text = PhotoViewUtils.FormatIso(_isoValues[index.Value]);
                    _isoControl.SetSelectedValueIndex(index.Value, animated: true);
                }
            }

            if (desiredExposure != null)
            {
                _cameraView.SetExposure(desiredExposure.Value);

                int? index = PhotoViewUtils.FindIndexForNearest(desiredExposure.Value, _expValues);
                if (index != null)
                {
                    _expValueLabel.Text = PhotoViewUtils.FormatExposureWithSeconds(_expValues[index.Value]);
                    _expControl.SetSelectedValueIndex(index.Value, animated: true);
                }
            }

            if (settings.DesiredFocus != null)
            {
                _cameraView.SetFocus(settings.DesiredFocus.Value);
            }
        }

        /// <summary>
        /// Rebuilds both value lists from the camera's current ranges while keeping each slider's
        /// previous index, clamped into the new list. For example, index 7 with 5 new names becomes
        /// Min(4, 7) = 4. With no names, Min gives -1 and Max raises it to 0.
        /// </summary>
        private void UpdateValuesForIsoExpControls()
        {
            if (_cameraView == null)
                return;

            if (_cameraView.IsoRange != null)
            {
                int lastIsoIndex = _isoControl.SelectedValueIndex;
                _isoValues = PhotoViewUtils.ChooseIsoValues(_cameraView.IsoRange.Value);
                
                string[] valueNames = PhotoViewUtils.FormatIso(_isoValues);
                _isoControl.SetValueNames(valueNames);

                lastIsoIndex = Math.Max(0, Math.Min(valueNames.Length - 1, lastIsoIndex));
                _isoControl.SetSelectedValueIndex(lastIsoIndex, animated: false);
            }

            if (_cameraView.ExposureRange != null)
            {
                int lastExposureIndex = _expControl.SelectedValueIndex;
                _expValues = PhotoViewUtils.ChooseExposureValues(_cameraView.ExposureRange.Value);

                string[] valueNames = PhotoViewUtils.FormatExposure(_expValues);
                _expControl.SetValueNames(valueNames);

                lastExposureIndex = Math.Max(0, Math.Min(valueNames.Length - 1, lastExposureIndex));
                _expControl.SetSelectedValueIndex(lastExposureIndex, animated: false);
            }

        }

        /// <summary>
        /// Shows the camera's actual ISO and exposure, snapped to the listed values, without
        /// sending anything to the camera. OnLayout calls it in Auto mode.
        /// </summary>
        private void UpdateWithActualIsoExp()
        {
            if (_cameraView == null)
                return;

            float? iso = _cameraView.GetActualIso();
            if (iso != null)
            {
                int? index = PhotoViewUtils.FindIndexForNearest(iso.Value, _isoValues);
                if (index != null)
                {
                    _isoValueLabel.Text = PhotoViewUtils.FormatIso(_isoValues[index.Value]);
                    _isoControl.SetSelectedValueIndex(index.Value, animated: true);
                }
            }

            float? exp = _cameraView.GetActualExposure();
            if (exp != null)
            {
                int? index = PhotoViewUtils.FindIndexForNearest(exp.Value, _expValues);
                if (index != null)
                {
                    _expValueLabel.Text = PhotoViewUtils.FormatExposureWithSeconds(_expValues[index.Value]);
                    _expControl.SetSelectedValueIndex(index.Value, animated: true);
                }
            }
        }

        /// <summary>
        /// Hidden when there is no photo. Otherwise both button sprites get the photo,
        /// aspect-filled to their design sizes.
        /// </summary>
        private void UpdateLastPhotoButton()
        {
            _lastPhotoButton.SetActive(_lastPhoto != null);

            if (_lastPhoto == null)
                return;

            var normalControl = _lastPhotoButton.normalControl as LastPhotoButtonSprite;
            var pressedControl = _lastPhotoButton.pressedControl as LastPhotoButtonSprite;

            normalControl.SetTexture2(_lastPhoto);

            // The pressed sprite is turned on only while its texture is set. It is then returned
            // to its earlier active state so the button's look does not change.
            bool isPressedControlActive = pressedControl.gameObject.activeSelf;

            pressedControl.SetActive(true);
            pressedControl.SetTexture2(_lastPhoto);

            pressedControl.SetActive(isPressedControlActive);

            var texSize = new Vector2(_lastPhoto.width, _lastPhoto.height);
            PhotoViewUtils.ApplyAspectFillForTexture2(normalControl, normalControl.DesignSize, texSize);
            PhotoViewUtils.ApplyAspectFillForTexture2(pressedControl, pressedControl.DesignSize, texSize);
        }

        private void CameraView_CameraUnavailable(CameraView cameraView, CameraView.UnavailableReason reason)
        {
            // Closes the panel before showing the alert for the reported reason.
            Close();

            PhotoViewUtils.ShowCameraUnavailableAlert(reason);
        }

        private void CameraView_StillImageCaptured(CameraView cameraView, string path)
        {
            Debug.LogFormat("PhotoView.CameraView_StillImageCaptured: {0}", path);

            // The capture button stays dimmed and blocked until this load callback runs.
            PhotoViewUtils.LoadImageAsync(path, tex =>
                {
                    // Frees the previous capture's texture before replacing it, then unloads
                    // unused assets.
                    if (_lastPhoto != null)
                    {
                        Destroy(_lastPhoto);
                        Resources.UnloadUnusedAssets();
                    }

                    _lastPhoto = tex;

                    _captureButton.alpha = 1.0f;
                    _captureButton.MouseControl = true;

                    UpdateLastPhotoButton();

                    // The captured file path is what gets saved to the gallery.
                    Sharing.Instance.SaveImageToGallery(null, null, null, path);
                });
        }

        /// <summary>
        /// Raised when the camera knows its ranges. Sliders are rebuilt, both labels refreshed from
        /// the kept indices, the current mode applied, and the change-camera button shown only if a
        /// telephoto camera is available.
        /// </summary>
        private void CameraView_ParamsReady(CameraView obj)
        {
            UpdateValuesForIsoExpControls();

            int index = _isoControl.SelectedValueIndex;
            if (_isoValues != null && index >= 0 && index < _isoValues.Length)
            {
                _isoValueLabel.Text = PhotoViewUtils.FormatIso(_isoValues[index]);
            }

            index = _expControl.SelectedValueIndex;
            if (_expValues != null && index >= 0 && index < _expValues.Length)
            {
                _expValueLabel.Text = PhotoViewUtils.FormatExposureWithSeconds(_expValues[index]);
            }


            ApplyPhotoMode();

            if (_cameraView != null)
            {
                _changeCameraButton.SetActive(_cameraView.GetIsTelephotoCameraAvailable());
            }
        }

        private void BackClicked()
        {
            Audio.PlayClick();
            Close();
        }

        /// <summary>
        /// Ignored while no camera view exists, so the flag changes only when it can be passed to
        /// the camera.
        /// </summary>
        private void ChangeCameraClicked()
        {
            if (_cameraView != null)
            {
                _isTelephotoCameraEnabled = !_isTelephotoCameraEnabled;
                _cameraView.SetIsTelephotoCameraEnabled(_isTelephotoCameraEnabled);
            }
        }

        private void _isoControl_SelectedIndexChanged(PhotoParamControl paramControl, int index)
        {
            // Slider changes reach the camera only in Manual mode; indices outside the value list
            // are ignored.
            if (_modeControl.SelectedMode != PhotoModeControl.Mode.Manual)
                return;

            if (_isoValues == null || index < 0 || index >= _isoValues.Length)
                return;

            float iso = _isoValues[index];
            if (_cameraView != null)
            {
                _cameraView.SetIso(iso);
            }

            _isoValueLabel.Text = PhotoViewUtils.FormatIso(iso);
        }

        private void _expControl_SelectedIndexChanged(PhotoParamControl paramControl, int index)
        {
            if (_modeControl.SelectedMode != PhotoModeControl.Mode.Manual)
                return;

            if (_expValues == null || index < 0 || index >= _expValues.Length)
                return;

            float exp = _expValues[index];
            if (_cameraView != null)
            {
                _cameraView.SetExposure(exp);
            }

            _expValueLabel.Text = PhotoViewUtils.FormatExposureWithSeconds(exp);
        }

        /// <summary>
        /// Reapplies the whole mode, which also switches slider touch on or off.
        /// </summary>
        private void PhotoModeControl_SelectedModeChanged(PhotoModeControl arg1, PhotoModeControl.Mode arg2)
        {
            ApplyPhotoMode();
        }

        private void _captureButton_OnButtonClick(Button button)
        {
            if (_cameraView != null)
            {
                // Dimmed and blocked until the still-image load callback restores it, so the
                // button can't start another capture in the meantime.
                _captureButton.alpha = 0.75f;
                _captureButton.MouseControl = false;
                _cameraView.CaptureStillImage();
            }
        }

        private void _mirrorButton_OnButtonClick(Button button)
        {
            if (_cameraView != null)
            {
                _isMirrored = !_isMirrored;
                _cameraView.SetIsMirrored(_isMirrored);
            }
        }

        private void _lastPhotoButton_OnButtonClick(Button button)
        {
            // Opens a full view of the last photo over the panel at z -10 and cross-fades to it
            // over 0.25 seconds. Input is off on both views during the fade.
            var instance = Instantiate(_lastPhotoPrefab, transform);
            instance.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
            var lastPhotoView = instance.GetComponent<LastPhotoView>();
            lastPhotoView.SetImage(_lastPhoto);
            UIUtils.ChangeStyleRecursively(lastPhotoView.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            // One animated value drives both alphas: 0 shows only the main view, 1 only the photo
            // view, and 0.5 both at half strength.
            var openCloseAnimation = new UnityAnimatedFloat(0.0f, value =>
            {
                lastPhotoView.alpha = value;
                _mainView.alpha = 1.0f - value;
            }, this);

            const float animationDuration = 0.25f;

            _lastPhotoButton.MouseControl = false;
            _mainView.MouseControl = false;

            openCloseAnimation.ChangeValue(targetValue: 1.0f, animationDuration, completion: _ =>
            {
                lastPhotoView.MouseControl = true;
                // Once fully faded out, the main view is deactivated; the back handler reactivates
                // it before fading back.
                _mainView.SetActive(false);
            });

            // Back fades the photo view out, then destroys it and re-enables the last-photo
            // button.
            lastPhotoView.BackClicked += sender =>
            {
                _mainView.SetActive(true);
                lastPhotoView.MouseControl = false;
                openCloseAnimation.ChangeValue(targetValue: 0.0f, animationDuration, _ =>
                {
                    Destroy(lastPhotoView.gameObject);
                    _lastPhotoButton.MouseControl = true;
                });
            };
        }
    }
}
