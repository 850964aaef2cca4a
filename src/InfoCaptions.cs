/*
 * Keeps one screen caption for each object the InfoProvider reports and arranges the captions
 * every frame. RecreateCaptions rebuilds the list from the provider whenever the surface or the
 * info mode changes. Update projects each object to pixel coordinates and sets a target alpha of 0
 * for hidden, off-screen, selected or overlapped captions. It then dims the rest by rank, passes
 * each caption's alpha to MathLib.go_to, and lays the caption out. SetProvider must run before any
 * rebuild, since RecreateCaptions reads the provider.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using MathLib = Evrerel.MathLib.MathEx;
using Evrerel.Sky;
using System;
using Evrerel.Interface;
using Evrerel.StarWalk;

public class InfoCaptions : Control
{
	List<Caption> sorted = new List<Caption>();
	InfoProvider infoProvider;
	/// <summary>
	/// Offset of 12 design pixels on the y axis, set in Start and subtracted from each projected
	/// point.
	/// </summary>
	Vector3 o;

	float minAlpha = 0.1f;
	float maxAlpha = 1.0f;

	public void SetProvider(InfoProvider provider)
	{
		infoProvider = provider;

        BaseBody.OnSurfaceChanged += (A, B) => RecreateCaptions();
        InfoProvider.OnInfoModeChanged += (info) => RecreateCaptions();
    }

    private void Start()
    {
        o = new Vector3(0, 12f * PixelScale, 0);
    }

    public void RecreateCaptions()
    {
        foreach (var caption in sorted)
            Destroy(caption.gameObject);
        sorted.Clear();

        // While InfoState is animating the list stays empty, and captions return only on the next
        // rebuild event.
        if (InfoState.IsAnimating)
            return;

        List<SkyObject> captionedObjects = infoProvider.GetCaptionedObjects();
        if (captionedObjects == null || captionedObjects.Count == 0)
            return;

        foreach (var obj in captionedObjects)
        {
            var caption = Instantiate(Resources.Load("Prefabs/CaptionText") as GameObject).GetComponent<Caption>();
            caption.transform.parent = transform;
            caption.transform.position = Vector3.zero;
            caption.gameObject.SetActive(true);
            caption.Text = obj.Title;
            caption.colorTag = "infoCaption";
            Evrerel.Interface.UIUtils.ColorizeRecursively(caption.transform, Styles.Instance.ColorByKey);
            // New captions start transparent. Update runs at once so they are positioned in this
            // same frame.
            caption.Alpha = 0;
            caption.captionedObject = obj;
            sorted.Add(caption);
        }
        Update();
    }

    private void Update()
    {
        foreach (Caption c in sorted)
        {
            var p = c.captionedObject;
            Vector3 point = (Vector3)CalculateCaptionCenter(p);

            point -= o;

            c.captionedObject = p;
            c.center = point;
            c.dstAlpha = 1;

            SolarObject solarObject = p as SolarObject;
            if (solarObject != null && !SkyCoreBase.Viewer.IsVisible(solarObject))
                c.dstAlpha = 0;

            if (point.z < 0)
                c.dstAlpha = 0;

            if (point.x < 0 || point.y < 0 || point.x > Screen.width || point.y > Screen.height)
                c.dstAlpha = 0;

            if(p == Evrerel.StarWalk.SkyCore.selection.SelectedObject)
            {
                c.dstAlpha = 0;
            }

            // Centres the caption on point in design units, which Caption.Layout scales back by
            // PixelScale. Example: point (400,300), PixelScale 2 and DesignSize (80,20) give
            // BorderMin (160,140).
            Vector2 halfArea = c.DesignSize;

            c.BorderMin = new Vector2(point.x, point.y) / PixelScale - halfArea / 2;
        }

        // sort by depth
        sorted.Sort((x, y) =>
        {
            return infoProvider.IsCloserCaptionedObject(x.captionedObject, y.captionedObject);
        });

        for (int i = 0; i < sorted.Count; i++)
        {

            Vector3 C = sorted[i].center;
            float A = sorted[i].Alpha;
            if (A == 0)
                continue;
            Vector2 H = sorted[i].HalfCaptionArea;
            for (int j = 0; j < i; j++)
            {
                Vector3 C1 = sorted[j].center;
                float A1 = sorted[j].Alpha;
                if (A1 == 0)
                    continue;
                Vector2 H1 = sorted[j].HalfCaptionArea;
                var d = (C - C1) / PixelScale;

                float dy = Mathf.Abs(d.y);
                // Overlap test in design units against 0.6 of each DesignSize. Example: two 100x20
                // captions collide when their centres are within 120 horizontally and 24
                // vertically. Captions that are already hidden never block later ones.
                if (dy > H.y + H1.y)
                    continue;

                float dx = Mathf.Abs(d.x);
                if (dx > H.x + H1.x)
                    continue;

                // collision!
                if (sorted[j].dstAlpha != 0)
                {
                    sorted[i].dstAlpha = 0;
                    break;
                }
            }
        }

        var visibleCaptions = sorted.Where(x => x.dstAlpha > 0).ToList();
        if (visibleCaptions.Count > 1)
        {
            for (int i = 0; i < visibleCaptions.Count; i++)
            {
                // Linear dimming by rank, from maxAlpha for the first visible caption down to
                // minAlpha for the last; with three visible captions the factors are 1.0, 0.55 and
                // 0.1. Captions ranked after the first end below 1 and so fail Caption.Contains.
                visibleCaptions[i].dstAlpha *= minAlpha + (visibleCaptions.Count - i - 1) * (maxAlpha - minAlpha) / (visibleCaptions.Count - 1);
            }
        }

        foreach (Caption c in sorted)
        {

            MathLib.go_to(ref c.alpha, c.dstAlpha, 2 * Time.deltaTime);

            c.Layout(null);
        }
    }

    private Evrerel.MathLib.Vector3D CalculateCaptionCenter(SkyObject obj)
    {
        var dir = infoProvider.GetCaptionedObjectDirection(obj);

        var screenPos = Evrerel.StarWalk.SkyCore.skyViewer.WorldToScreenCenteredPoint(ref dir);

        // Shifts the screen-centred result by half the screen size, so it matches the
        // 0..Screen.width and 0..Screen.height bounds check in Update.
        return screenPos + new Evrerel.MathLib.Vector3D(Screen.width / 2, Screen.height / 2, 0);
    }

    public SkyObject FindCaptionedObject(Vector2 pos)
    {
        // Checks captions in sorted order and returns the first hit, or null if none is hit.
        foreach (var caption in sorted)
        {
            if (caption.Contains(pos))
                return caption.captionedObject;
        }

        return null;
    }
}
