/*
 * A store page that switches between the item list and one item's description using a single
 * animated value. In that value, 0 shows the list and 1 shows the item. Update advances the
 * animation while it runs, and UpdateControls cross-fades the two views so that only one of them
 * is active at a time. Clicking a list item plays a click sound and opens its description with
 * animation.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.StarWalk
{
    public class SWStoreContentPage : Control
    {
        [SerializeField] SWStoreList storeList;
        [SerializeField] SWStoreItemList descriptionList;

        AnimatedFloat appearAnimation = new AnimatedFloat();
        float animationTime = 0.25f;

        bool firstTime = true;

        public override void Awake()
        {
            base.Awake();
            // The handler subscribed here is removed in OnDestroy. That check tolerates a list
            // that has already been destroyed.
            storeList.OnStoreItemClicked += OnStoreItemClicked;
            UpdateControls();
        }

        void OnDestroy()
        {
            if (storeList != null)
                storeList.OnStoreItemClicked -= OnStoreItemClicked;
        }

        public void ShowList(bool animated)
        {
            appearAnimation.StartAnimation(0.0f, animated ? 1 : 0, Curve.NonLinear, animated ? animationTime : 0f);
            UpdateControls();
        }

        public void ShowItem(StoreEntry se, bool plain, bool animated)
        {
            descriptionList.LoadData(se, plain);
            appearAnimation.StartAnimation(1f, animated ? 0 : 1, Curve.NonLinear, animated ? animationTime : 0f);
            UpdateControls();
        }

        public bool IsItemOpened
        {
            get
            {
                // This is true as soon as the value rises above 0, so it also holds during either
                // transition.
                return appearAnimation.Current > 0f;
            }
        }

        public bool IsAnimating
        {
            get
            {
                return appearAnimation.Processing;
            }
        }

        void Update()
        {
            if (appearAnimation.Processing)
            {
                appearAnimation.Update(Time.deltaTime);
                UpdateControls();
            }
        }

        void UpdateControls()
        {
            // Example: at 0.25, the list is active with alpha (0.5 - 0.25) * 2 = 0.5. At 0.75, the
            // description is active with alpha 0.5 and the list has alpha 0.
            storeList.SetActive(appearAnimation.Current <= 0.5f);
            descriptionList.SetActive(appearAnimation.Current > 0.5f);
            storeList.alpha = Mathf.Clamp01(0.5f - appearAnimation.Current) * 2;
            descriptionList.alpha = Mathf.Clamp01(appearAnimation.Current - 0.5f) * 2;
        }

        void OnStoreItemClicked(StoreEntry se)
        {
            Audio.PlayClick();
            ShowItem(se, false, true);
        }
    }
}
