// Stand-in for the Unity engine (UnityEngine): Camera with real projection maths and no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    // Camera space looks down -z (the engine's convention); clip-space depth runs from -1 to 1.
    // The screen is targetTexture when set, else Screen.width x Screen.height, and rect is the
    // normalised part of it the camera covers.
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();
        static Camera s_Current;

        float m_FieldOfView = 60f;
        float m_Aspect = -1f;
        bool m_CustomProjection;
        Matrix4x4 m_Projection;
        bool m_CustomWorldToCamera;
        Matrix4x4 m_WorldToCamera;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        RenderTexture m_TargetTexture;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        internal override void OnDestroyedInternal()
        {
            s_Cameras.Remove(this);
        }

        // The first enabled, active camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Cameras)
                {
                    if (c.Active && c.m_GameObject.m_Tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The camera that is rendering now; nothing renders, so null outside Render().
        public static Camera current { get { return s_Current; } }

        // Enabled, active cameras in the scene, lowest depth first.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (Camera c in s_Cameras)
                {
                    if (c.Active)
                    {
                        result.Add(c);
                    }
                }
                result.Sort((a, b) => a.depth.CompareTo(b.depth));
                return result.ToArray();
            }
        }

        bool Active
        {
            get { return !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_GameObject.IsInScene; }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = Mathf.Clamp(value, 1e-5f, 179f); }
        }

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);

        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        public bool clearStencilAfterLightingPass { get; set; }

        public RenderTexture targetTexture
        {
            get { return IsAlive(m_TargetTexture) ? m_TargetTexture : null; }
            set { m_TargetTexture = value; }
        }

        public Rect rect
        {
            get { return m_Rect; }
            set
            {
                float x = Mathf.Clamp01(value.x), y = Mathf.Clamp01(value.y);
                m_Rect = new Rect(x, y, Mathf.Clamp(value.width, 0f, 1f - x), Mathf.Clamp(value.height, 0f, 1f - y));
            }
        }

        int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }

        int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                int w = TargetWidth, h = TargetHeight;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                int w = TargetWidth, h = TargetHeight;
                rect = new Rect(w > 0 ? value.x / w : 0f, h > 0 ? value.y / h : 0f, w > 0 ? value.width / w : 0f, h > 0 ? value.height / h : 0f);
            }
        }

        public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }

        public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

        // Width over height of the pixel rect unless set.
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection)
                {
                    return m_Projection;
                }
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set
            {
                m_Projection = value;
                m_CustomProjection = true;
            }
        }

        // From the transform's position and rotation (scale is ignored), with z flipped.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_CustomWorldToCamera)
                {
                    return m_WorldToCamera;
                }
                Transform t = transform;
                Matrix4x4 local = t != null ? Matrix4x4.TRS(t.position, t.rotation, Vector3.one) : Matrix4x4.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * local.inverse;
            }
            set
            {
                m_WorldToCamera = value;
                m_CustomWorldToCamera = true;
            }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // x, y in pixels, z the distance in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        /// <summary>
        /// This is private in this stub, unlike Unity, where ViewportToWorldPoint is public.
        /// </summary>
        Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 view = ViewportToCameraSpace(position.x, position.y, position.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        // The camera-space point at that viewport position whose distance in front of the camera is depth.
        Vector3 ViewportToCameraSpace(float vx, float vy, float depth)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            Vector3 near = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            Vector3 far = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            float dz = far.z - near.z;
            float t = Math.Abs(dz) > 1e-12f ? (-depth - near.z) / dz : 0f;
            return near + (far - near) * t;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            return ViewportToWorldPoint(v);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        // Nothing is drawn. A camera with a target texture and a colour clear leaves that colour in it.
        public void Render()
        {
            Camera previous = s_Current;
            s_Current = this;
            try
            {
                if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor)
                {
                    targetTexture.m_Content = backgroundColor;
                }
            }
            finally
            {
                s_Current = previous;
            }
        }

        public void RenderWithShader(Shader shader, string replacementTag)
        {
            // The shader and replacement tag are ignored here, so this is a plain Render call.
            // Unity renders with the replacement shaders chosen by the tag.
            Render();
        }

        // This camera's settings, transform and layer become the other camera's.
        public void CopyFrom(Camera other)
        {
            if (other == null)
            {
                return;
            }
            m_FieldOfView = other.m_FieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            m_Aspect = other.m_Aspect;
            m_CustomProjection = other.m_CustomProjection;
            m_Projection = other.m_Projection;
            m_CustomWorldToCamera = other.m_CustomWorldToCamera;
            m_WorldToCamera = other.m_WorldToCamera;
            m_Rect = other.m_Rect;
            m_TargetTexture = other.m_TargetTexture;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            renderingPath = other.renderingPath;
            clearStencilAfterLightingPass = other.clearStencilAfterLightingPass;
            if (transform != null && other.transform != null)
            {
                transform.position = other.transform.position;
                transform.rotation = other.transform.rotation;
                m_GameObject.layer = other.m_GameObject.layer;
            }
        }

        internal static void ResetState()
        {
            s_Cameras.Clear();
            s_Current = null;
        }
    }
}
