/*
 * Keeps a loaded model in step with a shared scene object each frame. Once the prefab loader
 * reports completion, the model's renderer and two particle systems are cached; after that, the
 * transform, tint, particle colour, audio fade and particle emission follow the object's state. A
 * selection change is detected by comparing the current selection with the one kept from the
 * previous frame, so acceleration and sound start once per selection. The global volume in
 * Audio.Volume is driven by the fade animation.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class SantaGameObject : MonoBehaviour {
    private GameObject santaModelGameObject;
    private Renderer santaModelRenderer;
    private ParticleSystem leftParticleSystem;
    private ParticleSystem rightParticleSystem;

    [SerializeField]
    private PrefabResourceLoaderObject prefabLoader;

    private SkyObject lastSelectedObject = null;

    private AudioSource audioSource;
    private float lastVolume;
    private float baseEmissionRate;
    private Color lastColor = new Color(0, 0, 0, 0);
    private Color lastParticleColor = new Color(0, 0, 0, 0);

    private AnimatedFloat fade = new AnimatedFloat();

    void Awake() {
        name = "Santa";
        prefabLoader.LoadingComplete = LoadingComplete;
        prefabLoader.LoadResources();

        audioSource = GetComponent<AudioSource>();
    }

    void Update() {
        UpdateSanta();
    }

    private void UpdateSanta() {
        var santaObject = Objects.Instance.santa;
        // Nothing runs until the loader is ready, because the renderer and particle fields are
        // only assigned in LoadingComplete and stay null before that.
        if (santaObject == null || !prefabLoader.IsReady) {
            return;
        }
        
        transform.localPosition = (Vector3)santaObject.position;
        transform.localRotation = santaObject.rotation;
        transform.localScale = santaObject.scale;
        

        var state = SkyCoreBase.SelectedObject;
        float fadeCoeff = InfoState.infoFade;
        Color color = VisualState.GetColorByKey("SantaColor", null);
        // Alpha is full while this object is selected and otherwise follows the info fade; the
        // material is written only when the colour changes.
        color.a = state == santaObject ? 1f : fadeCoeff;
        if (lastColor != color) {
            lastColor = color;
            santaModelRenderer.sharedMaterial.SetColor("_Color", color);
        }
        // Color times float scales every channel, alpha included, so with fade 0.5 and no
        // selection the particles get alpha 0.25 and half-bright RGB.
        color *= fadeCoeff;
        if (lastParticleColor != color) {
            lastParticleColor = color;

            var particleSystemMain = leftParticleSystem.main;
            particleSystemMain.startColor = color;

            particleSystemMain = rightParticleSystem.main;
            particleSystemMain.startColor = color;
        }

        // Volume is driven only while the fade runs, so other code can set it freely otherwise.
        if (fade.Processing) {
            Audio.Volume = fade.Update(Time.deltaTime);
        }

        if (state == santaObject && lastSelectedObject != santaObject) {
            santaObject.Accelerate();
            
            if (Audio.IsSoundsOn()) {
                audioSource.Play();
                audioSource.volume = .3f;
                lastVolume = Audio.Volume;
                // Global volume is faded from its saved level down to 0 while this source plays at
                // 0.3.
                fade.StartAnimation(0f, lastVolume, Curve.NonLinear);
            }
        }   
        
        // On deselection the global volume is restored to the value saved when the sound started,
        // also when the clip has already ended or the fade still runs.
        if (state != santaObject && lastSelectedObject == santaObject && Audio.IsSoundsOn()) {
            fade.StopAnimation();
            audioSource.volume = 0f;
            Audio.Volume = lastVolume;
        }  

        // Stored after both transition checks so each check compares against the previous frame's
        // selection.
        lastSelectedObject = state;

        float boost = santaObject.boost;
        if (boost > 0f) {
            // Emission grows linearly with boost, so base 40 and boost 2 give 80, and the particle
            // cap gets the same value truncated; with a boost of zero or less, the last rate set
            // stays.
            float emissionRate = baseEmissionRate * (1f + boost * 0.5f);
            var particleSystemMain = leftParticleSystem.main;
            particleSystemMain.maxParticles = (int)emissionRate;
            var particleSystemEmission = leftParticleSystem.emission;
            particleSystemEmission.rateOverTimeMultiplier = emissionRate;
            particleSystemMain = rightParticleSystem.main;
            particleSystemMain.maxParticles = (int)emissionRate;
            particleSystemEmission = rightParticleSystem.emission;
            particleSystemEmission.rateOverTimeMultiplier = emissionRate;
        }
    }

    private void LoadingComplete(int lod) 
    {       
        prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
        santaModelGameObject = prefabLoader.lodGameObject.transform.Find("tw_santa_mid").gameObject;
        leftParticleSystem = santaModelGameObject.transform.Find("Particle System Left").GetComponent<ParticleSystem>();
        rightParticleSystem = santaModelGameObject.transform.Find("Particle System Right").GetComponent<ParticleSystem>();
        santaModelRenderer = santaModelGameObject.GetComponent<Renderer>();
        // Writing to the shared material affects every renderer that uses it.
        santaModelRenderer.sharedMaterial.SetVector("_LightDir", new Vector4(0, 0, 1, 0));

        // The base rate is read once from the left system and used for both sides.
        baseEmissionRate = leftParticleSystem.emission.rateOverTimeMultiplier;

        // Applies the current state at once rather than waiting for the next Update.
        UpdateSanta();
    }
}
}
