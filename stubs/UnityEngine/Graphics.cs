// Stand-in for the Unity engine (UnityEngine): Graphics and GL drawing calls, which draw nothing; render targets and clears are tracked.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        // Copies the source's content into the destination (a render texture holds one colour; a
        // Texture2D source leaves its first pixel there). Null is the screen.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null)
            {
                return;
            }
            RenderTexture rt = source as RenderTexture;
            Texture2D t2 = source as Texture2D;
            if (rt != null)
            {
                dest.m_Content = rt.m_Content;
            }
            else if (t2 != null && t2.m_Pixels.Length > 0)
            {
                dest.m_Content = t2.m_Pixels[0];
            }
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            Blit(source, dest);
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
        {
        }
    }

    // Immediate-mode drawing; the matrix stack is kept so that Push/Pop pair up, and vertices go nowhere.
    public static class GL
    {
        public const int QUADS = 7;

        static readonly Stack<Matrix4x4> s_Stack = new Stack<Matrix4x4>();
        static Matrix4x4 s_Matrix = Matrix4x4.identity;
        static bool s_InBegin;

        public static void PushMatrix()
        {
            s_Stack.Push(s_Matrix);
        }

        public static void PopMatrix()
        {
            if (s_Stack.Count == 0)
            {
                Debug.LogError("Matrix stack empty");
                return;
            }
            s_Matrix = s_Stack.Pop();
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            s_Matrix = Matrix4x4.identity;
        }

        public static void Begin(int mode)
        {
            if (s_InBegin)
            {
                Debug.LogError("GL.Begin already called");
            }
            s_InBegin = true;
        }

        public static void End()
        {
            s_InBegin = false;
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
        }

        // Clearing the colour of the active render texture leaves that colour in it.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture rt = RenderTexture.active;
            if (clearColor && rt != null)
            {
                rt.m_Content = backgroundColor;
            }
        }

        internal static void ResetState()
        {
            s_Stack.Clear();
            s_InBegin = false;
            s_Matrix = Matrix4x4.identity;
        }
    }
}
