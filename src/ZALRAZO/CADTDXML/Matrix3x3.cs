/*
 * Holds a row-major 3x3 matrix that can be built from three column vectors or as the Z mirror,
 * multiplied with another, and turned into a Unity Quaternion once it holds a rotation.
 */
using System;
using UnityEngine;

namespace ZALRAZO.CADTDXML
{
	/// <summary>
	/// Row-major 3x3 rotation matrix of the 3DXML RelativeMatrix.
	/// </summary>
	public struct Matrix3x3
	{
		/// <summary>
		/// Field mRC is row R, column C, so m01 is row 0, column 1.
		/// </summary>
		public float m00, m01, m02;
		public float m10, m11, m12;
		public float m20, m21, m22;

		/// <summary>
		/// Mirrors Z: the 3DXML frame is right-handed, the viewer's is left-handed.
		/// </summary>
		public static Matrix3x3 flip
		{
			// Fields left out stay 0, giving diag(1, 1, -1), which negates the z of any vector it
			// multiplies.
			get { return new Matrix3x3 { m00 = 1, m11 = 1, m22 = -1 }; }
		}

		/// <summary>
		/// Each vector fills one column, so the columns are the images of the x, y and z axes.
		/// </summary>
		public static Matrix3x3 CreateFromColumns(Vector3 column0, Vector3 column1, Vector3 column2)
		{
			return new Matrix3x3
			{
				m00 = column0.x, m01 = column1.x, m02 = column2.x,
				m10 = column0.y, m11 = column1.y, m12 = column2.y,
				m20 = column0.z, m21 = column1.z, m22 = column2.z,
			};
		}

		/// <summary>
		/// Row-by-column product: for column vectors, (a * b) v equals a (b v), so b applies first,
		/// and swapping the operands changes the result.
		/// </summary>
		public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
		{
			return new Matrix3x3
			{
				m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20,
				m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
				m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22,
				m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20,
				m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
				m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22,
				m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20,
				m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
				m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22,
			};
		}

		/// <summary>
		/// The rotation as a unit quaternion (the matrix must be a rotation).
		/// </summary>
		public Quaternion GetQuaternion()
		{
			// The branch is picked by the largest of w or one diagonal term, so s is never near
			// zero; for the identity, trace 3 gives s = sqrt(4) * 2 = 4, w = 1 and x = y = z = 0.
			float trace = m00 + m11 + m22;
			float x, y, z, w;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				w = 0.25f * s;
				x = (m21 - m12) / s;
				y = (m02 - m20) / s;
				z = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				// Here the trace is not positive and m00 is the largest diagonal term, so x is the
				// largest component and s equals 4|x|.
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				w = (m21 - m12) / s;
				x = 0.25f * s;
				y = (m01 + m10) / s;
				z = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				w = (m02 - m20) / s;
				x = (m01 + m10) / s;
				y = 0.25f * s;
				z = (m12 + m21) / s;
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				w = (m10 - m01) / s;
				x = (m02 + m20) / s;
				y = (m12 + m21) / s;
				z = 0.25f * s;
			}
			// Unity's constructor takes the components in x, y, z, w order.
			return new Quaternion(x, y, z, w);
		}
	}
}
