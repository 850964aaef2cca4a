/*
 * Shows tutorial slides from an array in one reused slide object. UpdateItem creates that object
 * from a prefab on first use, fills its text, title, image, icon and button for an index, and
 * restarts a fade-in that OnLayout advances on each layout pass. The button shows only when the
 * slide has a title tag and the IsButtonActive callback accepts its action, and a click passes
 * that action string to OnButtonClicked.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

public class TutorialSlideView : SlideView
{
    public TutorialSlideInfo[] slideData;
    protected float appearAnimation = 0f;
    protected float appearAnimationTarget = 0.6f;

    protected override int ItemCount
    {
        get
        {
            // A null array counts as zero slides.
            return slideData != null ? slideData.Length : 0;
        }
    }

    public override void OnLayout()
    {
        base.OnLayout();
        MathEx.go_to(ref appearAnimation, appearAnimationTarget, Time.deltaTime);
        // Dividing by the target maps the animation onto alpha: 0.3 of 0.6 gives 0.5.
        if (item != null) { item.alpha = appearAnimation / appearAnimationTarget; }
    }

    protected override void UpdateItem(int index)
    {
        if (item == null)
        {
            // The slide is built once from the Resources prefab, parented under this view and
            // restyled from the shared style tables; later calls only refill it.
            var gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Tutorial/TutorialSlide"));
            item = gameObject.GetComponent<TutorialSlide>();
            gameObject.transform.parent = this.gameObject.transform;
            gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
            Evrerel.Interface.UIUtils.ChangeStyleRecursively(gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }
            
        var tutorialSlide = item as TutorialSlide;
        tutorialSlide.Text.Text = slideData[index].MainText;
        tutorialSlide.Title.Text = slideData[index].Title;
        tutorialSlide.TitleIcon.SetTexture(null);
        UpdateButton(index);
        // Zeroing the animation makes each newly shown slide fade in again.
        appearAnimation = 0f;
        var image = slideData[index].Image;
        if (image != null)
        {
            tutorialSlide.Image.SetActive(true);
            tutorialSlide.Image.SetTexture(image);
            // The UV size and rectangle both equal the texture's pixel size, so the whole texture
            // shows: a 512x256 image gives uv_width 512 and uv_height 256.
            tutorialSlide.Image.uv_size = new Vector2(image.width, image.height);
            tutorialSlide.Image.uv_left = 0.0f;
            tutorialSlide.Image.uv_top = 0.0f;
            tutorialSlide.Image.uv_width = image.width;
            tutorialSlide.Image.uv_height = image.height;
           }
           else
           {
            tutorialSlide.Image.SetActive(false);
        }
        var titleIcon = slideData[index].TitleIcon;
        // The same whole-texture setup is applied to the title icon, which is hidden when the
        // slide has none.
        tutorialSlide.TitleIcon.SetTexture(titleIcon);
        if (titleIcon != null)
        {
            tutorialSlide.TitleIcon.SetActive(true);
            tutorialSlide.TitleIcon.uv_size = new Vector2(titleIcon.width, titleIcon.height);
            tutorialSlide.TitleIcon.uv_left = 0.0f;
            tutorialSlide.TitleIcon.uv_top = 0.0f;
            tutorialSlide.TitleIcon.uv_width = titleIcon.width;
            tutorialSlide.TitleIcon.uv_height = titleIcon.height;
        }
        else
        {
            tutorialSlide.TitleIcon.SetActive(false);
        }
    }

    public override void UpdateButton(int index)
    {
        // Without the slide object there is no button to update yet.
        if (item == null) { return; }
        var tutorialSlide = item as TutorialSlide;
        var action = slideData[index].ButtonAction;
        var buttonIsActive = !string.IsNullOrEmpty(slideData[index].buttonTitleTag);
        // With no IsButtonActive callback the button stays hidden even when a title tag exists.
        buttonIsActive = buttonIsActive && (IsButtonActive != null && IsButtonActive(action));
        tutorialSlide.Button.SetActive(buttonIsActive);
        tutorialSlide.ButtonIcon.SetTexture(null);
        // The handler is replaced on every update and captures this slide's action, so a click
        // reports the slide currently shown.
        tutorialSlide.Button.OnButtonClick = _ => { OnButtonClicked.Raise(action); };
        if (buttonIsActive)
        {
            // Title and icon are filled only for a visible button.
            tutorialSlide.ButtonTitleText = slideData[index].ButtonTitle;
            tutorialSlide.ButtonIcon.SetTexture(slideData[index].ButtonIcon);
        }
    }

    public System.Action<string> OnButtonClicked;
    public System.Func<string, bool> IsButtonActive;
}
