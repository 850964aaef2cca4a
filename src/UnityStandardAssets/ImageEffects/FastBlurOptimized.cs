/*
 * A camera image effect that copies the frame to the output and blurs it in place with repeated
 * pairs of shader passes. If resources fail, the frame passes through unchanged.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Image Effects/Blur/FastBlur (Optimized)")]
	public class FastBlurOptimized : PostEffectsBase
	{
	
		public Shader blurShader;
		
		private Material blurMaterial = null;
		
		[Range(0, 10)]
		public int downsample = 1;
		
		[Range(0.0f, 10.0f)]
		public float blurSize = 3.0f;
		
		[Range(1, 4)]
		public int blurIterations = 2;
		
		public FastBlurOptimized ()
		{
		}

		public override bool CheckResources()
		{		
			CheckSupport (false);	
			
			blurMaterial = CheckShaderAndCreateMaterial(blurShader, blurMaterial);

			if (!isSupported)
				ReportAutoDisable ();
			return isSupported;			
		}
		
		public void OnDisable () {			
			if (blurMaterial) 
				DestroyImmediate (blurMaterial);			
		}
		
		public void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			if (CheckResources() == false)
			{
				Graphics.Blit (source, destination);
				return;
			}

			// A null destination is the screen, so the blur runs on a same-size temporary before
			// the final blit.
			if (destination == null)
			{
				var target = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default);
				Graphics.Blit (source, target);
				Blur(target);
				Graphics.Blit (target, destination);
				RenderTexture.ReleaseTemporary(target);
				return;
			}

			Graphics.Blit (source, destination);
			
			Blur(destination);
		}


		private void Blur(RenderTexture source)
		{
			var width = source.width;
			var height = source.height;

			var rt1 = source;
			var rt2 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.Default );
			
			for(int i = 0; i < blurIterations; i++)
			{
				// With blurSize 3 and a 640-wide source, the horizontal offset is 1920 on the
				// first iteration and 1921 on the second.
				blurMaterial.SetVector("_Parameter", new Vector4(blurSize * width + i, blurSize * height + i, 0, 1));
				
				//вертикальный
				blurMaterial.mainTexture = rt1;

				Graphics.Blit(rt1, rt2, blurMaterial, 1);

				// MarkRestoreExpected tells Unity that overwriting the texture's previous contents
				// is intended, so no restore warning is raised.
				rt1.MarkRestoreExpected();

				blurMaterial.mainTexture = rt2;

				Graphics.Blit(rt2, rt1, blurMaterial, 2);

				rt2.MarkRestoreExpected();
				
			}

			// Only the scratch texture is released; the source belongs to the caller.
			RenderTexture.ReleaseTemporary(rt2);
		}
	}
}
