// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer, which decodes nothing; preparing and playing are kept as state.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    // Prepare ends on the next frame (EngineLoop.Tick): a file URL or path that does not exist
    // raises errorReceived, anything else becomes prepared (prepareCompleted). Play
    // prepares first when needed, then isPlaying is true and started is raised. Frames are blank:
    // texture is a render texture of the settings videoWidth x videoHeight (default 640 x 360).
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        bool m_Preparing;
        bool m_Prepared;
        bool m_PlayWhenPrepared;
        bool m_Playing;
        RenderTexture m_Texture;

        public event EventHandler prepareCompleted;

        public event EventHandler started;

        public event ErrorEventHandler errorReceived;

        public string url { get; set; } = string.Empty;

        public VideoSource source { get; set; }

        public VideoRenderMode renderMode { get; set; }

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Nothing reads this flag. Playback here never reaches an end, so isPlaying stays true
        /// until Stop, whereas Unity stops a non-looping video when it ends.
        /// </summary>
        public bool isLooping { get; set; }

        public bool skipOnDrop { get; set; } = true;

        public bool canSetSkipOnDrop { get { return true; } }

        public bool isPlaying { get { return m_Playing; } }

        // The render target when set, else the player's own render texture once prepared.
        public Texture texture
        {
            get
            {
                if (targetTexture != null)
                {
                    return targetTexture;
                }
                if (!m_Prepared)
                {
                    return null;
                }
                if (!Object.IsAlive(m_Texture))
                {
                    m_Texture = new RenderTexture(EngineSettings.GetInt("videoWidth", 640), EngineSettings.GetInt("videoHeight", 360), 0);
                    m_Texture.m_Name = "VideoTexture";
                }
                return m_Texture;
            }
        }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing)
            {
                return;
            }
            m_Preparing = true;
            int frame = Time.frameCount;
            EngineLoop.AddFrameTask(() =>
            {
                if (!Object.IsAlive(this) || !m_Preparing)
                {
                    return true;
                }
                if (Time.frameCount <= frame)
                {
                    return false;
                }
                m_Preparing = false;
                string error = Check();
                if (error != null)
                {
                    m_PlayWhenPrepared = false;
                    ErrorEventHandler onError = errorReceived;
                    if (onError != null)
                    {
                        onError(this, error);
                    }
                    return true;
                }
                m_Prepared = true;
                EventHandler onPrepared = prepareCompleted;
                if (onPrepared != null)
                {
                    onPrepared(this);
                }
                if (m_PlayWhenPrepared)
                {
                    m_PlayWhenPrepared = false;
                    StartPlaying();
                }
                return true;
            });
        }

        string Check()
        {
            // Every player whose source is VideoClip fails here, because this stub has no clip to
            // assign. Unity plays an assigned clip.
            if (source != VideoSource.Url)
            {
                return "No video clip to play.";
            }
            if (string.IsNullOrEmpty(url))
            {
                return "No URL to play.";
            }
            Uri u;
            bool absolute = Uri.TryCreate(url, UriKind.Absolute, out u);
            if (!absolute || u.IsFile)
            {
                string path = absolute ? u.LocalPath : url;
                if (!File.Exists(path))
                {
                    return "Cannot read file.";
                }
            }
            // A URL that is not a file is never fetched, so an unreachable http address still
            // becomes prepared. Unity raises errorReceived in that case.
            return null;
        }

        public void Play()
        {
            if (m_Prepared)
            {
                StartPlaying();
                return;
            }
            m_PlayWhenPrepared = true;
            Prepare();
        }

        void StartPlaying()
        {
            if (m_Playing)
            {
                return;
            }
            m_Playing = true;
            EventHandler onStarted = started;
            if (onStarted != null)
            {
                onStarted(this);
            }
        }

        // Playback ends and the prepared state is released.
        public void Stop()
        {
            m_Playing = false;
            m_Prepared = false;
            m_Preparing = false;
            m_PlayWhenPrepared = false;
        }
    }
}
