/*
 * Draws a comet's tail as a line mesh when the comet is nearer than
 * SolarObject.MaxCometTailDistance. Each update estimates the coma diameter and tail length from
 * distance. It scales the length for field of view, fade and opacity, and lays eight evenly spaced
 * points along the direction from the observer. UpdateMaterial copies the surface color, with
 * opacity and animation alpha, into the tail's line and dot colors.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.MathLib;
using MathUtils = System.Math;
using ESky.Runtime.Settings;

namespace Evrerel.Sky
{
  public class CometTailSurface : SpriteSurface
  {
    public PlainLineMesh tail;
    public float scaleDistanceKoef = 20;
    public float fadeDistanceKoef = 0.8f;
    private const float absMagnitude = 8.5f;
    private const float slope = 4f;
    /// <summary>
    /// Keys are segment indices 0 to tailSigmentLength - 1; entries are overwritten each frame,
    /// never removed.
    /// </summary>
    private SortedDictionary<int, Vector3D> tailPath;
    private int tailSigmentLength = 8;

    public CometTailSurface()
      : base()
    {
    }

    public override void Init(SolarObject solarObject)
    {
      base.Init(solarObject);
    }

    protected override void Update()
    {
      base.Update();
      Vector3D toObserver = solarObject.realPosition;
      double distance = toObserver.magnitude;
      // The tail GameObject is toggled only when the wanted state differs from its current state.
      bool shouldDrawTail = distance < SolarObject.MaxCometTailDistance;
      if(shouldDrawTail != tail.gameObject.activeSelf) {
        tail.gameObject.SetActive(shouldDrawTail);
      }
      // The path dictionary is created on the first update.
      if(tailPath == null) {
        tailPath = new SortedDictionary<int, Vector3D>();
      }
      if(shouldDrawTail) {
        float diameter;
        float tailLength;
        CalculateComaParameters(distance, out diameter, out tailLength);
        float minLength = Mathf.Max(diameter, 0.025f * tailLength);
        // Magic formula
        float h = tailLength - minLength * minLength / (4 * tailLength);
        Vector3D center = solarObject.position;
        Vector3D normal = toObserver.normalized;
        // Rotation that turns Vector3D.forward onto the direction from the observer to the comet,
        // so the tail extends away from the viewer.
        QuaternionD q = QuaternionD.AngleAxis(MathUtils.Acos(Vector3D.Dot(Vector3D.forward, normal)), Vector3D.Cross(Vector3D.forward, normal));
        // Fully visible at 0.8 of the maximum tail distance or nearer, fading out as the distance
        // reaches the maximum.
        float fadeMagicCoef = MathEx.RemapToRange((float)distance, fadeDistanceKoef * (float)SolarObject.MaxCometTailDistance, (float)SolarObject.MaxCometTailDistance, 1, 0);
        // Narrowing the field of view below MaxFOV shortens the tail by the ratio of the two
        // sines.
        h *= Mathf.Sin(SkyCoreBase.Viewer.UniversalFieldOfView * Mathf.Deg2Rad) / Mathf.Sin(SkyCoreBase.Viewer.MaxFOV * Mathf.Deg2Rad);
        h *= fadeMagicCoef * opacity;
        Vector3D moveToVector = q * Vector3D.forward * h * scaleDistanceKoef;
        // Index 0 gets the far end (factor 7/7 = 1) and index 7 the comet center (factor 0/7),
        // giving eight evenly spaced points.
        for(int i = 0; i != tailSigmentLength; ++i) {
          tailPath[i] = center + moveToVector * (tailSigmentLength - i - 1) / (tailSigmentLength - 1);
        }
        tail.GenerateMesh(tailPath, 0, tailSigmentLength, center);
      }
    }

    protected override void UpdateMaterial()
    {
      base.UpdateMaterial();

      Color c = mainColor;
      c.a *= opacity * InfoState.AnimationAlpha(solarObject);
      tail.lineColor = c;
      tail.dotColor = c;
    }

    /// <summary>
    /// Calaculate coma diameter and tail length
    /// </summary>
    /// <param name="distance">distance between comet and observer</param>
    /// <param name="diameter">coma diameter</param>
    /// <param name="tailLength">tail length</param>
    private void CalculateComaParameters(double distance, out float diameter, out float tailLength)
    {
      var dist = (float)(distance / 23481.065876628472);
      // Distance is rescaled first, and the magnitude grows with the logarithm of that rescaled
      // distance.
      float corrAbsMag = absMagnitude + slope * Mathf.Log10(dist);      
      float d = Mathf.Pow(10, (-0.0033f * corrAbsMag - 0.07f) * corrAbsMag + 3.25f);
      // fc is 0 at zero distance and approaches 1 as distance grows, so both size results shrink
      // to nothing close in.
      float fc = 1 - Mathf.Pow(10, -2 * dist);
      diameter = d * fc * (1 - Mathf.Pow(10, -dist)) * 1000 * 0.00015696124f;
      float linearLength = Mathf.Pow(10, (-0.0075f * corrAbsMag - 0.19f) * corrAbsMag + 2.1f);
      tailLength = (float)(linearLength * (1 - Mathf.Pow(10, -4 * dist)) * fc * 1e6 * 0.000156961235916242);
    }
  }
}
