/*
 * Draws an animated selection mark of arrows around the selected sky object and fades it in and
 * out. Start builds the arrow parts from the children of "Mark", cuts one square from a texture
 * chosen by pixel scale, and hooks panel events that set MarkAlpha. Each Update, UpdateMark finds
 * the object's screen position, computes a radius from the object's on-screen size and type,
 * caches that radius while nothing changes, and places the arrows on a slowly turning, pulsing
 * circle. UpdateMarkColor then eases the shown alpha toward its target; while that alpha is above
 * zero the mark stays on the previous object, and reaching zero resets the cache.
 */
using UnityEngine;
using System.Globalization;
using System.Linq;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public class SelectionMarkScript : MonoBehaviour
    {
        /// <summary>
        /// Alpha below this is snapped to zero, since Lerp toward zero never reaches it and
        /// UpdateMark clears its cache only at zero.
        /// </summary>
        const float ALPHA_EPS = 0.01f;

        public SelectionScript selectionScript;
        public Interface.PanelManager panelManager;
        public string colorTag = "MainInterface";
        /// <summary>
        /// Fraction of the remaining gap closed per Update call while fading in (the next field is
        /// for fading out); not scaled by frame time.
        /// </summary>
        public float alphaIncreaseLerpCoef = 0.1f;
        public float alphaDecreaseLerpCoef = 0.4f;

        /// <summary>
        /// Shown alpha, eased toward the target on every call.
        /// </summary>
        private float currentAlpha              = 0f;
        /// <summary>
        /// Target multiplier set through MarkAlpha: the panel handlers set it to 0 while a panel
        /// opens or stays open, and to 1 otherwise.
        /// </summary>
        private float externSettedAlpha         = 0f;

        private GameObject markGameObject;
        private Transform markTransform;
        private Renderer[] markPartRenderers;
        private Transform[] markPartTransforms;
        /// <summary>
        /// Object the cached radius belongs to; also the object the mark follows while fading out.
        /// </summary>
        private SkyObject lastSelectedObject = null;
        private float lastSelectedObjectScale = 0f;
        private double lastJD;
        /// <summary>
        /// Cached radius; null when the object gets no mark, such as a constellation or a mission
        /// that is out of view.
        /// </summary>
        private float? lastMarkRadius = null;
        private Color lastColor;
        /// <summary>
        /// Depth of the mark as set up in the scene, kept whenever x and y are moved.
        /// </summary>
        float markZ = 0;
        
        void Start()
        {
            markTransform = transform.Find("Mark");
            markZ = markTransform.localPosition.z;
            markGameObject = markTransform.gameObject;
            markPartTransforms = markTransform.Cast<Transform>().ToArray();
            markPartRenderers = markPartTransforms.Select(t => t.GetComponent<Renderer>() as MeshRenderer).ToArray();

            float pixelScale = Utils.PixelScale();


            string path = "Textures/Interface/arrows@" + pixelScale.ToString(CultureInfo.InvariantCulture);

            Texture2D texture = Resources.Load(path) as Texture2D;
            // Only the first renderer's shared material is given the texture, and UpdateMarkColor
            // sets the color on that same material.
            markPartRenderers[0].sharedMaterial.mainTexture = texture;

            int offset = 1;
            // The arrow lies in the 32-unit cell at (32, 96) of the sheet, inset by 1 unit, so it
            // is 30 units square, all times pixelScale. V is taken as 1 minus the offset from the
            // top: with pixelScale 2 and a 256-pixel-wide texture, the left edge is 33·2/256 ≈
            // 0.258.
            int arrowSize = 32 - 2 * offset;

            // передаем по часовой
            Vector2[] uvs = new Vector2[]{
                    new Vector2((32 + offset            )*pixelScale / texture.width, 1f - (96 + offset            )*pixelScale / texture.height),      // верх слева
                    new Vector2((32 + offset + arrowSize)*pixelScale / texture.width, 1f - (96 + offset            )*pixelScale / texture.height),    // верх справа
                    new Vector2((32 + offset            )*pixelScale / texture.width, 1f - (96 + offset + arrowSize)*pixelScale / texture.height),    // низ слева
                    new Vector2((32 + offset + arrowSize)*pixelScale / texture.width, 1f - (96 + offset + arrowSize)*pixelScale / texture.height),    // низ справа
            };

            // Each part is scaled by arrowSize·pixelScale (60 at scale 2) and turned i·90°, so
            // successive arrows face successive quarter turns.
            Vector3 objScale = new Vector3(arrowSize * pixelScale, arrowSize * pixelScale, 1f);
            for (int i = 0; i < markPartTransforms.Length; ++i)
            {
                Transform partTransform = markPartTransforms[i];
                partTransform.localScale = objScale;
                partTransform.localRotation = Quaternion.Euler(0, 0, i*90); 

                MeshFilter mf = partTransform.gameObject.GetComponent<MeshFilter>();
                // Reading mf.mesh gives this part its own mesh instance, so the UV change leaves
                // the shared asset unchanged.
                mf.mesh.uv = uvs;
            }
            
            MarkAlpha = 1f;

            // Subscribed here and removed in OnDestroy, so panelManager must be assigned before
            // Start.
            panelManager.OnPanelWillOpen += PanelManager_PanelWillOpen;
            panelManager.OnPanelDidClose += PanelManager_PanelDidClosed;
        }
        
        void OnDestroy()
        {
            panelManager.OnPanelWillOpen -= PanelManager_PanelWillOpen;
            panelManager.OnPanelDidClose -= PanelManager_PanelDidClosed;
        }
        
        public float MarkAlpha
        {
            get
            {
                return externSettedAlpha;
            }

            set
            {
                externSettedAlpha = value;
            }
        }
        
        void Update()
        {
            UpdateMark();
        }

        void UpdateMark()
        {
            bool markNeedHide = true;
            SkyObject currentSelectedObject = selectionScript.SelectedObject;
            // While the mark is still visible, it keeps following the previous object, so a new
            // selection waits until the old mark has faded out.
            if (currentAlpha > 0f)
                currentSelectedObject = lastSelectedObject;
            if (currentSelectedObject != null)
            {
                Vector3 pos;
                float z;
                
                selectionScript.CalcObjectScreenPositionAndDepth(currentSelectedObject, out pos, out z);

                SkyViewerScript viewer = SkyCore.skyViewer;
                // Only objects in front of the viewer (positive depth) get a mark; otherwise
                // markNeedHide stays true and the mark fades.
                if (z > 0)
                {
                    float viewerScale = viewer.Scale;
                    double currJD = TimeManager.Instance.JD;
                    float? markRadius = null;
                    // The radius is recomputed when the object, zoom or date changed, and on every
                    // call for the listed moving types; otherwise the cached radius is reused.
                    if (currentSelectedObject != lastSelectedObject || 
                        lastSelectedObjectScale != viewerScale || 
                        lastJD != currJD || 
                        currentSelectedObject.type == SkyObjectType.Asteroid || 
                        currentSelectedObject.type == SkyObjectType.Comet ||
                        currentSelectedObject.type == SkyObjectType.Dwarf ||
                        currentSelectedObject.type == SkyObjectType.Planet ||
                        currentSelectedObject.type == SkyObjectType.Mission ||
                        currentSelectedObject.type == SkyObjectType.MeteorShower)
                    {
                        // Constellations keep a null radius and so get no mark; every other type
                        // starts at half its on-screen pixel size.
                        if (currentSelectedObject.type != SkyObjectType.Constellation)
                            markRadius = viewer.PixelSize(currentSelectedObject)/2f;
                        // Per-type enlargement and padding in units of Utils.PixelScale; a null
                        // radius stays null through these lifted operators. For example, a
                        // 40-pixel planet at scale 2 gives 20·1.05 + 40 = 61.
                        switch (currentSelectedObject.type)
                        {
                            case SkyObjectType.Planet:
                            case SkyObjectType.Asteroid:
                            case SkyObjectType.Dwarf:
                            case SkyObjectType.Comet:
                                markRadius *= 1.05f;
                                markRadius += 20f*Utils.PixelScale();
                                break;
                            case SkyObjectType.Mission:
                                MissionSolarObject mso = (currentSelectedObject as MissionSolarObject);
                                markRadius *= 1.05f;
                                if (viewer.IsVisible(mso))
                                    markRadius += 20f*Utils.PixelScale();
                                else
                                    markRadius = null;
                            break;           
                            case SkyObjectType.DeepSpace:
                                markRadius *= 1.05f;
                                markRadius += 8f * Utils.PixelScale();
                                break;
                            case SkyObjectType.Satellite:
                                markRadius *= 1.05f;
                                markRadius += 20f * Utils.PixelScale();
                                break;
                            case SkyObjectType.Star:
                                markRadius *= 1.05f;
                                markRadius += 8f * Utils.PixelScale();
                                break;
                            case SkyObjectType.MeteorShower:
                                // Meteor showers ignore the object size, and these 2 units are
                                // then raised to the minimum below.
                                markRadius = 2f * Utils.PixelScale();
                                break;
                            case SkyObjectType.UFO:
                                // Only Santa is enlarged among UFOs; other UFOs keep half their
                                // pixel size.
                                if (currentSelectedObject is Santa)
                                {
                                    markRadius *= 3.2f;
                                    markRadius += 20f * Utils.PixelScale();
                                }
                                break;
                            default:
                                break;
                        }

                        lastSelectedObject = currentSelectedObject;
                        lastSelectedObjectScale = viewerScale;
                        lastJD = currJD;
                        lastMarkRadius = markRadius;
                        
                    }else
                    {
                        // Nothing changed, so the cached radius is reused.
                        markRadius = lastMarkRadius;
                    }
                    
                    if (markRadius.HasValue)
                    {
                        float time = Time.time;
                        // A pulse of ±4·pixelScale following sin(2t); Repeat keeps the argument in
                        // [0, 2π) without changing the sine.
                        float deformed = 4f * Utils.PixelScale() * Mathf.Sin(Mathf.Repeat(2*time, 2*Mathf.PI));
                        // The radius is raised to at least 20·pixelScale before the pulse: at
                        // scale 2 a 10-pixel star (5·1.05 + 16 = 21.25) becomes 40, then swings
                        // between 32 and 48.
                        float minMarkRadius = 20f * Utils.PixelScale();
                        if (markRadius.Value <= minMarkRadius)
                        {
                            markRadius = minMarkRadius;
                        }
                        markRadius = markRadius + deformed;
                        
                        if (!markGameObject.activeSelf)
                            markGameObject.SetActive(true);
                        
                        // Turns the whole mark by 0.125 radians per second, one full turn about
                        // every 50 seconds.
                        markTransform.localRotation = Quaternion.Euler(0, 0, Mathf.Repeat(0.125f * time, 2*Mathf.PI)*Mathf.Rad2Deg);
                        
                        if (viewer.IsTelescopeMirrorModeActive)
                        {
                            pos.x = -pos.x;
                        }
                        
                        markTransform.localPosition = new Vector3(pos.x, pos.y, markZ);
                        
                        for (int i = 0; i < markPartTransforms.Length; ++i)
                        {
                            // Each arrow is pushed out along its own rotated up axis, which places
                            // the arrows on a circle of that radius around the object.
                            markPartTransforms[i].localPosition = markPartTransforms[i].localRotation * Vector3.up * markRadius.Value;
                        }
                    }
                    
                    // Hide when there is no radius or when the selection has moved on from the
                    // marked object; the mark then fades out before it follows the new one.
                    markNeedHide = markRadius == null || selectionScript.SelectedObject != lastSelectedObject;
                }
            }
            
            UpdateMarkColor(markNeedHide);
            
            // At zero alpha the mark is turned off and the cache is cleared, so the next selection
            // recomputes its radius.
            if (currentAlpha <= 0f)
            {
                if (markGameObject.activeSelf)
                    markGameObject.SetActive(false);
                lastSelectedObject = null;
                lastSelectedObjectScale = 0;
                lastMarkRadius = null;
            }
        }

        void UpdateMarkColor(bool hide)
        {
            Color renderColor = Styles.Instance.ColorByKey(colorTag);
            // The target is the style color's alpha times MarkAlpha, or 0 when hiding.
            float desiredAlpha = hide ? 0f : renderColor.a * externSettedAlpha;
            // Rising and falling use separate easing: with the default 0.4, a fade from 1 falls as
            // 0.6, 0.36, … and drops below ALPHA_EPS on the tenth call.
            if (currentAlpha < desiredAlpha)
            {
                currentAlpha = Mathf.Lerp(currentAlpha, desiredAlpha, alphaIncreaseLerpCoef);
            }
            else
            {
                currentAlpha = Mathf.Lerp(currentAlpha, desiredAlpha, alphaDecreaseLerpCoef);
            }

            if (currentAlpha < ALPHA_EPS) currentAlpha = 0f;

            renderColor.a = currentAlpha;

            // The material is touched only when the color has actually changed.
            if (lastColor != renderColor)
            {
                lastColor = renderColor;
                markPartRenderers[0].sharedMaterial.SetColor("_Color", renderColor);
            }
        }

        void PanelManager_PanelWillOpen(Interface.Panel arg2)
        {
            // Any panel starting to open hides the mark.
            MarkAlpha = 0f;
        }

        void PanelManager_PanelDidClosed(Interface.Panel panel)
        {
            // The mark returns only when no panel is still open or animating, since other panels
            // may remain after this one closes.
            MarkAlpha = panelManager.IsAnyOpened || panelManager.IsAnyAnimating ? 0 : 1;
        }
    }
}
