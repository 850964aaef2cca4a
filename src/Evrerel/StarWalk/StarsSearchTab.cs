/*
 * Lists every star in one section, ordered by the selected sorting mode, and sets the global star
 * comment type so each entry's comment shows the sort key. The modes offered through SortingTypes
 * are alphabetical, brightness, distance and radius, and currentSortingMode indexes into that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk {
	
	public class StarsSearchTab : StarWalkSearchTab {

		private static readonly string SORT_ALPHABETICAL = "SORT_ALPHABETICAL";
		private static readonly string SORT_RADIUS = "SORT_RADIUS";
		private static readonly string SORT_BRIGHTNESS = "SORT_BRIGHTNESS";
		private static readonly string SORT_DISTANCE = "SORT_DISTANCE";
		/// <summary>
		/// Array order defines the mode index: 0 alphabetical, 1 brightness, 2 distance, 3 radius.
		/// </summary>
		private static readonly string[] _sortingTypes = new string[] { SORT_ALPHABETICAL, SORT_BRIGHTNESS, SORT_DISTANCE, SORT_RADIUS};


		private Func<SkyObject, string> alphComp = x => x.Title;

		/// <summary>
		/// Negated so that ascending OrderBy lists the largest value first; the cast assumes every
		/// item is a Star.
		/// </summary>
		private Func<SkyObject, float> tempComp = x => -(x as Star).Temperature;

		private Func<SkyObject, float> radiusComp = x => -(x as Star).Radius;

		/// <summary>
		/// Ascending magnitude puts the brightest stars first.
		/// </summary>
		private Func<SkyObject, float> brightnessComp = x => (x as Star).magnitude;

		/// <summary>
		/// A zero distance is mapped to the maximum float so such stars sort last.
		/// </summary>
		private Func<SkyObject, float> distanceComp = x => { var star = (x as Star); return  star.distance == 0f? float.MaxValue: star.distance; };

		private Func<SkyObject, float> aboveHorizonComp = x => (float)-SkyUtils.Altitude(x.position, SkyCore.navigator.Up());

		public StarsSearchTab(StarWalkSearchProvider provider) : base(provider, "STARS", true) {

		}

		protected override bool LoadImpl ()
		{
			base.LoadImpl();
			IEnumerable<SkyObject> items = SkyCore.objects.map[SkyObjectType.Star];
			// An out-of-range index leaves the map order and the current comment type unchanged.
			if (currentSortingMode >= 0 && currentSortingMode < _sortingTypes.Length)
			{
				// Alphabetical mode applies no sort and keeps the map's own order.
				if(_sortingTypes[currentSortingMode] == SORT_ALPHABETICAL) {
					Star.CurrentCommentType = Star.CommentType.Default;
				} else if(_sortingTypes[currentSortingMode] == SORT_RADIUS) {
					items = items.OrderBy(radiusComp);
					Star.CurrentCommentType = Star.CommentType.Radius;
				} else if (_sortingTypes[currentSortingMode] == "Temperature") {
					items = items.OrderBy(tempComp);
				} else if (_sortingTypes[currentSortingMode] == "AboveHorizon") {
					items = items.OrderBy(aboveHorizonComp);
				} else if (_sortingTypes[currentSortingMode] == SORT_DISTANCE) {
					items = items.OrderBy(distanceComp);
					Star.CurrentCommentType = Star.CommentType.Distance;
				} else if (_sortingTypes[currentSortingMode] == SORT_BRIGHTNESS) {
					items = items.OrderBy(brightnessComp);
					Star.CurrentCommentType = Star.CommentType.Brightness;
				} else {
					Star.CurrentCommentType = Star.CommentType.Default;
				}
			}
			// Runs after the comment type is chosen so star items rebuild their comments for it.
			Provider.ResetComments(SkyObjectType.Star);
			AddItems(AddSection(null), items);
			
			return true;
		}

		public override IEnumerable<string> SortingTypes {
			get {
				return _sortingTypes;
			}
		}
		
	}
}
