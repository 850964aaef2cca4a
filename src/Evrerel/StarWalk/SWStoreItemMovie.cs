/*
 * Shows a store item's looping preview, Video/<tag>.mp4 from streaming assets, on a per-instance
 * copy of a material. If the file is missing or VideoPlayerHelper reports no support, it shows the
 * still frame VideoFrames/<tag>.png instead. Load tears down any previous player and material
 * before building new ones. Disabling the control destroys both, and enabling plays a player only
 * if one still exists. The image's color follows the control's final color and alpha.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel;
using Evrerel.Interface;
using UnityEngine.Video;

namespace Evrerel.StarWalk
{
	public class SWStoreItemMovie : Colored 
	{
		VideoPlayer movieTexture;
		Material movieMaterial;
		[SerializeField] Evrerel.Interface.Sprite itemImage;

		public void Load(string tag)
		{
			// After teardown movieMaterial is null, so the block below makes a fresh copy.
			if(null != movieMaterial)
			{
				DestroyMovie();
			}
			string movieName = Path.Combine("Video", tag + ".mp4");
			movieName = Path.Combine(Application.streamingAssetsPath, movieName);
			bool movieExists = Utils.IsFileExists(movieName);

			// movie material
			if(null == movieMaterial)
			{
				movieMaterial = Resources.Load("Materials/Interface/Store/DescriptionMovieUnity") as Material;
				// The copy keeps texture changes out of the shared material asset.
				movieMaterial = new Material(movieMaterial);

				itemImage.material = movieMaterial;
				if (itemImage.GetComponent<Renderer>())
				{
					itemImage.GetComponent<Renderer>().material = movieMaterial;
				}	
			}

			if(movieExists && VideoPlayerHelper.IsSupported == true)
			{
				movieTexture = itemImage.gameObject.AddComponent<VideoPlayer>();
				movieTexture.renderMode = VideoRenderMode.RenderTexture;
				movieTexture.source = VideoSource.Url;
				movieTexture.url = movieName;
				movieTexture.isLooping = true;
				if(movieTexture.canSetSkipOnDrop)
				{
					movieTexture.skipOnDrop = false;
				}
				// The player's texture is only usable once preparation finishes, so it is assigned
				// then.
				movieTexture.prepareCompleted += delegate(VideoPlayer A_1) 
				{
					movieMaterial.mainTexture = movieTexture.texture;
				};
				movieTexture.errorReceived += delegate(VideoPlayer sender, string args) 
				{
					Debug.LogError("SWStoreItemMovie.Load: ERROR: " + args);
				};
				movieTexture.Prepare();
				UpdateColor();
			}
			else
			{
				if(!movieExists)
				{
					Debug.LogError("Movie " + movieName + " not found");
				}
				LoadFrame(tag, (Texture2D tex) => {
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
			if(null != movieMaterial)
			{
				movieMaterial.mainTexture = null;
			}
			if(null != movieTexture)
			{
				movieTexture.Stop();
				// Only the VideoPlayer component is removed, because it was added to the image's
				// own GameObject.
				GameObject.Destroy(movieTexture);
				movieTexture = null;
			}
			movieMaterial = null;
		}

		void LoadFrame(string name, Action<Texture2D> completion)
		{
			string filePath = Path.Combine(Application.streamingAssetsPath, Path.Combine("VideoFrames", name + ".png"));
			if(!Utils.IsFileExists(filePath)) {
				Debug.LogError("VideoFrame " + filePath + " not found");
				return;
			}
			var www = new WWW(Utils.AddAssetBundlePrefix(filePath));
			// This loop blocks until the request finishes, so completion runs before LoadFrame
			// returns.
			while (!www.isDone)
			{}
			completion(www.texture);
		}

		public override void OnEnableImplEvrerel()
		{
			base.OnEnableImplEvrerel();
			// OnDisable nulls movieTexture, so after re-enabling nothing plays until Load is
			// called again.
			if(null != movieTexture)
			{
				movieTexture.Play();
			}
		}

		public override void OnDisableImplEvrerel()
		{
			base.OnDisableImplEvrerel();
			DestroyMovie();
		}

		public override void OnLayout()
		{
			base.OnLayout();
			UpdateColor();
		}

		private void UpdateColor()
		{
			if(null != movieMaterial)
			{
				var newCol = finalColor;
				// A final color alpha of 0.8 and finalAlpha of 0.5 give an image alpha of 0.4.
				newCol.a *= finalAlpha;
				itemImage.color = newCol;
			}
		}
	}
}
