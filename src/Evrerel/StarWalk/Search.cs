/*
 * Builds the Solar System search tab from sky objects wrapped in search items, arranged as a top
 * section with nested child tabs. Each item reads its name, title, icon and comment from the
 * wrapped object on first access. LoadImpl lists the major bodies in a fixed order and gives every
 * body with moons or missions its own child tab. It then adds group entries for meteor showers,
 * dwarfs, asteroids, comets and missions, each with a child tab that LoadType fills. Finally
 * LoadChildren files moons and missions under their parent's tab. The constructor subscribes to
 * the solar-objects update event, which refills the dwarf, asteroid and comet tabs and refreshes
 * search results.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Sky;
using System.Linq;
using System;
using Evrerel.Interface;

namespace Evrerel.StarWalk {

	/// <summary>
	/// Each overridden getter stores the wrapped object's value in the base field on first read, so
	/// a value set explicitly beforehand takes precedence.
	/// </summary>
	internal class StarWalkSearchItem : SearchItem {
		public StarWalkSearchItem(SkyObject objArg, bool isAccessible, bool isSelectable, bool isSearchable)
		{
			SkyObject = objArg;
			this.isAccessible = isAccessible;
			this.isSelectable = isSelectable;
			this.isSearchable = isSearchable;
			IList<string> tags;
			// Search texts come from the object's tags when it has any; otherwise they stay unset
			// until the displayName setter supplies one.
			if ((tags = SkyObject != null? SkyObject.Search : null) != null) {
				this.searchTexts = tags;
			}
		}

		public SkyObject SkyObject { get; private set; }

		/// <summary>
		/// Ranked from a fixed type table, from Planet at 10 down to Star at 2, for example a comet
		/// gives 8 and an unlisted type gives 0. Assignments are ignored.
		/// </summary>
		public override int Priority {
			get {
				int prio;
				if (_skyObjectTypesPriority.TryGetValue(SkyObject.type, out prio)) {
					return prio;
				}
				return 0;
			}
			set {
			}
		}

		public override string comment {
			get {
				if (base.comment == null)
				{
					base.comment = SkyObject.Comment;
				}
				return base.comment;
			}
			set {
				base.comment = value;
			}
		}

		public override string displayName {
			get {
				if (base.displayName == null)
				{
					// Satellites get a localized name built from their name and id instead of
					// Title.
					if (SkyObject is Satellite) {
						base.displayName = Satellite.GetLocalizedName(SkyObject.name, SkyObject.id);
					} else {
						base.displayName = SkyObject.Title;
					}
				}
				return base.displayName;
			}
			set {
				base.displayName = value;
				// Only fills search texts when none exist, so tags taken in the constructor are
				// kept; group items end up searchable by their localized display name.
				if (searchTexts == null) {
					searchTexts = new List<string>();
					searchTexts.Add(value);
				}
			}
		}

		public override Texture itemImage {
			get {
				if (base.itemImage == null && SkyObject != null)
				{
					base.itemImage = SkyObject.Icon;
				}
				return base.itemImage;
			}
			set {
				base.itemImage = value;
			}
		}

		public override string name {
			get {
				if (base.name == null && SkyObject != null)
				{
					base.name = SkyObject.name;
				}
				return base.name;
			}
			set {
				base.name = value;
			}
		}

		public override object optionalParam {
			get {
				if (base.optionalParam == null) {
					// Assigns through the property setter, so the wrapped SkyObject becomes the
					// stored parameter.
					optionalParam = SkyObject;
				}
				return base.optionalParam;
			}
			set {
				base.optionalParam = value;
			}
		}

		private static readonly Dictionary<SkyObjectType, int> _skyObjectTypesPriority = new Dictionary<SkyObjectType, int>(){
			{ SkyObjectType.Planet, 10 },
			{ SkyObjectType.Dwarf, 9},
			{ SkyObjectType.Comet, 8},
			{ SkyObjectType.Asteroid, 7},
			{ SkyObjectType.Constellation, 6},
			{ SkyObjectType.Satellite, 5},
			{ SkyObjectType.Mission, 4},
			{ SkyObjectType.MeteorShower, 3},
			{ SkyObjectType.Star, 2}
		};
	}

	public class SolarSystemSearchTab : StarWalkSearchTab {

		private Dictionary<SkyObjectType, SearchTab> _children;
		private Dictionary<string, SearchSection> _nameToSection;

		public SolarSystemSearchTab(StarWalkSearchProvider provider) : base(provider, "SOLAR", true) {
			_children = new Dictionary<SkyObjectType, SearchTab>();
			SkyCore.objects.SolarObjectsUpdate += UpdateSolarObjects;
		}

		public override IEnumerable<string> StoreIds {
			get {
				return new string[] { "SWStore.ExtSS", "SWStore.PlanetsUpgrade" };
			}
		}

		protected override bool LoadImpl ()
		{
			base.LoadImpl ();

			SearchSection solarersSection = AddSection(null);

			// Fixed display order for the top section; SkyObjectByTag resolves each tag, and a tag
			// the sky's database does not hold (the ninth planet) is left out.
			string[] sorted = new string[] { "Sun", "Mercury", "Venus", "Moon", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune", "Ninth" };

			var planets = sorted.Select(x => SkyCore.objects.SkyObjectByTag(x)).Where(x => x != null);

			// A body has moons when some moon's parent, evaluated at the current Julian date,
			// carries the body's name.
			Func<SkyObject, bool> HasMoons = x => (SkyCore.objects.solarObjects.Any(y => y.IsMoon && x.name.Equals(y.baseObject.ParentName(TimeManager.Instance.JD))));
			Func<SkyObject, bool> HasMissions = x => x is IInfoObject && (x as IInfoObject).Missions != null && (x as IInfoObject).Missions.Count > 0;

			var itemsToHaveTabSearch = planets.Where(x => HasMissions(x) || HasMoons(x));

			var searchItems = Provider.GetOrCreateItems(planets);
			var itemsCreated = Provider.GetOrCreateItems(itemsToHaveTabSearch);
			// Keyed by item name, so names must be unique or ToDictionary throws; each value is
			// the first section of the body's new child tab.
			_nameToSection = itemsCreated.ToDictionary(x => x.name, x => x.AddChildren(new SearchTab(x.displayName, false), this).AddSection(null));

			solarersSection.AddItems(searchItems);

			var groups = new Dictionary<SkyObjectType, string>() {
				{SkyObjectType.MeteorShower, "meteors"},
				{SkyObjectType.Dwarf, "dwarfs"},
				{SkyObjectType.Asteroid, "asteroids"},
				{SkyObjectType.Comet, "comets"},
				{SkyObjectType.Mission, "missions"},
			};

			foreach (var pair in groups) {
				var type = pair.Key;
				var group = new SearchObjectGroup(pair.Value, type);
				// Group entries are accessible and searchable but not selectable.
				var item = new StarWalkSearchItem(group, true, false, true);
				Provider.AddToSearchableItems(item);
				item.displayName = Localization.Localize(group.Title);
				solarersSection.AddItem(item);
				var tab = item.AddChildren(new SearchTab(item.displayName, false), this);
				tab.AddSection(null);
				_children[type] = tab;
				// Must follow the _children assignment, because LoadType finds the tab to fill
				// there.
				LoadType(type);
			}
			// Relies on _nameToSection being built above.
			LoadChildren();
			return true;
		}

		private void LoadChildren() {
			// Solar objects sorted by name, followed by missions sorted by name; an object is
			// added only when its current parent has a child tab, and all others are skipped.
			var concated = SkyCore.objects.solarObjects.OrderBy(x => x.name).Concat(SkyCore.objects.map[SkyObjectType.Mission].OfType<SolarObject>().OrderBy(x => x.name));
			foreach (var obj in concated) {
				var parent = obj.baseObject.ParentName(TimeManager.Instance.JD);
				SearchSection section;
				if (parent != null && _nameToSection.TryGetValue(parent, out section)) {
					section.AddItem(Provider.GetOrCreateItem(obj));
				}
			}
		}

		/// <summary>
		/// Only dwarfs, asteroids and comets are reloaded on update; results are refreshed before
		/// OnLoaded is raised.
		/// </summary>
		private void UpdateSolarObjects(object sender) {

			LoadType(SkyObjectType.Dwarf);
			LoadType(SkyObjectType.Asteroid);
			LoadType(SkyObjectType.Comet);
			Provider.SearchResults.UpdateResults();
			OnLoaded();
		}

		private void LoadType(SkyObjectType type) {
			SearchTab tab;
			if (_children.TryGetValue(type, out tab)) {
				// Clearing the first section first makes each reload replace the list instead of
				// appending to it.
				tab[0].Clear();
				var items = new List<SkyObject>(SkyCore.objects.map[type]);
				// Pluto is appended to the dwarf list and given its own child tab that holds
				// Charon.
				if (type == SkyObjectType.Dwarf) {
					var pluto = SkyCore.objects.SolarObjectByTag("Pluto");
					items = new List<SkyObject>(items) { pluto };
					var plutoSI = Provider.GetOrCreateItem(pluto);
					var charonSec = plutoSI.AddChildren(new SearchTab(plutoSI.displayName, false), tab).AddSection(null);
					charonSec.AddItem(Provider.GetOrCreateItem(SkyCore.objects.SolarObjectByTag("Charon")));
				}

				// Missions and UFO objects are merged and sorted together by Title.
				if (type == SkyObjectType.Mission) {
					if (SkyCore.objects.map[SkyObjectType.UFO] != null) {
						items.AddRange(SkyCore.objects.map[SkyObjectType.UFO]);
					}
					items.Sort((x, y) => x.Title.CompareTo(y.Title));
				}
				this.AddItems(tab[0], items);
			}
		}
	}
}
