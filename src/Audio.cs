/*
 * Plays looping background music and one-shot interface sounds, picking each clip at random from a
 * category catalog parsed from JSON. The catalog comes from GetExternalCatalog when that returns
 * text, which also switches clip loading to the bundle from GetExternalAssetBundle; otherwise it
 * comes from the Resources asset Sounds/sounds. One persistent component serves as the shared
 * instance: Launch finds or creates it, and Awake adds its sources and loads the catalog through
 * Prepare. Each frame, Update restarts music after a short silence, fades it out when music is
 * switched off, and applies the fade to the background volume.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;

public class Audio : MonoBehaviour {

  /// <summary>
  /// Loudness a one-shot ends up at when CustomVolume is not set; LoadSound divides it by the
  /// interface source volume.
  /// </summary>
  const float VOLUME_SCALE = 0.15f;

  // Логика выбора аудио файла.
  private static Dictionary<string, List<string>> soundsByCategory = null;
  /// <summary>
  /// Index last played in each category, so the next pick avoids it; Reload clears it.
  /// </summary>
  private static Dictionary<string, int> lastIndices = null;

  [SerializeField] AudioSource _backgroundSource = null;
  [SerializeField] AudioSource _interfaceSource = null;

  [SerializeField] bool playMusicAutomaticaly = true;

  AnimatedFloat volumeFade;

  //---------------------------------------------------------------------------------------------

  private static bool _hasAudio = false;
  /// <summary>
  /// Null means sounds count as on; the same holds for IsMusicOn below.
  /// </summary>
  public static Func<bool> IsSoundsOn;
  public static Func<bool> IsMusicOn;
  /// <summary>
  /// When set, its result replaces the computed one-shot volume scale.
  /// </summary>
  public static Func<float> CustomVolume;

  private static Audio _instance = null;

  public static void Launch()
  {
    if (_instance == null)
    {
      // A component already in the scene is reused before a new persistent object is created.
      _instance = FindObjectOfType<Audio>();
      if (_instance == null)
      {
        var go = new GameObject();
        go.name = "Audio";
        _instance = go.AddComponent<Audio>();
        DontDestroyOnLoad(go);
      }
    }
  }

  private static Audio Instance
  {
    get {
      Launch();
      return _instance;
    }
  }

  public static float Volume
  {
    get { return Instance._backgroundSource.volume; }
    set { Instance._backgroundSource.volume = value; }
  }

  public static float InterfaceVolume
  {
    get { return Instance._interfaceSource.volume; }
    set { Instance._interfaceSource.volume = value; }
  }

  //---------------------------------------------------------------------------------------------

  void Awake()
  {
    // Sources are added only when the object has none; otherwise the serialized references are
    // used as assigned.
    if (gameObject.GetComponent<AudioSource>() == null)
    {
      _backgroundSource = gameObject.AddComponent<AudioSource>();
      _backgroundSource.loop = true;
      _interfaceSource = gameObject.AddComponent<AudioSource>();
    }
    if (gameObject.GetComponent<AudioListener>() == null)
    {
      gameObject.AddComponent<AudioListener>();
    }

    volumeFade = new AnimatedFloat();

    // Awake always takes over as the shared instance, even if Launch had already picked another
    // one.
    _instance = this;

    Prepare();
  }

  //---------------------------------------------------------------------------------------------


  private void LoadAudioCatalog(string jsonCatalog)
  {
    var catalog = (Dictionary<string, object>)Json.Deserialize(jsonCatalog);
    // Each value must be a JSON array; entries that are not strings are dropped. For example,
    // {"Buttons":["a","b",3]} gives Buttons → [a, b].
    soundsByCategory = catalog.ToDictionary(x => x.Key, x => ((List<object>)x.Value).OfType<string>().ToList());
  }

  private string GetCatalogJSON()
  {
    string catalogJson = null;
    if (GetExternalCatalog != null)
    {
      catalogJson = GetExternalCatalog();
    }
    if (catalogJson == null)
    {
      // Used only when there is no external catalog delegate or it returns null.
      catalogJson = Resources.Load<TextAsset>("Sounds/sounds").text;
    }
    else
    {
      // Once set, this stays true, so later loads keep reading from the asset bundle.
      _useExternalAudio = true;
    }
    return catalogJson;
  }

  private void Reload()
  {
    LoadAudioCatalog(GetCatalogJSON());
    lastIndices = new Dictionary<string, int>();
  }

  public static void SetExternalAudio()
  {
    // Uses _instance directly, so an Audio component must already exist.
    _instance.Reload();
  }

  public static Func<string> GetExternalCatalog = null;
  public static Func<AssetBundle> GetExternalAssetBundle = null;

  private float playerStoppedTime = 0;
  void Prepare()
  {
    _hasAudio = true;
    Reload();
    if (IsMusicOn == null || IsMusicOn())
      Volume = 1;
  }

  void Update()
  {
    if (IsMusicOn == null || IsMusicOn())
    {
      if (!_backgroundSource.isPlaying)
      {
        // Music restarts on the frame the silence timer crosses 0.2 s, or on any frame once it is
        // past that. For example, 0.15 s plus a 0.06 s frame reaches 0.21 s and triggers the
        // restart; with no Background entries the timer just keeps growing.
        if (((playerStoppedTime < 0.2f && playerStoppedTime + Time.deltaTime >= 0.2f) || (playerStoppedTime > 0.2f))
          && soundsByCategory.ContainsKey("Background") && soundsByCategory["Background"].Count > 0)
        {
          playerStoppedTime = 0;
          StartPlaying();
        }
        else
        {
          playerStoppedTime += Time.deltaTime;
        }
      }
    }
    else
    {
      // The Processing check keeps StopPlaying from restarting the fade on every frame while it
      // runs.
      if (IsMusicOn != null && !IsMusicOn() && _backgroundSource.isPlaying && !volumeFade.Processing)
      {
        StopPlaying();
      }
    }

    if (volumeFade.Processing)
    {
      volumeFade.Update(Time.deltaTime);
      Volume = volumeFade.Current;
    }

    if (IsMusicOn != null && !IsMusicOn())
    {
      playerStoppedTime = 0;
    }
  }

  void OnApplicationPause(bool isPaused)
  {
    if (!isPaused)
    {
      // On resume, a muted player fades back in after two seconds; pausing mutes it at once.
      if (Volume == 0)
        Invoke("FadeIn", 2f);
    }
    else
    {
      Volume = 0;
    }
  }

  void StartPlaying()
  {
    volumeFade.OnFinish = null;
    volumeFade.StopAnimation();
    Volume = 1;
    PlayNextMusic();
  }

  void StopPlaying()
  {
    // When the fade ends, TurnSoundOff stops the source and resets the volume to 1, so the next
    // start is not silent.
    volumeFade.OnFinish = TurnSoundOff;
    volumeFade.StartAnimation(.01f, Volume, Curve.NonLinear, 1f);
  }

  void TurnSoundOff()
  {
    volumeFade.OnFinish = null;
    Volume = 1;
    _backgroundSource.Stop();
  }

  void FadeIn()
  {
    volumeFade.OnFinish = null;
    volumeFade.StartAnimation(1, 0, Curve.NonLinear, 1f);
  }

  public static void PlayOneOfCategory(string category)
  {
    if (_hasAudio)
      Instance.PlayOneOfCategory(category, true);
  }

  public static void PlayOneMusicOfCategory(string category)
  {
    if (_hasAudio)
      Instance.PlayOneOfCategory(category, false);
  }

  private void PlayOneOfCategory(string category, bool oneShot)
  {
    var sounds = soundsByCategory.GetOrElse(category, null);
    if (sounds != null && sounds.Any())
    {
      int lastIndex = lastIndices.GetOrElse(category, -1);
      // Example: with 4 sounds and a last index of 2, Range(0,3) yields 0–2, and 2 is shifted to
      // 3, so the result is 0, 1 or 3.
      int nextIndex = RandomIndexWithoutRepeat(sounds.Count, lastIndex);
      lastIndices[category] = nextIndex;
      // The clip path is category/file name, and the loaders then adapt it to their source.
      PlaySound(category + "/" + sounds[nextIndex], oneShot);
    }
  }

  private static int RandomIndexWithoutRepeat(int count, int lastIndex)
  {
    if (lastIndex < 0 || count == 1)
    {
      // Without a previous pick, or with a single sound, any index is allowed.
      return UnityEngine.Random.Range(0, count);
    }
    else
    {
      int randomIndex = UnityEngine.Random.Range(0, count - 1);
      if (randomIndex >= lastIndex)
        randomIndex++;
      return randomIndex;
    }
  }

  public static void PlayClick()
  {
    Instance.PlayOneOfCategory("Buttons", true);
  }

  void PlayNextMusic()
  {
    // While a clip is still loading, no second load coroutine is started.
    if (!musicIsLoading)
    {
      if (playMusicAutomaticaly)
        PlayOneOfCategory("Background", false);
    }
  }

  bool _useExternalAudio = false;
  bool musicIsLoading = false;
  AudioClip _expSound = null;

  IEnumerator LoadMusic(string musicPath)
  {
    musicIsLoading = true;
    if (_useExternalAudio)
    {
      // Inside the bundle, only the file name is used as the asset name; Resources paths get the
      // Sounds/ prefix instead.
      musicPath = Path.GetFileName(musicPath);
    }
    else
    {
      musicPath = "Sounds/" + musicPath;
    }
    AudioClip currentAudioClip = null;
    if (_useExternalAudio)
    {
      AssetBundle audioAssetBundle = GetExternalAssetBundle();
      var request = audioAssetBundle.LoadAssetAsync(musicPath, typeof(AudioClip));
      while (!request.isDone)
        yield return null;
      currentAudioClip = request.asset as AudioClip;
    }
    else
    {
      ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip>(musicPath);
      resourceRequest.priority = 1;
      while (!resourceRequest.isDone)
      {
        yield return 0;
      }
      currentAudioClip = resourceRequest.asset as AudioClip;
    }
    _backgroundSource.clip = currentAudioClip;
    _backgroundSource.Play();
    // Resetting the timer after Play gives Update a fresh 0.2 s wait once this clip ends.
    playerStoppedTime = 0;
    musicIsLoading = false;
  }

  void LoadSound(string soundPath)
  {
    if (_useExternalAudio)
    {
      soundPath = Path.GetFileName(soundPath);
    }
    else
    {
      soundPath = "Sounds/" + soundPath;
    }
    var asset = (AudioClip)null;
    if (_useExternalAudio)
    {
      AssetBundle audioAssetBundle = GetExternalAssetBundle();
      asset = audioAssetBundle.LoadAsset(soundPath) as AudioClip;
    }
    else
    {
      asset = Resources.Load<AudioClip>(soundPath);
    }
    _expSound = asset;
    // Example: with the interface source at 0.5, the scale is 0.3, and since PlayOneShot
    // multiplies by the source volume the sound plays at 0.15. PlaySoundInstance skips this call
    // when that volume is 0.
    _interfaceSource.PlayOneShot(asset, CustomVolume == null ? VOLUME_SCALE / _interfaceSource.volume : CustomVolume());
  }

  private void PlaySoundInstance(string name, bool oneShot)
  {
    // One-shots follow IsSoundsOn and music follows IsMusicOn; a null delegate means allowed.
    bool canPlay = oneShot ? (IsSoundsOn == null || IsSoundsOn()) : (IsMusicOn == null || IsMusicOn());
    if (canPlay)
    {
      if (oneShot)
      {
        if (_interfaceSource.volume != 0f)
        {
          LoadSound(name);
        }
      }
      else
      {
        StartCoroutine(LoadMusic(name));
      }
    }
  }

  private static void PlaySound(string name, bool oneShot)
  {
    // It is reached only from the instance method PlayOneOfCategory, so _instance is already set.
    _instance.PlaySoundInstance(name, oneShot);
  }

  public static void StopMusic()
  {
    Instance._backgroundSource.Stop();
  }

}
