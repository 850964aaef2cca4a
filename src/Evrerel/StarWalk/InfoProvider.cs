/*
 * Collects what the info panel shows about one sky object and keeps a back stack of the objects
 * the user has opened from it. UpdateData takes the current object from the selection, rebuilds
 * the text, figures, facts, gallery, wiki and mission fields, and then derives availableItems from
 * them. Most of the text comes from localization tables, with server data as a fallback. The view
 * reports opened sections through OnInfoItemOpen, which stores them on the same stack. Static
 * delegates tell listeners when the object or the section changes, and the caption helpers list
 * and order the labelled stars or missions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using Evrerel.Service.Gallery;
using Evrerel.Sky;
using System.Linq;
using Evrerel.MathLib;

namespace Evrerel.StarWalk
{
	public class InfoProvider
	{
		public delegate void OnChangeInfoObjectDelegate(IInfoObject obj);
		public static OnChangeInfoObjectDelegate OnChangeInfoObject;

		public delegate void OnInfoModeChangedDelegate(string infoItem);
		public static OnInfoModeChangedDelegate OnInfoModeChanged = null;

		public delegate void OnSelectObjectDelegate(IInfoObject obj);
		public static OnSelectObjectDelegate OnSelectObject;

		/// <summary>
		/// _iObjects and _infoModes are parallel stacks of equal length. Their top entries are the
		/// object shown now and the section open for it. UpdateData, AddInfoObject and
		/// RemoveInfoObject push and pop both together.
		/// </summary>
		private IInfoObject _iObject;
		List<string> _infoModes = new List<string>();
		List<IInfoObject> _iObjects = new List<IInfoObject>();

		private string labelObjectName;
		private string galleryObjectName;

		private string _infoMode = string.Empty;
		public string InfoMode { get { return _infoMode; } }
	
		public InfoGalleryProvider infoGalleryProvider;
	
		public InfoFigureData figureData;
		
		public List<string> facts = new List<string>();
		
		public List<string> missionTags;
		public string generalInfoBody;
		public string interiorBody;
		public string mythBody;
		public string mythLink;
		public string wikiUrlString;
	
		/// <summary>
		/// The order of this array is the order of availableItems.
		/// </summary>
		string[] totalItems = {"Object", "GenInfo", "Figures", "Myth", "Missions", "Interior", "Atlas", "Gallery", "Wiki"}; 
		/// <summary>
		/// Maps menu keys to localization keys for LocalizeItem. "MenuObject" maps to an empty key.
		/// </summary>
		public Dictionary<string, string> menuItemTags = new Dictionary<string, string>();
		public List<string> availableItems = new List<string>();
	
		InfoView _infoView;
		public InfoView MainInfoView {set{_infoView = value;}}

		private InterfaceScript interfaceScript;
		private InfoCameraScript infoCamera;
		public float infoCameraLastActionTime;
		public bool cameraReady;

		private ConstellationsScript constellations;

		/// <summary>
		/// Created on first access; the constructor is private, so this property is the only way to
		/// get an instance.
		/// </summary>
		static InfoProvider instance;
		public static InfoProvider Instance{
			get{
				if (instance == null)
				{
					instance = new InfoProvider();
				}
				return instance;
			}
		}

		InfoProvider()
		{
			menuItemTags.Add("MenuGenInfo", "InfoAccordionWidget0");
			menuItemTags.Add("MenuGallery", "InfoGallery");
			menuItemTags.Add("MenuWiki", "InfoAccordionWidget4");
			menuItemTags.Add("MenuFigures", "InfoAccordionWidget1");
			
			menuItemTags.Add("MenuMyth", "InfoMyth");
			menuItemTags.Add("MenuInterior", "InfoInterior");
			menuItemTags.Add("MenuAtlas", "InfoAtlas");
			menuItemTags.Add("MenuMissions", "InfoMissions");
			
			menuItemTags.Add("MenuObject", "");
			
			infoGalleryProvider = new InfoGalleryProvider(GalleryProvider.Instance);
		}

		public void Init(InfoView ownerView)
		{
			ownerView.OnInfoItemOpen = OnInfoItemOpen;
		}
	
		/// <summary>
		/// When the stack is empty, the current object is pushed with no open section.
		/// UpdateAvailableItems must run last, because IsInfoItemAvailable reads the fields that
		/// the earlier steps fill.
		/// </summary>
		public void UpdateData(){
			UpdateCurrentObject();
			if (_iObjects.Count == 0)
			{
				_iObjects.Add(_iObject);
				_infoModes.Add(string.Empty);
			}

			UpdateGenInfo();
			UpdateFigures();
			UpdateMyth();
			UpdateWikiLink();
			UpdateFacts();
			UpdateGallery();
			UpdateInterior();
			UpdateMissions();
			UpdateAvailableItems();
		}

		public string Title{get{return _iObject == null ? "Info" : _iObject.Title;}}
		public string Tag{get{return _iObject == null ? "Tag" : _iObject.tag;}}
		public string GalleryTag{get{return _iObject == null ? null : _iObject.galleryTag;}}
		public string AnalyticsTag{get{return _iObject == null ? null : _iObject.AnalyticsTag;}}

		public float Radius
		{
			get
			{
				SolarObject solarObject = _iObject as SolarObject;
				if (solarObject != null)
				{
					return (float)solarObject.baseObject.Radius;
				}
				return 0f;
			}
		}
	
		/// <summary>
		/// Menu keys are first turned into their tags, e.g. "MenuGallery" → "InfoGallery", and then
		/// localized. Any other string is localized unchanged.
		/// </summary>
		public string LocalizeItem(string s)
		{
			if (menuItemTags.ContainsKey(s))
			{
				s = menuItemTags[s];
			}
			
			return Localization.Localize(s);
		}

		/// <summary>
		/// For constellations, Myth and Gallery depend on the constellations unlock. For any
		/// object, Interior, Missions and Atlas stay locked until the planets upgrade is installed.
		/// Every other section is open.
		/// </summary>
		public bool ItemLocked(string s)
		{
			if (_iObject is Constellation)
			{
				if (s == "Myth" || s == "Gallery")
				{
					return !Unlocker.ConstellationsUnlocked();
				}
			}
			if (s == "Interior" || s == "Missions" || s == "Atlas")
			{
				bool planetsUpgradeInstalled = false;
				
				if (StoreProvider.Instance.ItemInstalled("SWStore.PlanetsUpgrade"))
				{
					planetsUpgradeInstalled = true;
				}

				return !planetsUpgradeInstalled;
			}
			return false;
		}
		
		public bool ObjectLocked()
		{
			if (_iObject is Constellation)
			{
				return !Unlocker.ConstellationsUnlocked();
			}
			return false;
		}
		
		public string UnlockText
		{
			get 
			{
				return Localization.Localize(StoreStrings.UnlockString("SWStore.Constellations"), "store");
			}
		}

		public bool Allowed3D { get { return _iObject == null ? false : _iObject.Allowed3D; } }

		public bool FactsAvailable
		{
			get
			{
				// A locked object still counts as having facts, so GetFact can show the unlock
				// offer in their place.
				return facts.Count > 0 || ObjectLocked();
			}
		}

		public bool ShowInfoButton 
		{ 
			get 
			{ 
				// The casts to object make this a reference comparison. It is true only when
				// something is selected and it is not the object already shown.
				return SkyCore.selection.SelectedObject != null && (object)_iObject != (object)SkyCore.selection.SelectedObject && _iObject != null;
			}
		}
      
		public string InfoButtonCaption 
		{ 
			get 
			{	
				// Expects a selection that implements IInfoObject; otherwise the cast or the Title
				// access fails.
				return ((IInfoObject)SkyCore.selection.SelectedObject).Title;
			}
		}

		public IInfoObject NextInfoObject{get { return (IInfoObject)SkyCore.selection.SelectedObject; }}

		public string GetFact()
		{
			string fact = string.Empty;
			
			if (ObjectLocked())
			{
				// The unlock text gets its %price% placeholder replaced with the store price.
				fact = Localization.Localize("UNLOCK_SWStore.Constellations_info_upgrade", "store");
				StoreEntry storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.Constellations");
				fact = fact.Replace("%price%", storeEntry.SellPrice);
				
			}
			else if (facts.Count > 0)
			{
				
				float randomValue = UnityEngine.Random.value;
				
				// Rounds a random value in [0,1] to an index. With 5 facts, 0.3 gives 0.3*4+0.5 =
				// 1.7, which becomes 1, and 1.0 gives 4.5, which becomes 4, so the index stays in
				// range.
				int factIndex = (int)(randomValue * (facts.Count - 1) + 0.5f);
				
				fact = facts[factIndex];
			}
			else
				fact = "FACTS_NOT_AVAILABLE";
			
			return fact;
		}
		
		private void InfoCameraUserAction()
		{
			this.infoCameraLastActionTime = Time.realtimeSinceStartup;
		}

		public bool CameraAnimationProcessing
		{
			// False until UpdateCurrentObject has taken the camera from SkyCore.
			get { return infoCamera != null ? InfoState.IsAnimating : false; }
		}

		public Action ShowPanelOnCameraAnimationDone;

		/// <summary>
		/// Camera events are subscribed only once, guarded by infoCamera being null. _iObject is
		/// taken from the selection only while it is null; after that it changes only through
		/// AddInfoObject and RemoveInfoObject.
		/// </summary>
		private void UpdateCurrentObject()
		{
			if (infoCamera == null)
			{
				infoCamera = SkyCore.infoCamera;
				infoCamera.infoCameraUserAction += InfoCameraUserAction;
				infoCamera.infoCameraZoomedIn += delegate()
				{
					if (ShowPanelOnCameraAnimationDone != null)
					{
						ShowPanelOnCameraAnimationDone();
					}

					Debug.Log("UpdateCurrentObject: "+_infoMode);
					// Substring(4) drops the four-character prefix of the section name, like
					// "Menu" in "MenuGallery". A null or empty _infoMode is passed on as null.
					if (OnInfoModeChanged != null)
					{
						OnInfoModeChanged(string.IsNullOrEmpty(_infoMode)?null:_infoMode.Substring(4));
					}
				};
			}
			if (interfaceScript == null)
			{
				interfaceScript = SkyCore.interfaceScript;
			}

			if (this._iObject == null)
			{
				ISelection selection = SkyCore.selection;
				this._iObject = (IInfoObject)selection.SelectedObject;
			}
		}
	
		/// <summary>
		/// Replaces each %%KEY%% marker with the localized KEY and collects KEY without its last
		/// "_TAG_NAME".Length characters. For "%%RADIUS_TAG_NAME%%", "RADIUS_TAG_NAME" is localized
		/// and "RADIUS" is added. Keys shorter than that suffix make Substring throw.
		/// </summary>
		List<string> TranslateFiguresHTML(ref string htmlString)
		{
			int startPos =0;
			List<string> tags = new List<string>();
			for(;;){
				int start = htmlString.IndexOf("%%", startPos);
				if (start == htmlString.Length || start == -1){
					break;
				}
				int end = htmlString.IndexOf("%%", start + "%%".Length);
				if(end == htmlString.Length || end == -1){
					break;
				}
				
				string tag = htmlString.Substring(start,end - start + "%%".Length);
				string translation = Localization.Localize(tag.Substring("%%".Length, tag.Length - 2 * "%%".Length));
				tags.Add(tag.Substring("%%".Length, tag.Length - 2 * "%%".Length - "_TAG_NAME".Length));
				
				htmlString = htmlString.Replace(tag, translation);
				
				// Scanning resumes after the inserted translation, so the translated text itself
				// is not searched for markers.
				startPos = start + translation.Length;
				
			}
			return tags;
		}
		
		
		
		/// <summary>
		/// Wiki and Gallery match only while Evrerel's reachability reports a network. Otherwise
		/// they fall through to the final false. Atlas dereferences _iObject, so callers must check
		/// it for null first.
		/// </summary>
		private bool IsInfoItemAvailable(string itemIdentifier)
		{
			if (itemIdentifier == "Object")
			{
				return true;
			}
			else if (itemIdentifier == "GenInfo")
			{
				return !string.IsNullOrEmpty(generalInfoBody);
			}
			else if (itemIdentifier == "Figures")
			{
				return !figureData.IsEmpty;
			}
			else if (itemIdentifier == "Myth")
			{
				return !string.IsNullOrEmpty(mythBody);
			}
			else if (itemIdentifier == "Wiki" && Evrerel.Network.Reachability.NetworkReachability != NetworkReachability.NotReachable)
			{
				return Application.internetReachability != NetworkReachability.NotReachable && !string.IsNullOrEmpty(wikiUrlString);
			}
			else if (itemIdentifier == "Gallery" && Evrerel.Network.Reachability.NetworkReachability != NetworkReachability.NotReachable)
			{
				// Uses the synchronous overload, so it counts only media that are already known.
				// Media that arrive later come in through GalleryUpdated.
				return GalleryTag != null && infoGalleryProvider.MediaListByObjectTag(GalleryTag).Count > 0;
			}
			else if (itemIdentifier == "Interior")
			{
				return !string.IsNullOrEmpty(interiorBody);
			}
			else if (itemIdentifier == "Atlas")
			{
				return _iObject.AtlasAvailability;
			}
			else if (itemIdentifier == "Missions")
			{
				return missionTags != null;
			}else{
				return false;
			}
		}
		
		private void UpdateAvailableItems()
		{
			availableItems.Clear();
			
			if (_iObject == null)
			{
				return;
			}
			foreach (string item in totalItems)
			{
				if (IsInfoItemAvailable(item))
				{
					availableItems.Add(item);
				}
			}
		}
		
		/// <summary>
		/// A localized value equal to its key is treated as missing. The link then falls back to
		/// the server object's descriptionURL, which exists only for solar objects that are not
		/// planets.
		/// </summary>
		private void UpdateWikiLink()
		{
			wikiUrlString = string.Empty;
			if (_iObject == null)
			{
				return;
			}

			//try to get wiki from local db
			string wKey = "wiki_" + this._iObject.tag;
			string wLink = Localization.Localize(wKey, "info");

			if (wKey == wLink)
			{
				wLink = UpdateGenWikiLinkForServerObject();
			}

			if (!string.IsNullOrEmpty(wLink) && wKey != wLink)
			{
				wikiUrlString = wLink;
			}
		}

		private string UpdateGenWikiLinkForServerObject()
		{
			if (_iObject as SolarObject == null || (_iObject as SolarObject).type == SkyObjectType.Planet)
			{
				return null;
			}
			EllipticalObject sObject = ObjectsDB.GetElliptical((_iObject as SolarObject).id);

			if (sObject == null)
			{
				return null;
			}

			return sObject.descriptionURL;
		}
			
		/// <summary>
		/// Tries three sources in order: "info_" plus the tag, the server object's info, and
		/// "info_" plus the object type name. The type key is tried only when the server lookup
		/// returns null; an empty string from the server is kept.
		/// </summary>
		private void UpdateGenInfo()
		{
			generalInfoBody = string.Empty;
			if (_iObject == null)
			{
				return;
			}
			//get info for fictive objects
			string iKey = "info_" + this._iObject.tag;
			string iLink = Localization.Localize(iKey, "info");
			if (iKey == iLink || iLink.Length == 0)
			{
				//try to get info for real objects
				iLink = UpdateGenInfoForServerObject();
				if (iLink == null)
				{
					//try to get info for object type
					iKey = "info_" + this._iObject.type.ToString();
					Debug.Log("getnInfoKey: "+iKey);
					iLink = Localization.Localize(iKey, "info");
					if (iKey == iLink || iLink.Length == 0)
					{
						return;
					}
				}
			}
			generalInfoBody = iLink;
		}

		private string UpdateGenInfoForServerObject()
		{
			if (_iObject as SolarObject == null || (_iObject as SolarObject).type == SkyObjectType.Planet)
			{
				return null;
			}
			EllipticalObject sObject = ObjectsDB.GetElliptical((_iObject as SolarObject).id);

			if (sObject == null)
			{
				return null;
			}

			return sObject.info;
		}

		private void UpdateMyth()
		{
			mythBody = string.Empty;
			if (_iObject == null)
			{
				return;
			}
			string mKey = "legend_" + this._iObject.tag;
			string mLink = Localization.Localize(mKey, "info");

			if (mKey == mLink || mLink.Length == 0)
			{
				return;
			}
			else
			{
				// mythLink is written only together with a found myth text, and it becomes empty
				// when no link key is localized.
				string mLinkKey = "legend_link_" + this._iObject.tag;
				string mLinkURL = Localization.Localize(mLinkKey, "info");
				if (mLinkKey == mLinkURL || mLinkURL.Length == 0)
				{
					mLinkURL = string.Empty;
				}
				mythBody = mLink;
				mythLink = mLinkURL;
			}
		}

		private void UpdateFigures()
		{
			if (_iObject == null)
			{
				return;
			}
			string figuresKind = _iObject.GetFiguresKind();
			Debug.Log("UPDATE FIG: "+figuresKind+" "+_iObject.GetType().Name+" "+(_iObject as SkyObject).id);
			string fileName = Path.Combine("Data/Info", figuresKind);
			// Loads the figure asset "Data/Info/<kind>" from Resources, or an empty InfoFigureData
			// when none loads. It is then filled with the object's values in the current unit
			// settings.
			figureData = Resources.Load(fileName) as InfoFigureData ?? new InfoFigureData();
			figureData.UpdateObjectData(_iObject, SkyCore.navigator, States.isImperial, States.isFahrenheit);
		}
	
		/// <summary>
		/// For each identifier, it reads fact_&lt;id&gt;_01, fact_&lt;id&gt;_02 and so on, stopping
		/// at the first key that localizes to itself. For "Moon" with two facts, it reads
		/// fact_Moon_01 and fact_Moon_02, then stops at fact_Moon_03.
		/// </summary>
		private void UpdateFacts()
		{
			facts.Clear();
			if (_iObject == null)
			{
				return;
			}
			string[] keyIDs = _iObject.GetFactsIdentifiers();
			foreach (string keyID in keyIDs)
			{
				int counter = 1;
				while (true)
				{
					string key = string.Format("fact_{0}_{1:00}", keyID, counter);
					string value = Localization.Localize(key, "facts");

					if (key == value)
					{
						break;
					}

					facts.Add(value);
					counter++;
				}
			}
		}
	
		/// <summary>
		/// Callback from the gallery lookup. It recomputes the sections so Gallery can appear once
		/// media arrive, then lets the view rebuild its gallery.
		/// </summary>
		private void GalleryUpdated(List<string> mediaList)
		{
			UpdateAvailableItems();
			if (_infoView != null)
			{
				_infoView.PopulateGallery();
			}
		}

		private void UpdateGallery()
		{
			if (_iObject == null)
			{
				return;
			}
			string tag = _iObject.galleryTag;
			if (string.IsNullOrEmpty(tag))
			{
				return;
			}

			infoGalleryProvider.MediaListByObjectTag(tag, GalleryUpdated);
		}

		private void UpdateInterior()
		{
			interiorBody = string.Empty;
			if (_iObject == null)
			{
				return;
			}
			string mKey = "interior_" + this._iObject.tag;
			string mLink = Localization.Localize(mKey, "info");
			
			if (mKey == mLink || mLink.Length == 0)
			{
				return;
			}
			interiorBody = mLink;
		}
		
		private void UpdateMissions()
		{
			missionTags = null;
			if (_iObject == null)
			{
				return;
			}
			missionTags = _iObject.Missions;
		}

		/// <summary>
		/// Pops the top object and its section. On an empty stack, List.RemoveAt throws. When
		/// nothing is left, it clears the current object and section and returns false; otherwise
		/// it restores the previous object and section and notifies listeners.
		/// </summary>
		public bool RemoveInfoObject()
		{
			this._iObjects.RemoveAt(this._iObjects.Count - 1);
			this._infoModes.RemoveAt(this._infoModes.Count - 1);
			if (_iObjects.Count == 0)
			{
				Debug.Log("_IObject set to NULL");
				this._iObject = null;
				this._infoMode = null;
				return false;
			}
			IInfoObject iObj = this._iObjects[this._iObjects.Count - 1];
			Debug.Log("Change infoObject to " + iObj.Title);
			this._iObject = iObj;
			this._infoMode = this._infoModes[this._infoModes.Count - 1];
			if (OnChangeInfoObject != null)
			{
				OnChangeInfoObject(iObj);
			}
			return true;
		}

		/// <summary>
		/// Pushes the selected object with no open section and makes it current. The fields stay
		/// those of the previous object until UpdateData runs.
		/// </summary>
		public void AddInfoObject()
		{
			IInfoObject listObj = this.NextInfoObject;
			Debug.Log("Change infoObject to " + listObj.Title);
			this._iObjects.Add(listObj);
			this._infoModes.Add(string.Empty);
			this._iObject = listObj;
			if (OnChangeInfoObject != null)
			{
				OnChangeInfoObject(listObj);
			}
		}

		/// <summary>
		/// Ignored until UpdateData has seeded the stack. The section is stored on the top of the
		/// stack. Listeners get the name without its first four characters, e.g. "MenuMyth" →
		/// "Myth", so a non-null name needs at least four characters.
		/// </summary>
		private void OnInfoItemOpen(string infoItem)
		{
			if (_infoModes.Count == 0)
			{
				return;
			}
			Debug.Log("InfoProvider OnInfoItemOpen "+infoItem);
			this._infoMode = infoItem;
			this._infoModes[this._infoModes.Count - 1] = this._infoMode;
			if (infoItem != null)
			{
				infoItem = infoItem.Substring(4);
			}
			if (OnInfoModeChanged != null)
			{
				OnInfoModeChanged(infoItem);
			}
		}

		/// <summary>
		/// Constellations lead to the constellations store item, and every other object leads to
		/// the planets upgrade.
		/// </summary>
		public void OpenStore()
		{
			string storeTag = string.Empty;

			//determine what to show
			if (_iObject is Constellation)
			{
				storeTag = "SWStore.Constellations";
			}
			else
			{
				storeTag = "SWStore.PlanetsUpgrade";
			}

			if (!string.IsNullOrEmpty(storeTag))
			{
				interfaceScript.OpenStoreFromInfo(storeTag);
			}
		}

		public void AtlasItemSelected(Evrerel.Sky.Atlas.FeatureData item)
		{
			Debug.Log(item.name+" "+item.lon+" "+item.lat+" "+item.drawSize);
			// The zoom is a quarter of the feature's draw size, so a drawSize of 40 gives 10.
			infoCamera.SetRotationAndZoom(item.lon, item.lat, item.drawSize * 0.25f);
		}

		public void MissionItemSelected(string itemTag)
		{
			Debug.Log("Missionitem selected: "+itemTag);
			SkyCore.objects.map[SkyObjectType.Mission].ForEach(
				delegate(SkyObject obj) 
				{ 
					if (itemTag == obj.tag)
					{
						SkyCore.selection.SelectedObject = null;
						// The selection is cleared first, so the assignment always starts from no
						// selection. If several missions share the tag, each is selected in turn
						// and the last one stays selected.
						SkyCore.selection.SelectedObject = obj;
						if (OnSelectObject != null)
						{
							OnSelectObject(obj as SolarObject);
						}
					}
				}
			);
		}

		/// <summary>
		/// Returns null while no section is open. For a solar object with missions, it returns
		/// every mission that has a game object in the solar system, whichever tags it has. For a
		/// constellation with captions on, it returns the stars of its star graph; otherwise it
		/// returns null.
		/// </summary>
		public List<SkyObject> GetCaptionedObjects()
		{
			List<SkyObject> res = null;
			if (string.IsNullOrEmpty(_infoMode))
			{
				Debug.Log("InfoMode is null or empty");
				return res;
			}
			SolarObject solarObject = _iObject as SolarObject;
			if (solarObject != null && missionTags != null && missionTags.Count > 0)
			{
				res = new List<SkyObject>();
				SkyCore.objects.map[SkyObjectType.Mission].ForEach(
					delegate(SkyObject obj)
					{
						if (SkyCore.solar.gameObjects.Exists(x=>x.solarObject == obj))
						{
							res.Add(obj);
						}
					}
				);
				return res;
			}

			if (constellations == null)
			{
				// The scene object named "Constellations" is looked up once and cached for the
				// caption helpers.
				constellations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
			}
			Constellation constellationObject = _iObject as Constellation;
			if (constellationObject != null && States.isCaptions)
			{
				StarGraph sg = constellations.ConstellationStarGraph(constellationObject);
				if (sg == null)
				{
					return null;
				}
				return sg.GetStars().Cast<SkyObject>().ToList<SkyObject>();
			}

			Debug.Log("GetCaptionedObjects returns null");
			return null;
		}

		public Vector3D GetCaptionedObjectDirection(SkyObject obj)
		{
			Constellation constellationObject = _iObject as Constellation;
			if (constellationObject != null)
			{
				if (constellations == null)
				{
					constellations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
				}
				if (constellations != null)
				{
					StarGraph sg = constellations.ConstellationStarGraph(constellationObject);
					if (sg == null)
					{
						return Vector3D.zero;
					}
					else
					{
						// have to return relative position.
						return sg.GetStarPos((Star)obj) - SkyCore.skyViewer.Position + SkyCore.NavigatorPosition;
					}
				}
			}

			SolarObject solarObject = _iObject as SolarObject;
			if (solarObject != null && missionTags != null && missionTags.Count > 0)
			{
				return obj.GetDirection(SkyCore.skyViewer);
			}

			return Vector3D.zero;
		}

		/// <summary>
		/// Comparer for List.Sort that puts closer objects first. It compares squared distances,
		/// which keeps the same order without square roots. For constellations, the star-graph
		/// positions replace the objects' own positions.
		/// </summary>
		public int IsCloserCaptionedObject(SkyObject obj1, SkyObject obj2)
		{
			Vector3D d1 = obj1.position;
			Vector3D d2 = obj2.position;

			Constellation constellationObject = _iObject as Constellation;
			if (constellationObject != null)
			{
				if (constellations == null)
				{
					constellations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
				}
				if (constellations != null)
				{
					StarGraph sg = constellations.ConstellationStarGraph(constellationObject);
					if (sg != null)
					{
						d1 = sg.GetStarPos((Star)obj1);
						d2 = sg.GetStarPos((Star)obj2);
					}
				}
			}

			double len1 = (d1 - SkyCore.skyViewer.Position + SkyCore.NavigatorPosition).sqrMagnitude;
			double len2 = (d2 - SkyCore.skyViewer.Position + SkyCore.NavigatorPosition).sqrMagnitude;

			if (len1 == len2)
			{
				return 0;
			}
			else if (len1 < len2)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		public bool IsMarsOrMission
		{
			get {
				// Reads _iObject.tag directly, so an info object must be set before this is
				// called.
				return _iObject.tag == "Mars" || _iObject as MissionSolarObject != null; 
			}
		}


	}

}
