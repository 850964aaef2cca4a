/*
 * Shows the description panel for a store entry: a looping preview video, or failing that a still
 * frame, on the item image, plus the text and remove button that subclasses fill in. LoadMovie
 * makes a per-view copy of a material and points either a VideoPlayer's prepared texture or a
 * loaded PNG frame into it. DestroyMovie undoes that and runs on disable, together with
 * ResetStoreEntryDelegates(null, null), which subclasses override to swap the current entry and
 * its event hooks. LoadMovie, FormatString, OnRemoveClick and UpdateRemove all read _se, so a
 * subclass must assign it before calling them.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace Evrerel.Interface
{
	public class StoreDescriptionViewBase : Control
	{
		VideoPlayer movieTexture = null;
		Material movieMaterial = null;

		[SerializeField]
		protected Sprite itemImage = null;

		[SerializeField]
		protected SpriteText itemDescription = null;

		[SerializeField]
		protected SpriteText buyBundleMessage = null;

		[SerializeField]
		protected Sprite skeletonBackground = null;

		protected StoreEntry _se = null;
		protected StoreEntry _se_secondary = null;
		protected Button removeButton;
		/// <summary>
		/// Null when no entry is loaded, so callers can compare IDs without checking the entry
		/// first.
		/// </summary>
		public string CurrentStoreEntryID { get { return _se == null ? null : _se.inappID; } }

		public override void Awake()
		{
			base.Awake();
			// Serialized references win, and only missing ones are looked up by child name, so a
			// prefab can either wire them or rely on the names.
			if(itemDescription == null) 
				itemDescription = GetChild<SpriteText>("ItemDescription");
			if(buyBundleMessage == null) 
				buyBundleMessage = GetChild<SpriteText>("BuyBundleMessage");
			if(skeletonBackground == null)
				skeletonBackground = GetChild<Sprite>("SkeletonBackground");
		}

		public void LoadMovie()
		{
			// A material left from an earlier load means a player may still be attached;
			// DestroyMovie removes both, so each load starts from nothing.
			if(movieMaterial != null)
			{
				DestroyMovie();
			}

			// Example: VideoTag "intro" gives streamingAssetsPath/Video/intro.mp4.
			var movieName = Path.Combine("Video", _se.VideoTag + ".mp4");
			movieName = Path.Combine(Application.streamingAssetsPath, movieName);
			var movieExists = Utils.IsFileExists(movieName);

			if(null == movieMaterial)
			{
				// Cloned so that setting mainTexture changes only this view, not the material
				// asset loaded from Resources.
				movieMaterial = Resources.Load("Materials/Interface/Store/DescriptionMovieUnity") as Material;
				movieMaterial = new Material(movieMaterial);
				itemImage.material = movieMaterial;

				if(itemImage.GetComponent<Renderer>())
					itemImage.GetComponent<Renderer>().material = movieMaterial;
			}

			if(movieExists && VideoPlayerHelper.IsSupported == true)
			{
				movieTexture = itemImage.gameObject.AddComponent<VideoPlayer>();
				// Frames go to a render texture that exists only after preparation, so the
				// material gets it in prepareCompleted rather than here.
				movieTexture.renderMode = VideoRenderMode.RenderTexture;
				movieTexture.source = VideoSource.Url;
				movieTexture.url = movieName;
				movieTexture.isLooping = true;
				
				if(movieTexture.canSetSkipOnDrop)
					movieTexture.skipOnDrop = false;

				movieTexture.prepareCompleted += (VideoPlayer) =>
				{
					movieMaterial.mainTexture = movieTexture.texture;
				};

				movieTexture.errorReceived += (sender, args) => 
				{
					Debug.LogError("StoreDescriptionViewBase.Load: ERROR: " + args);
				};

				movieTexture.Prepare();
			}
			else
			{
				if(!movieExists)
					Debug.LogError("Movie " + movieName + " not found");

				// The still frame shares the VideoTag name, so a missing or unsupported video
				// still shows its first image.
				LoadFrame(_se.VideoTag, (tex) => 
				{
					if(tex != null)
					{
						tex.wrapMode = TextureWrapMode.Clamp;
						movieMaterial.mainTexture = tex;
					}
				});
			}
		}

		void DestroyMovie()
		{
			itemImage.material = null;
			if(movieMaterial != null) movieMaterial.mainTexture = null;
			if(movieTexture != null)
			{
				movieTexture.Stop();
				GameObject.Destroy(movieTexture);
				movieTexture = null;
			}
			movieMaterial = null;
		}

		/// <summary>
		/// Spins until the WWW request is done, so completion runs on this call stack before
		/// LoadFrame returns; a missing PNG is logged and completion is never called.
		/// </summary>
		void LoadFrame(string name, System.Action<Texture2D> completion)
		{
			var frameName = Path.Combine(Application.streamingAssetsPath, Path.Combine("VideoFrames", name + ".png"));
			if(!Utils.IsFileExists(frameName))
			{
				Debug.LogError("VideoFrame " + frameName + " not found");
				return;
			}

			var www = new WWW(Utils.AddAssetBundlePrefix(frameName));
			while(!www.isDone) { }
			completion(www.texture);
		}

        public override void OnEnableImplEvrerel()
		{
			if(_se == null) return;

			// Resumes a player only if LoadMovie ran since the last disable, because disabling
			// destroys the player.
			if(movieTexture != null)
				movieTexture.Play();
		}

		public override void OnDisableImplEvrerel()
		{
			DestroyMovie();
			// Passing nulls detaches this view from the entry's events and, in subclasses that
			// store the entry there, leaves _se null.
			ResetStoreEntryDelegates(null, null);
		}

		public void OnRemoveClick(Button who)
		{
			Audio.PlayClick();
			_se.Uninstall(true);
		}

		protected virtual void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newSecondaryEntry)
		{}

		protected string FormatString(string description)
		{
			// Example: children A (not uninstalled) and B give " <color=Aqua>A</color>, B": every
			// title gets a leading space, every one after the first a comma, and titles whose
			// state is not Uninstalled are coloured.
			if(description.Contains("%list%"))
			{
				var items = string.Empty;
				var childs = StoreProvider.Instance.GetEntryChildren(_se);
				for(int i = 0;i < childs.Count;i++)
				{
					if(i != 0)
						items += ",";

					var childEntry = StoreProvider.Instance.GetStoreEntryByIndex(childs[i]);
					string title = childEntry.title;
					if(childEntry.State != StoreEntryState.Uninstalled)
						title = "<color=Aqua>" + title + "</color>";
					items += " " + title;
				}
				description = description.Replace("%list%", items);
			}

			return description;
		}

		public virtual void LoadData(StoreEntry data)
		{}

		public virtual void LoadData(StoreEntry data, StoreEntry secondaryData)
		{}

		protected void UpdateRemove()
		{
			// Remove is shown only for an entry that is not uninstalled, has downloaded data, and
			// when the provider allows removal.
			bool e = _se.State != StoreEntryState.Uninstalled && _se.LoadedSize != 0 && StoreProvider.Instance.RemoveEnabled;
			removeButton.SetActive(e);
		}
	}
}
