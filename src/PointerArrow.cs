/*
 * Draws an arrow sprite at the screen edge pointing toward the selected sky object while that
 * object is off-screen, and a tap on the arrow aims the view at the object. Start caches the sky
 * viewer, selection and spotter switcher from SkyCore, which Update and OnClick both use. Each
 * frame, Update asks isArrowVisible whether the object lies outside the view and turns its
 * direction into view space. It then picks the screen edge that direction leaves through, places
 * and rotates the sprite there, and fades alpha toward the result, capped by interfaceVisibility.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;


/// <summary>
/// arrow to help locate selected object when it is off-screen
/// </summary>
public class PointerArrow : Sprite {
    private SkyViewerScript skyViewer;
    private Evrerel.StarWalk.SelectionScript selection;
    private Evrerel.StarWalk.StarSpotterSwitcher spotterSwitcher;

    public float border;
    public float borderBottomLimit; //to make space for zoombar
    public float interfaceVisibility;

    private float selfVisibility;


    private void Start()
    {
        skyViewer = Evrerel.StarWalk.SkyCore.skyViewer;
        spotterSwitcher = Evrerel.StarWalk.SkyCore.spotterSwitcher;
        selection = Evrerel.StarWalk.SkyCore.selection as Evrerel.StarWalk.SelectionScript;
        
        if (meshRenderer != null) {
            meshRenderer.enabled = true;
        }
    }


    /// <summary>
    /// calculates the cross product of A(0,0) B(ax, ay) C(bx, by) to determine whether B is more clockwise than C
    /// </summary>
    /// <returns><c>true</c>, B is clockwise from C, <c>false</c> otherwise.</returns>
    bool IsClockwise(float ax, float ay, float bx, float by) {
        // Example: IsClockwise(0,1,1,0) gives 0*0 - 1*1 = -1 < 0, so pointing right is clockwise
        // from pointing up.
        return ax*by - ay*bx < 0;
    }


	void Update () {
        float borderSizeLeft = border;
        float borderSizeRight = border;
        // The safe-zone insets are divided by Utils.PixelScale(1) so they share border's units,
        // and the bottom also reserves borderBottomLimit.
        float borderSizeUp = border + Evrerel.SafeZones.GetInterfaceSafeZoneInsets().top / Utils.PixelScale(1);
        float borderSizeDown = border + borderBottomLimit + Evrerel.SafeZones.GetInterfaceSafeZoneInsets().bottom / Utils.PixelScale(1);

        bool shouldBeVisible = false;

        SkyObject obj = selection.SelectedObject;

		if(obj != null)
        {
            if (!selection.UnselectWhenOffscreen && !Evrerel.Sky.InfoState.isInfoMode)
            {
                shouldBeVisible = isArrowVisible(obj);
            }
            else
            {
                // When off-screen objects get unselected, or info mode is on, the arrow is hidden
                // at once instead of fading out.
                selfVisibility = 0;
                shouldBeVisible = false;
            }

			if(meshRenderer != null && meshRenderer.enabled) {
                Vector3 dir = (Vector3)(QuaternionD.Inverse(skyViewer.Rotation) * obj.GetDirection(skyViewer));
                if (skyViewer.IsTelescopeMirrorModeActive)
                {
                    // Mirror mode flips the view horizontally, so X is flipped to match.
                    dir.x *= -1;
                }

                // The directions for each 4 limits
                float LimitRightX = Screen.width / PixelScale / 2 - DesignSize.x / 2 - borderSizeRight;
                float LimitLeftX = -Screen.width / PixelScale / 2 + DesignSize.x / 2 + borderSizeLeft;
                float LimitUpY = Screen.height / PixelScale / 2 - DesignSize.y / 2 - borderSizeUp;
                float LimitBottomY = -Screen.height / PixelScale / 2 + DesignSize.y / 2 + borderSizeDown;


                // The edge codes are 0 right, 1 top, 2 left and 3 bottom, chosen by whether dir
                // lies between the rays to that side's two inner corners. For example, with
                // LimitRightX 500, LimitUpY 300 and LimitBottomY -300, dir (1, 0.2) gives -200 and
                // -400, both negative, so it lands on the right edge. dir (1, 1) gives 200 and
                // falls to the top edge.
                int orientation = -1;
                if (dir.x > 0) {
                    if (IsClockwise(LimitRightX, LimitUpY, dir.x, dir.y) && IsClockwise(dir.x, dir.y, LimitRightX, LimitBottomY))
                    {
                        orientation = 0;
                    } else if (dir.y > 0)
                    {
                        orientation = 1;
                    } else
                    {
                        orientation = 3;
                    }
                } else {
                    if(IsClockwise(LimitLeftX, LimitBottomY, dir.x, dir.y) && IsClockwise(dir.x, dir.y, LimitLeftX, LimitUpY))
                    {
                        orientation = 2;
                    }
                    else if (dir.y > 0)
                    {
                        orientation = 1;
                    }
                    else
                    {
                        orientation = 3;
                    }
                }


                if(orientation == 0)
                {
                    // The ray is extended to the edge line, so the example gives y = 0.2*500/1 =
                    // 100 above centre. It is then shifted by half the screen minus half the
                    // sprite, because BorderMin counts from the lower-left corner in screen size
                    // divided by PixelScale.
                    BorderMin.x = Screen.width / PixelScale - (borderSizeRight + DesignSize.x);
                    BorderMin.y = dir.y * LimitRightX / dir.x + Screen.height / PixelScale / 2  - DesignSize.y / 2;
                } else if(orientation == 2)
                {
                    BorderMin.x = borderSizeLeft;
                    BorderMin.y = dir.y * LimitLeftX / dir.x + Screen.height / PixelScale / 2 - DesignSize.y / 2;
                }
                else if(orientation == 1)
                {
                    BorderMin.y = Screen.height / PixelScale - (borderSizeUp + DesignSize.y);
                    BorderMin.x = dir.x * LimitUpY / dir.y + Screen.width / PixelScale / 2 - DesignSize.x / 2;
                } else if(orientation == 3)
                {
                    BorderMin.y = borderSizeDown;
                    BorderMin.x = dir.x * LimitBottomY / dir.y + Screen.width / PixelScale / 2 - DesignSize.x / 2;
                }
                
                // The angle is measured from +Y: straight up gives 0 degrees and straight right
                // gives -90.
                transform.rotation = Quaternion.AngleAxis(-Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg, Vector3.forward);
			}

        } else {
            shouldBeVisible = false;
        }

        // The renderer stays enabled every frame, and hiding is done through alpha alone.
        if(meshRenderer != null)
            meshRenderer.enabled = true;

        // Hiding moves selfVisibility by five times the per-frame step used for showing.
        MathEx.go_to(ref selfVisibility, shouldBeVisible ? 1 : 0, shouldBeVisible ? Time.deltaTime / 0.5f : Time.deltaTime / 0.1f);
        alpha = Mathf.Min(selfVisibility, interfaceVisibility);
    }

    bool isArrowVisible(SkyObject obj)
    {
        bool bShouldBeVisible = false;

        // Half the pixel size acts as the object's radius, so the arrow only appears once the
        // whole disc is off-screen.
        float sizeInPixels = skyViewer.PixelSize(obj) / 2.0f;
        Vector3 scrPos;
        float depth;

        selection.CalcObjectScreenPositionAndDepth(obj, out scrPos, out depth);
        
        // scrPos is taken relative to the screen centre, and a depth of zero or less means the
        // object is behind the viewer. The bottom limit is raised by borderBottomLimit*PixelScale,
        // so an object under that strip also counts as off-screen.
        if (depth <= 0 || Mathf.Abs(scrPos.x) > Screen.width / 2f + sizeInPixels ||
                          scrPos.y >= Screen.height / 2f + sizeInPixels ||
                          -scrPos.y >= Screen.height / 2f + sizeInPixels- this.borderBottomLimit * this.PixelScale
            )
        {
            bShouldBeVisible = true;
        }
        else
        {
            // Resetting selfVisibility hides the arrow immediately once the object is back on
            // screen.
            selfVisibility = 0;
            bShouldBeVisible = false;
        }
        
        return bShouldBeVisible;
    }

	public override void OnClick (Vector2 pos)
	{
        // Taps are ignored while the spotter switcher is on or nothing is selected. Otherwise the
        // observer camera is aimed at the selection, keeping the current Scale.
        if(!spotterSwitcher.On && meshRenderer != null && meshRenderer.enabled && selection.SelectedObject != null)
        {
            skyViewer.SetObserverCamera(selection.SelectedObject, skyViewer.Scale, null);
		}
	}
}
