// Stand-in for Unity's engine: Matrix4x4, a 4x4 transform matrix (mRowColumn, column vectors).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		// column-major index, as Unity's: the fields lie in that order
		public float this[int index]
		{
			get { if ((uint)index >= 16) throw new IndexOutOfRangeException(); return Unsafe.Add(ref m00, index); }
			set { if ((uint)index >= 16) throw new IndexOutOfRangeException(); Unsafe.Add(ref m00, index) = value; }
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			Matrix4x4 m;
			m.m00 = (1f - 2f * (y * y + z * z)) * s.x; m.m01 = 2f * (x * y - z * w) * s.y; m.m02 = 2f * (x * z + y * w) * s.z; m.m03 = pos.x;
			m.m10 = 2f * (x * y + z * w) * s.x; m.m11 = (1f - 2f * (x * x + z * z)) * s.y; m.m12 = 2f * (y * z - x * w) * s.z; m.m13 = pos.y;
			m.m20 = 2f * (x * z - y * w) * s.x; m.m21 = 2f * (y * z + x * w) * s.y; m.m22 = (1f - 2f * (x * x + y * y)) * s.z; m.m23 = pos.z;
			m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
			return r;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
			=> new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);

		// Gauss-Jordan with partial pivoting; a singular matrix gives zero, as in Unity
		public Matrix4x4 inverse
		{
			get
			{
				float[,] a = new float[4, 8];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
					a[i, 4 + i] = 1f;
				}
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
					if (Math.Abs(a[p, c]) < 1E-12f) return new Matrix4x4();
					if (p != c) for (int j = 0; j < 8; j++) { float t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
					float d = a[c, c];
					for (int j = 0; j < 8; j++) a[c, j] /= d;
					for (int r = 0; r < 4; r++)
					{
						if (r == c || a[r, c] == 0f) continue;
						float f = a[r, c];
						for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
					}
				}
				Matrix4x4 inv = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++) inv[i, j] = a[i, 4 + j];
				return inv;
			}
		}
	}
}
