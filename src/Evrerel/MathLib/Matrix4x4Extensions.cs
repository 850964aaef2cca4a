/*
 * Converts between Unity 4x4 matrices and their parts. It reads a rotation quaternion, a
 * translation and per-row lengths out of a matrix, and it builds rotation, translation, uniform or
 * per-axis scale, z-shear and off-center perspective matrices. None of these static methods keeps
 * any state.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
    public static class Matrix4x4Extensions
    {
        public static Quaternion CalcRotation(this Matrix4x4 matrix)
        {
            // Uses the trace: w = sqrt(1 + m00 + m11 + m22) / 2, and x, y and z are differences of
            // mirrored off-diagonal entries divided by 4w. For the identity matrix, w = 1 and x =
            // y = z = 0. If the trace is -1 or less, w is 0 or NaN and the divisions give infinite
            // or NaN parts.
            float w = Mathf.Sqrt(1f + matrix.m00 + matrix.m11 + matrix.m22) / 2.0f;
            float w4 = (4.0f * w);
            float x = (matrix.m21 - matrix.m12) / w4;
            float y = (matrix.m02 - matrix.m20) / w4;
            float z = (matrix.m10 - matrix.m01) / w4;
            return new Quaternion(x, y, z, w);
        }

        public static Vector3 CalcPosition(this Matrix4x4 matrix)
        {
            // The translation sits in the fourth column, which holds the same entries that
            // Translation writes.
            float x = matrix.m03;
            float y = matrix.m13;
            float z = matrix.m23;
            return new Vector3(x, y, z);
        }

        public static Vector3 CalcScale(this Matrix4x4 m)
        {
            // Each value is the length of one row of the upper 3x3, so Scaling(new Vector3(2, 3,
            // 4)) gives back (2, 3, 4).
            float x = Mathf.Sqrt(m.m00 * m.m00 + m.m01 * m.m01 + m.m02 * m.m02);
            float y = Mathf.Sqrt(m.m10 * m.m10 + m.m11 * m.m11 + m.m12 * m.m12);
            float z = Mathf.Sqrt(m.m20 * m.m20 + m.m21 * m.m21 + m.m22 * m.m22);
            return new Vector3(x, y, z);
        }

        public static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
        {
            // Builds a frustum-to-clip matrix whose row 3 sets w = -z. With left -1, right 1,
            // bottom -1, top 1, near 1 and far 3, the values are x = y = 1, a = b = 0, c = -2 and
            // d = -3. View z = -1 then maps to depth -1, and z = -3 maps to 3 / 3 = 1. Equal
            // bounds on any axis divide by zero.
            float x = (2.0f * near) / (right - left);
            float y = (2.0f * near) / (top - bottom);
            float a = (right + left) / (right - left);
            float b = (top + bottom) / (top - bottom);
            float c = -(far + near) / (far - near);
            float d = -(2.0f * far * near) / (far - near);
            float e = -1.0f;

            return new Matrix4x4()
            {
                [0, 0] = x,
                [0, 1] = 0f,
                [0, 2] = a,
                [0, 3] = 0f,
                [1, 0] = 0f,
                [1, 1] = y,
                [1, 2] = b,
                [1, 3] = 0f,
                [2, 0] = 0f,
                [2, 1] = 0f,
                [2, 2] = c,
                [2, 3] = d,
                [3, 0] = 0f,
                [3, 1] = 0f,
                [3, 2] = e,
                [3, 3] = 0f,
            };
        }

        public static Matrix4x4 Rotation(Quaternion q)
        {
            Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
            return m;
        }

        public static Matrix4x4 Translation(Vector3 xyz)
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m03 = xyz.x;
            m.m13 = xyz.y;
            m.m23 = xyz.z;
            return m;
        }

        public static Matrix4x4 Scaling(float xyz)
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = xyz;
            m.m11 = xyz;
            m.m22 = xyz;
            return m;
        }

        public static Matrix4x4 Scaling(Vector3 xyz)
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = xyz.x;
            m.m11 = xyz.y;
            m.m22 = xyz.z;
            return m;
        }
        public static Matrix4x4 ShearingZ(float x, float y)
        {
            Matrix4x4 m = Matrix4x4.identity;
            // The output z gains x times the first argument plus y times the second, while x and y
            // pass through unchanged.
            m.m20 = x;
            m.m21 = y;
            return m;
        }
    }
}
