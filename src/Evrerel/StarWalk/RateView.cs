/*
 * Shows a star rating prompt with a submit button. All stars start lit. Clicking a star lights it
 * and every star before it and turns off the ones after it. Submit reports the position of the
 * highest lit star, and Close reports zero. OnLayout places stars and submit side by side when the
 * parent is wide enough, otherwise it centers and stacks them, using the submit borders saved in
 * Awake.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
public class RateView: Control
{
    public Button submit;
    public SpriteText submitTitle;
    public CheckBox[] stars = new CheckBox[0];
    public Control starsBox;
    public Action OnSubmit;
    Vector2 initialSubmitBorderMax;
    Vector2 initialSubmitBorderMin;
    public override void Awake()
    {
        base.Awake();

        // These are saved before OnLayout rewrites the borders, so the side-by-side layout can
        // reuse the original gap and vertical offset.
        initialSubmitBorderMax = submit.BorderMax;
        initialSubmitBorderMin = submit.BorderMin;

        submitTitle.Text = Localization.Localize("HELP_RATE_INFO").Replace("%APP_NAME%", Application.productName);

        submit.OnButtonClick = delegate {
            // Scanning from the last star finds the highest lit one; with five stars and the first
            // three lit it reports 3, and if none is lit nothing is reported.
            for (int i = stars.Length - 1; i>=0 ; i--) {
                if (stars[i].GetOn()) {
                    SkyCore.interfaceScript.AlertManager.RateResultWithValue(i + 1);
                    OnSubmit.Raise();
                    break;
                }
            }
        };
    }

    void Start()
    {
        foreach (var s in stars) {
            s.SetOn(true);
            // Assigning the handler replaces any earlier click handler on each star.
            s.OnButtonClick = ChangeStarsState;
        }
    }

    void ChangeStarsState(Button who)
    {
        bool on = false;
        foreach (var s in stars) {
            s.SetOn(!on);
            // This is updated after SetOn, so the clicked star itself stays lit and only the stars
            // after it go off.
            on |= s == who;
        }
    }

    public void Close()
    {
        SkyCore.interfaceScript.AlertManager.RateResultWithValue(0);
    }

    public override void OnLayout()
    {
        float submitWidth = EvenSize(WholePixel(
            submitTitle.GetTextWidth(submitTitle.Text)));

        submit.DesignSize.x = submitWidth + submitTitle.BorderMax.x + submitTitle.BorderMin.x;

        float wholeContentWidth = starsBox.DesignSize.x + submit.DesignSize.x + initialSubmitBorderMin.x;
            
        float parentWidth = starsBox.parent.size.x;
        if (parentWidth > wholeContentWidth) 
        {
            // For example, a parent 300 wide with content 200 wide leaves 50 on each side, and
            // submit starts after the stars plus the saved gap.
            float hBorders = WholePixel((parentWidth - wholeContentWidth) / 2);

            starsBox.BorderMin.x = hBorders;
            starsBox.BorderMax.y = 0;

            submit.BorderMin.x = starsBox.DesignSize.x + starsBox.BorderMin.x + initialSubmitBorderMin.x;
            submit.BorderMax.y = initialSubmitBorderMax.y;
        }
        else 
        {
            // When the row is too narrow, each element is centered horizontally on its own and
            // they are stacked using their heights.
            float wholeContentHeight = starsBox.DesignSize.y + submit.DesignSize.y;
            starsBox.BorderMin.x = WholePixel((parentWidth - starsBox.DesignSize.x) / 2);
            starsBox.BorderMax.y = -WholePixel(wholeContentHeight / 2);

            submit.BorderMin.x = WholePixel((parentWidth - submit.DesignSize.x) / 2);
            submit.BorderMax.y = submit.DesignSize.y;
        }

    }
}

}
