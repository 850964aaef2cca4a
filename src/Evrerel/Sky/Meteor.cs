/*
 * Describes a meteor shower as a sky object: activity days, speed, rating and a list of light
 * records for individual meteors. GetValueForKey turns info keys into display strings from
 * coordinates, localization and day formatting, and returns null for unknown keys. The search
 * terms and the comment are built on first read and cached in inherited fields, so later changes
 * to Title or the days are not reflected in them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
  public class Meteor : StaticObject, IInfoObject
  {
    public float speed { get; set; }

    public int rating { get; set; }

    public int startDay { get; set; }

    public int finishDay { get; set; }

    public int peakDay { get; set; }

    public override SkyObjectType type
    {
      get
      {
        return SkyObjectType.MeteorShower;
      }
    }

    public List<Meteor.Light> lights;
    public bool visible;

    public override double targetFov
    {
      get
      {
        return 45.0;
      }
    }

    public string[] GetFactsIdentifiers()
    {
      // Two fact identifiers: this object's tag, then a shared "Meteors" entry.
      return new string[2]
      {
        this.tag,
        "Meteors"
      };
    }

    public string GetFiguresKind()
    {
      return "meteor";
    }

    public string GetInfographicsKind()
    {
      return (string) null;
    }

    public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
    {
      if (key == "RA")
        return FormatUtils.HourToString(this.ra);
      if (key == "DEC")
        return FormatUtils.DegreeToString(this.dec, true);
      if (key == "VISUAL_MAGNITUDE")
        return this.magnitude.ToString();
      if (key == "AZM")
        return FormatUtils.DegreeToString(this.GetAzimuth(JD, navigator), true);
      if (key == "ALT")
        return FormatUtils.DegreeToString(this.GetAltitude(JD, navigator), true);
      if (key == "CONSTELLATION")
        return this.constellation != null ? Localization.Localize("name_" + this.constellation, "name") : (string) null;
      if (key == "METEOR_BEGIN")
        return FormatUtils.FormatDay(this.startDay);
      if (key == "METEOR_END")
        return FormatUtils.FormatDay(this.finishDay);
      if (key == "METEOR_PEAK")
        return FormatUtils.FormatDay(this.peakDay);
      if (key == "METEOR_SPEED")
        return FormatUtils.FormatSpeed(this.speed, false);
      if (key == "METEOR_SPEED_IMP")
        return FormatUtils.FormatSpeed(this.speed, true);
      // The rating is appended to the key, so rating 3 looks up "MeteorRating3". Any key not
      // handled above yields null.
      return key == "METEOR_RATING" ? Localization.Localize("MeteorRating" + (object) this.rating) : (string) null;
    }

    public string galleryTag
    {
      get
      {
        return this.tag;
      }
    }

    public bool Allowed3D
    {
      get
      {
        return false;
      }
    }

    public bool AtlasAvailability
    {
      get
      {
        return false;
      }
    }

    public List<string> Missions
    {
      get
      {
        return (List<string>) null;
      }
    }

    public override IList<string> Search
    {
      get
      {
        // Built once from three terms: the title, its Greek/superscript localized form (only when
        // that differs from the title) and the localized word for meteor shower. The last term
        // lets a generic query match every shower.
        if (this.search == null)
        {
          this.search = (IList<string>) new List<string>();
          this.search.Add(this.Title);
          string str = Utils.LocalizeGreekAndSuperscore(this.Title);
          if (!string.Equals(this.Title, str))
            this.search.Add(str);
          this.search.Add(Localization.Localize("MeteorShower"));
        }
        return this.search;
      }
    }

    public override string Comment
    {
      get
      {
        if (this.comment == null)
          this.comment = FormatUtils.FormatDay(this.startDay) + " - " + FormatUtils.FormatDay(this.finishDay);
        return this.comment;
      }
    }

    public override Texture Icon
    {
      get
      {
        // A pixel scale of 2 or more selects the @2x texture. The texture is loaded on every read
        // and is null if the resource is missing or is not a Texture.
        string path = (double) Utils.PixelScale(1) >= 2.0 ? "@2x" : string.Empty;
        return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + path) as Texture;
      }
    }

    /// <summary>
    /// Per-meteor animation state: positions, deltas toward the target, opacity, time and speed.
    /// The class holds fields only.
    /// </summary>
    public class Light
    {
      public Vector3 tailPosition;
      public Vector3 headPosition;
      public Vector3 startPosition;
      public Vector3 finishPosition;
      public Vector3 headToTargetDelta;
      public Vector3 tailToTargetDelta;
      public float alpha;
      public float time;
      public float speed;
    }
  }
}
