/*
 * Groups the three corner positions, three normals, per-corner UV arrays and one colour of a
 * single triangle; each corner's UV array can hold coordinates for several channels.
 */
using UnityEngine;
namespace ZALRAZO.CAD.Data
{
	internal sealed class Triangle
	{
		public Vector3 V1;

		public Vector3 V2;

		public Vector3 V3;

		public Vector3 N1;

		public Vector3 N2;

		public Vector3 N3;

		public UV[] UV1;

		public UV[] UV2;

		public UV[] UV3;

		public Color color;

		public Triangle(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 n1, Vector3 n2, Vector3 n3, UV[] uv1, UV[] uv2, UV[] uv3, Color color)
		{
			V1 = v1;
			V2 = v2;
			V3 = v3;

			N1 = n1;
			N2 = n2;
			N3 = n3;

			UV1 = uv1;
			UV2 = uv2;
			UV3 = uv3;

			this.color = color;
		}
	}
}
