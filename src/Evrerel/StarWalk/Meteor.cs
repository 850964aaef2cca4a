/*
 * Models a meteor shower as a sky object with an active day range, a peak day, a speed and a
 * rating, and exposes these through the info interface as display strings looked up by key. Search
 * terms and the date-range comment are built on first access and then cached in inherited fields.
 * The icon is loaded on every access, in a resolution that depends on the screen pixel scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;
using Evrerel.StarWalk;

namespace Evrerel.StarWalk
{
    public class Meteor : SkyObject, IInfoObject
    {
        public float speed { get; set; }
        public int rating { get; set; }
        /// <summary>
        /// Day offsets that Comment adds to January 1 of the current year, so 0 stands for January
        /// 1 itself.
        /// </summary>
        public int startDay { get; set; }
        public int finishDay { get; set; }
        public int peakDay { get; set; }
        public bool visible = false;
        
        /// <summary>
        /// One entry per streak; each holds head, tail, start and finish positions, the deltas
        /// toward a target, and its own alpha, time and speed.
        /// </summary>
        public List<Light> lights;
        
        public class Light 
        {
            public UnityEngine.Vector3 tailPosition;
            public UnityEngine.Vector3 headPosition;
            public UnityEngine.Vector3 startPosition;
            public UnityEngine.Vector3 finishPosition;
            public UnityEngine.Vector3 headToTargetDelta;
            public UnityEngine.Vector3 tailToTargetDelta;
            public float alpha;
            public float time;
            public float speed;
        }
        
        public override float magnitude { get; set; }
        public string constellation { get; set; }
        public override SkyObjectType type { get { return SkyObjectType.MeteorShower; } }
        public override double TargetFov { get { return 45; } }
        
        public string[] GetFactsIdentifiers()
        {
            return new string[] {tag, "Meteors"};
        }
        
        public string GetFiguresKind()
        {
            return "meteor";
        }

        /// <summary>
        /// Unknown keys return null. CONSTELLATION also returns null when constellation is unset,
        /// because its check fails and control falls through to the final return.
        /// </summary>
        public string GetValueForKey(string key)
        {
            if (key == "RA")
            {
                return FormatUtils.HourToString(ra);
            }
            if (key == "DEC")
            {
                return FormatUtils.DegreeToString(dec, true);
            }
            if (key == "VISUAL_MAGNITUDE")
            {
                return magnitude.ToString();
            }
            if (key == "AZM")
            {
                return FormatUtils.DegreeToString(azm, true);
            }
            if (key == "ALT")
            {
                return FormatUtils.DegreeToString(alt, true);
            }
            if (key == "CONSTELLATION" && constellation != null)
            {
                return Localization.Localize("name_" + constellation, "name");    
            }
            if (key == "METEOR_BEGIN")
            {
                return FormatUtils.FormatDay(startDay);
            }
            if (key == "METEOR_END")
            {
                return FormatUtils.FormatDay(finishDay);
            }
            if (key == "METEOR_PEAK")
            {
                return FormatUtils.FormatDay(peakDay);
            }
            if (key == "METEOR_SPEED")
            {
                return FormatUtils.FormatSpeed(speed);
            }
            if (key == "METEOR_RATING")
            {
                // The rating is appended to the localization key, so a rating of 2 looks up
                // "MeteorRating2".
                return Localization.Localize("MeteorRating" + rating);
            }
            return null;
        }

        public string galleryTag { get { return tag; } }
        public bool Allowed3D { get { return false; } }
        public bool AtlasAvailability { get { return false; } }

        public List<string> Missions
        {
            get
            {
                return null;
            }
        }

        public override Texture Icon
        {
            get
            {
                // The "@2x" texture is chosen when the pixel scale is 2 or more. The as-cast
                // yields null if the asset is missing or is not a Texture.
                var iconScale = Utils.PixelScale(1) >= 2f ? "@2x" : string.Empty;
                return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + iconScale) as Texture;
            }
        }
            
        public override IList<string> Search
        {
            get
            {
                if (search == null)
                {
                    search = new List<string>();
                    // When the first hyphen is the second character, the first two characters are
                    // dropped, so a title "X-Name" is searched as "Name". The list is built once
                    // and is not rebuilt if Title later changes.
                    if (Title.IndexOf("-") == 1)
                    {
                        search.Add(Title.Substring(2, Title.Length - 2));
                    }
                    else
                    {
                        search.Add(Title);
                    }
                }
                return search;
            }
        }

        public override string Comment
        {
            get
            {
                if (comment == null)
                {
                    // Produces "d MMMM - d MMMM" from the start of the year that contains
                    // SkyCore.NowJD plus the two day offsets. The result is cached after the first
                    // call.
                    var date = new AstroDate(SkyCore.NowJD, 0f);
                    var thisYear = new AstroDate(date.year, 1, 1);
                    
                    var dayStart = AstroConstants.LocalDate((double)thisYear + startDay).ToString("d MMMM");
                    var dayFinish = AstroConstants.LocalDate((double)thisYear + finishDay).ToString("d MMMM");
                    comment = dayStart + " - " + dayFinish;
                }
                return comment;
            }
        }
    }
}
