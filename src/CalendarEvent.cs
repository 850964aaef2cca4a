/*
 * Holds one sky calendar event (a time span in Julian-date doubles, its sky objects, type, title
 * and description) and builds lists of events from a JSON array. FromJSON walks each dictionary
 * entry, looks up every referenced sky object in SkyCore.objects.map by its type and number, and
 * reads the title and message from an optional "associatedInfo" object. Events are created only
 * through the constructor, and their properties have private setters. PublicTitle and ToString
 * read Objects, which FromJSON leaves null when an entry has no "objects" list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Evrerel;
using Evrerel.Sky;
using Evrerel.StarWalk;

public class CalendarEvent {
    public CalendarEvent(string title, double startDate, double finishDate, IList<SkyObject> objects, EventType type, string description) {
        Title = title;
        StartDate = startDate;
        FinishDate = finishDate;
        Objects = objects;
        Type = type;
        Description = description;
    }

    /// <summary>
    /// Each member's numeric value is what FromJSON casts from the JSON "type" field, so these
    /// values must stay as they are.
    /// </summary>
    public enum EventType {
        CalendarEventCustom = 0,
        CalendarEventRise = 1,
        CalendarEventSet = 2,
        CalendarEventCulmination = 3,
        CalendarEventNewMoon = 4,
        CalendarEventFullMoon = 5,
        CalendarEventIridiumFlare = 6,
        CalendarEventAboveHorizon = 7,
        CalendarEventMeteorShower = 8,
        CalendarEventEquinox = 9,
        CalendarEventSolstice = 10,
        CalendarEventLunarEclipse = 11,
        CalendarEventPartialLunarEclipse = 12,
        CalendarEventPenumbralLunarEclipse = 13,
        CalendarEventAnnularSolarEclipse = 14,
        CalendarEventHybridSolarEclipse = 15,
        CalendarEventTotalSolarEclipse = 16,
        CalendarEventOccultation = 17,
        CalendarEventOpposition = 18,
        CalendarEventClosestApproach = 19,
        CalendarEventPasses = 20,
        CalendarEventConjunction = 21,
        CalendarEventSolarEclipse = 22,
        CalendarEventElongation = 23,
        CalendarEventMoonAtPerigee = 24,
        CalendarEventMoonAtApogee = 25,
        CalendarEventPerihelion = 26,
        CalendarEventFirstQuarterMoon = 27,
        CalendarEventLastQuarterMoon = 28,
        CalendarEventMeteorShowerPeak = 29,
        CalendarEventMoonCloseToPlanet = 30
    }

    public double StartDate { get; private set; }
    public double FinishDate { get; private set; }
    public IList<SkyObject> Objects { get; private set; }
    public EventType Type { get; private set; }
    public string Description { get; private set; }
    public string Title { get; private set; }

    /// <summary>
    /// For AboveHorizon events, or when Title is null or empty, this falls back to the first
    /// object's title, so Objects must hold at least one object in those cases.
    /// </summary>
    public string PublicTitle {
        get {
            return (Type == EventType.CalendarEventAboveHorizon || string.IsNullOrEmpty(Title)
                ? Objects.First().Title
                : Title);
        }
    }

    /// <summary>
    /// Returns null when the JSON is not an array. Any exception, including a failed object
    /// conversion, ends parsing, and the events added so far are returned.
    /// </summary>
    public static List<CalendarEvent> FromJSON(string json) {
        var events = new List<CalendarEvent>();
        try {
            var dict = Json.Deserialize(json) as List<object>;
            if (dict == null) return null;
            // Array items that are not JSON objects are skipped.
            foreach (var entry in dict.OfType<Dictionary<string, object>>()) {
                string title = null;
                var startDate = Convert.ToDouble(entry.GetOrElse("startDate", 0));
                var finishDate = Convert.ToDouble(entry.GetOrElse("finishDate", 0));
                // The integer becomes an EventType by a plain cast, so a number that no member
                // defines still gives an event with that raw value.
                var type = (EventType) Convert.ToInt32(entry.GetOrElse("type", null));
                var objListObj = entry.GetOrElse("objects", null) as List<object>;
                List<SkyObject> objlist = null;
                if (objListObj != null) {
                    objlist = objListObj
                        .OfType<Dictionary<string, object>>()
                        .Select(objJson => {
                            int shortId;
                            int number;
                            try {
                                // Convert.ToInt32 returns 0 for a null argument, so an object with
                                // neither field becomes type 0 and number 0.
                                shortId = Convert.ToInt32(objJson.GetOrElse("type", null));
                                number = Convert.ToInt32(objJson.GetOrElse("number", null));
                            } catch (Exception e) {
                                Console.WriteLine(e);
                                // The rethrow is caught by the outer handler, so one malformed
                                // object ends parsing of this entry and of every entry after it.
                                throw;
                            }
                            var objType = (SkyObjectType) shortId;

                            // Objects of type None are dropped here, and objects with no id match
                            // come back as null from FirstOrDefault; the Where below removes both.
                            if (objType == SkyObjectType.None) {
                                return null;
                            }

                            var objects = SkyCore.objects.map[objType];
                            return objects.FirstOrDefault(x => x.id == number);
                        })
                        .Where(el => el != null)
                        .ToList();
                }
                // Without "associatedInfo", the title and description stay null and PublicTitle
                // falls back to the first object's title.
                var associatedInfo = entry.GetOrElse("associatedInfo", null) as Dictionary<string, object>;
                string message = null;
                if (associatedInfo != null) {
                    title = associatedInfo.GetOrElse("name", null) as string;
                    message = associatedInfo.GetOrElse("message", null) as string;
                }

                events.Add(new CalendarEvent(title, startDate, finishDate, objlist, type, message));
            }
        } catch (Exception) { }
        return events;
    }

    /// <summary>
    /// The doubled braces are literal braces in string.Format. The dates are the Julian dates
    /// converted to UTC by TimeUtils.JDToUTC.
    /// </summary>
    public override string ToString() {
        return string.Format("{{\"type\": \"{0}\", \"objects\": {1}, \"startDate\": {2}, \"finishDate\": {3}}}",
            Type, string.Join(",", Objects.Select(x => x.Title).ToArray()), TimeUtils.JDToUTC(StartDate),
            TimeUtils.JDToUTC(FinishDate));
    }
}
