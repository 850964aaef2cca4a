/*
 * Keeps image ids for sky objects and calendar event types by downloading two JSON lists into
 * local cache files and parsing them into lookup tables, and passes calendar text from a third
 * cached download on request. The constructor starts both downloads and parses whatever is already
 * cached; each finished download triggers another parse, and each successful parse raises
 * OnDataUpdated. GetId then looks up an event's image through these tables, falling back from
 * event type to first object to a fixed default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using Evrerel.Network;
using Evrerel.Sky;
using Random = UnityEngine.Random;

namespace Evrerel {
    public class SkyTonightProvider {
        private const string CouchServerUrl = "http://gallery.example/";
        private const string SkyTonightObjectsFolderName = "skytonight";

        private const string CloudfrontServerUrl = "https://cdn.example/";
        private const string EventTypesServerFileName = "eventTypes.txt";
        private const string EventTypesServerFileVersion = "v2";
        private const string EventsServerFileName = "events.txt";

        /// <summary>
        /// Cache files in the persistent data folder; downloads write to these paths and the parse
        /// methods and RequestEvents read from them.
        /// </summary>
        private static readonly string SkyTonightObjectsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "SkyTonightImages.json");
        private static readonly string EventTypesFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "EventTypes.json");
        private static readonly string EventsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "Events.json");

        /// <summary>
        /// Image ids grouped by object type, then keyed by the object name taken from each row's
        /// description. An inner table is created only together with its first entry, so it is
        /// never empty.
        /// </summary>
        private readonly Dictionary<SkyObjectType, Dictionary<string, string>> _objectsImageIds = new Dictionary<SkyObjectType, Dictionary<string, string>>();
        /// <summary>
        /// Image names per event type, built from the event-types list.
        /// </summary>
        private readonly Dictionary<CalendarEvent.EventType, string> _eventTypesImageIds = new Dictionary<CalendarEvent.EventType, string>();

        public event Action OnDataUpdated;

        /// <summary>
        /// Each parse runs straight after its download is started, so a file cached by an earlier
        /// run is loaded without waiting for the server. A COMPLETE download parses the file again.
        /// </summary>
        public SkyTonightProvider() {
            UpdateObjectsData();
            ParseObjectsData();

            UpdateEventTypesData();
            ParseEventTypesData();
        }

        /// <summary>
        /// Event types and events share the same version folder on the server.
        /// </summary>
        private static string ObjectsRequestUrl { get { return string.Format("{0}-/folders/{1}?include_docs=true", CouchServerUrl, SkyTonightObjectsFolderName); } }
        private static string EventTypesRequestUrl { get { return string.Format("{0}calendars/StarWalk2/{1}/{2}", CloudfrontServerUrl, EventTypesServerFileVersion, EventTypesServerFileName); } }
        private static string EventsRequestUrl { get { return string.Format("{0}calendars/StarWalk2/{1}/{2}", CloudfrontServerUrl, EventTypesServerFileVersion, EventsServerFileName); } }

        /// <summary>
        /// Hands the calendar text to eventsLoaded once the download ends, the cached copy when the
        /// server cannot be reached; nothing when there is neither.
        /// </summary>
        public void RequestEvents(Action<string> eventsLoaded) {
            DownloadFile.LoadWithEtag(new Uri(EventsRequestUrl), EventsFilePath, delegate(DownloadFile.DownloadStatus status) {
                if (File.Exists(EventsFilePath))
                    eventsLoaded(File.ReadAllText(EventsFilePath));
            });
        }

        private void UpdateObjectsData() {
            DownloadFile.LoadWithEtag(new Uri(ObjectsRequestUrl), SkyTonightObjectsFilePath, delegate(DownloadFile.DownloadStatus status) {
                if (status == DownloadFile.DownloadStatus.COMPLETE)
                    ParseObjectsData();
            });
        }

        private void UpdateEventTypesData() {
            DownloadFile.LoadWithEtag(new Uri(EventTypesRequestUrl), EventTypesFilePath, delegate(DownloadFile.DownloadStatus status) {
                if (status == DownloadFile.DownloadStatus.COMPLETE)
                    ParseEventTypesData();
            });
        }

        /// <summary>
        /// Entries are only added or overwritten, never removed, so ids from an earlier parse stay
        /// until a later row replaces them. A missing "rows" key or a file that is not a JSON
        /// object ends in the catch below, which logs and does not raise OnDataUpdated.
        /// </summary>
        private void ParseObjectsData() {
            try {
                if (!File.Exists(SkyTonightObjectsFilePath))
                    return;

                var data = Json.Deserialize(File.ReadAllText(SkyTonightObjectsFilePath)) as Dictionary<string, object>;
                foreach (Dictionary<string, object> row in (data["rows"] as List<object>).OfType<Dictionary<string, object>>()) {
                    // Only rows that carry both doc and doc.data are used.
                    var doc = row.GetOrElse("doc", null) as Dictionary<string, object>;
                    if (doc != null)
                        doc = doc.GetOrElse("data", null) as Dictionary<string, object>;
                    if (doc == null)
                        continue;

                    var imageName = doc.GetOrElse("name", null) as string;
                    var objectName = doc.GetOrElse("description", null) as string;
                    if (string.IsNullOrEmpty(imageName) || string.IsNullOrEmpty(objectName))
                        continue;

                    // The prefix of the image name selects the category. Names with any other
                    // prefix are ignored.
                    SkyObjectType objectType;
                    if (imageName.StartsWith("Constellation"))
                        objectType = SkyObjectType.Constellation;
                    else if (imageName.StartsWith("Star"))
                        objectType = SkyObjectType.Star;
                    else if (imageName.StartsWith("Planet"))
                        objectType = SkyObjectType.Planet;
                    else if (imageName.StartsWith("MeteorShower"))
                        objectType = SkyObjectType.MeteorShower;
                    else
                        continue;

                    // For example, an image named "Planet…" with description "Mars" stores the
                    // row's id under [Planet]["Mars"]. A later row with the same type and
                    // description overwrites it.
                    if (_objectsImageIds.ContainsKey(objectType))
                        _objectsImageIds[objectType][objectName] = row["id"] as string;
                    else
                        _objectsImageIds.Add(objectType, new Dictionary<string, string> {{objectName, row["id"] as string}});
                }

                OnDataUpdated.Raise();
            } catch (Exception e) {
                UnityEngine.Debug.LogError("Unable to parse " + SkyTonightObjectsFilePath + ": " + e.Message);
            }
        }

        private void ParseEventTypesData() {
            try {
                if (!File.Exists(EventTypesFilePath))
                    return;

                var data = Json.Deserialize(File.ReadAllText(EventTypesFilePath)) as Dictionary<string, object>;
                foreach (Dictionary<string, object> row in (data["rows"] as List<object>).OfType<Dictionary<string, object>>()) {
                    var doc = row.GetOrElse("doc", null) as Dictionary<string, object>;
                    if (doc != null)
                        doc = doc.GetOrElse("data", null) as Dictionary<string, object>;
                    if (doc == null)
                        continue;

                    var eventName = doc.GetOrElse("name", null) as string;
                    var mediaName = doc.GetOrElse("media", null) as string;
                    if (string.IsNullOrEmpty(eventName) || string.IsNullOrEmpty(mediaName))
                        continue;

                    CalendarEvent.EventType eventType;
                    // Names map to enum members by dropping spaces and adding the "CalendarEvent"
                    // prefix, without regard to case. "Greatest Elongation" is special-cased
                    // because this rule would give "CalendarEventGreatestElongation", not
                    // CalendarEventElongation. When no member matches, Enum.Parse throws and the
                    // row is skipped.
                    try {
                        if (eventName == "Greatest Elongation")
                            eventType = CalendarEvent.EventType.CalendarEventElongation;
                        else
                            eventType = (CalendarEvent.EventType) Enum.Parse(typeof (CalendarEvent.EventType), "CalendarEvent" + eventName.Replace(" ", string.Empty), true);
                    } catch (Exception) {
                        continue;
                    }
                    // For example, media "eclipse.png" is stored as "medium_2_eclipse.png".
                    _eventTypesImageIds[eventType] = "medium_2_" + mediaName;
                }

                OnDataUpdated.Raise();
            } catch (Exception e) {
                UnityEngine.Debug.LogError("Unable to parse " + EventTypesFilePath + ": " + e.Message);
            }
        }

        /// <summary>
        /// The event type's image takes priority. Otherwise the first object of the event is tried,
        /// and "no_image" is returned when neither lookup finds an id.
        /// </summary>
        public string GetId(CalendarEvent _event) {
            return GetEventImageId(_event.Type) ?? GetObjectId(_event.Objects[0]) ?? "no_image";
        }

        private string GetEventImageId(CalendarEvent.EventType eventType) {
            return _eventTypesImageIds.GetOrElse(eventType, null);
        }

        private string GetObjectId(SkyObject skyObject) {
            Dictionary<string, string> namedImages = _objectsImageIds.GetOrElse(skyObject.type, null);
            if (namedImages == null)
                return null;

            // Each object type uses a different key. Constellations use the Latin name without
            // spaces, to match how the description names are stored. Planets use their name. Stars
            // use the first letter of the spectral type, so "G2V" looks up "G".
            switch (skyObject.type) {
                case SkyObjectType.Constellation:
                    return namedImages.GetOrElse(((Constellation)skyObject).latinName.Replace(" ", string.Empty), null);
                case SkyObjectType.Planet:
                    return namedImages.GetOrElse(skyObject.name, null);
                case SkyObjectType.MeteorShower:
                    // There is no per-name entry for meteor showers, so one of the stored images
                    // is chosen from the name's hash. For example, with 3 images a hash of -7
                    // gives -7 % 3 = -1, and Abs makes that 1, the second value. The table is
                    // never empty, so the modulo is defined.
                    return namedImages.Values.ElementAt(Math.Abs(skyObject.name.GetHashCode() % namedImages.Values.Count));
                case SkyObjectType.Star:
                    return namedImages.GetOrElse(((Star)skyObject).spectralType.Substring(0, 1), null);
                default:
                    return null;
            }
        }
    }
}
