// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>4x4 float matrix, column vectors (m{row}{column}); point = M * (x, y, z, 1).</summary>
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public float this[int row, int column]
        {
            get
            {
                switch (row + column * 4)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index.");
                }
            }
            set
            {
                switch (row + column * 4)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index.");
                }
            }
        }

        public Vector4 GetColumn(int index)
        {
            return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        }

        public Vector4 GetRow(int index)
        {
            return new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);
        }

        /// <summary>Rotation part of an affine matrix (scale removed).</summary>
        public Quaternion rotation
        {
            get { return Quaternion.LookRotation(GetColumn(2), GetColumn(1)); }
        }

        /// <summary>Translation, then rotation, then scale applied to a point (scale first in effect).</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            var m = new Matrix4x4();
            m.m00 = (1f - 2f * (yy + zz)) * s.x;
            m.m10 = 2f * (xy + wz) * s.x;
            m.m20 = 2f * (xz - wy) * s.x;
            m.m01 = 2f * (xy - wz) * s.y;
            m.m11 = (1f - 2f * (xx + zz)) * s.y;
            m.m21 = 2f * (yz + wx) * s.y;
            m.m02 = 2f * (xz + wy) * s.z;
            m.m12 = 2f * (yz - wx) * s.z;
            m.m22 = (1f - 2f * (xx + yy)) * s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 Scale(Vector3 v)
        {
            var m = new Matrix4x4();
            m.m00 = v.x;
            m.m11 = v.y;
            m.m22 = v.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>OpenGL-style perspective projection (camera looks down -z, depth to -1..1).</summary>
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            var m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (zFar + zNear) / (zNear - zFar);
            m.m23 = 2f * zFar * zNear / (zNear - zFar);
            m.m32 = -1f;
            return m;
        }

        /// <summary>OpenGL-style orthographic projection.</summary>
        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            var m = new Matrix4x4();
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            m.m33 = 1f;
            return m;
        }

        /// <summary>Affine transform of a point (ignores the projective row).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        /// <summary>Transforms a direction (no translation).</summary>
        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public Matrix4x4 inverse => Inverse(this);

        /// <summary>General inverse by cofactors; a singular matrix gives the zero matrix.</summary>
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            float a2323 = m.m22 * m.m33 - m.m23 * m.m32;
            float a1323 = m.m21 * m.m33 - m.m23 * m.m31;
            float a1223 = m.m21 * m.m32 - m.m22 * m.m31;
            float a0323 = m.m20 * m.m33 - m.m23 * m.m30;
            float a0223 = m.m20 * m.m32 - m.m22 * m.m30;
            float a0123 = m.m20 * m.m31 - m.m21 * m.m30;
            float a2313 = m.m12 * m.m33 - m.m13 * m.m32;
            float a1313 = m.m11 * m.m33 - m.m13 * m.m31;
            float a1213 = m.m11 * m.m32 - m.m12 * m.m31;
            float a2312 = m.m12 * m.m23 - m.m13 * m.m22;
            float a1312 = m.m11 * m.m23 - m.m13 * m.m21;
            float a1212 = m.m11 * m.m22 - m.m12 * m.m21;
            float a0313 = m.m10 * m.m33 - m.m13 * m.m30;
            float a0213 = m.m10 * m.m32 - m.m12 * m.m30;
            float a0312 = m.m10 * m.m23 - m.m13 * m.m20;
            float a0212 = m.m10 * m.m22 - m.m12 * m.m20;
            float a0113 = m.m10 * m.m31 - m.m11 * m.m30;
            float a0112 = m.m10 * m.m21 - m.m11 * m.m20;

            float det = m.m00 * (m.m11 * a2323 - m.m12 * a1323 + m.m13 * a1223)
                      - m.m01 * (m.m10 * a2323 - m.m12 * a0323 + m.m13 * a0223)
                      + m.m02 * (m.m10 * a1323 - m.m11 * a0323 + m.m13 * a0123)
                      - m.m03 * (m.m10 * a1223 - m.m11 * a0223 + m.m12 * a0123);
            if (det == 0f) return new Matrix4x4();
            det = 1f / det;

            var r = new Matrix4x4();
            r.m00 = det * (m.m11 * a2323 - m.m12 * a1323 + m.m13 * a1223);
            r.m01 = det * -(m.m01 * a2323 - m.m02 * a1323 + m.m03 * a1223);
            r.m02 = det * (m.m01 * a2313 - m.m02 * a1313 + m.m03 * a1213);
            r.m03 = det * -(m.m01 * a2312 - m.m02 * a1312 + m.m03 * a1212);
            r.m10 = det * -(m.m10 * a2323 - m.m12 * a0323 + m.m13 * a0223);
            r.m11 = det * (m.m00 * a2323 - m.m02 * a0323 + m.m03 * a0223);
            r.m12 = det * -(m.m00 * a2313 - m.m02 * a0313 + m.m03 * a0213);
            r.m13 = det * (m.m00 * a2312 - m.m02 * a0312 + m.m03 * a0212);
            r.m20 = det * (m.m10 * a1323 - m.m11 * a0323 + m.m13 * a0123);
            r.m21 = det * -(m.m00 * a1323 - m.m01 * a0323 + m.m03 * a0123);
            r.m22 = det * (m.m00 * a1313 - m.m01 * a0313 + m.m03 * a0113);
            r.m23 = det * -(m.m00 * a1312 - m.m01 * a0312 + m.m03 * a0112);
            r.m30 = det * -(m.m10 * a1223 - m.m11 * a0223 + m.m12 * a0123);
            r.m31 = det * (m.m00 * a1223 - m.m01 * a0223 + m.m02 * a0123);
            r.m32 = det * -(m.m00 * a1213 - m.m01 * a0213 + m.m02 * a0113);
            r.m33 = det * (m.m00 * a1212 - m.m01 * a0212 + m.m02 * a0112);
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            r.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30;
            r.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31;
            r.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32;
            r.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33;
            r.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30;
            r.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31;
            r.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32;
            r.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33;
            r.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30;
            r.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31;
            r.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32;
            r.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33;
            r.m30 = a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30;
            r.m31 = a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31;
            r.m32 = a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32;
            r.m33 = a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33;
            return r;
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!this[i & 3, i >> 2].Equals(other[i & 3, i >> 2])) return false;
            }
            return true;
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);

        public override int GetHashCode()
        {
            return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
        }
    }
}
