/*
 * Stores a triangle's corners with its three edges, computes the area of a triangle from three
 * points, and provides Vector2 and Vector3 equality comparers for collections that hand each
 * comparison to Math3d's equality checks.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace ZALRAZO.Unity
{
	public class Triangle {
		public Vector3 p1, p2, p3;
		public Edge[] edges;

		public Triangle (Vector3 p1, Vector3 p2, Vector3 p3) {
			this.p1 = p1;
			this.p2 = p2;
			this.p3 = p3;
			// Edges are stored as p1-p2, p1-p3, p2-p3, so edges[1] starts at p1 rather than at p3.
			this.edges = new Edge[] { new Edge (p1, p2), new Edge (p1, p3), new Edge (p2, p3) };
		}

		/// <summary>
		/// Heron's formula with p as half the perimeter. Example: sides 3, 4, 5 give p = 6 and
		/// sqrt(6*3*2*1) = 6.
		/// </summary>
		public static float Area (Vector3 A, Vector3 B, Vector3 C) {
			float a = Vector3.Distance (B, A);
			float b = Vector3.Distance (C, A);
			float c = Vector3.Distance (C, B);
			float p = (a + b + c) / 2f;
			// Collinear points give zero, e.g. sides 1, 1, 2 give p = 2 and 2*1*1*0 = 0.
			return Mathf.Sqrt (p * (p - a) * (p - b) * (p - c));
		}
		public override string ToString () {
			// F2 rounds each component to two decimals, so nearby triangles can print identically.
			return string.Format ("{0}/{1}/{2}", p1.ToString ("F2"), p2.ToString ("F2"), p3.ToString ("F2"));
		}
	}

	public class V3Comparer : IEqualityComparer<Vector3> {
		public bool Equals (Vector3 a, Vector3 b) {
			return Math3d.V3Equal (a, b);
		}
		public int GetHashCode (Vector3 a) {
			// Every vector gets the same hash, so a dictionary or hash set decides matches by
			// Equals alone, testing each stored key.
			return 0;
		}
	}

	public class V2Comparer : IEqualityComparer<Vector2> {
		public bool Equals (Vector2 a, Vector2 b) {
			return Math3d.V2Equal (a, b);
		}
		public int GetHashCode (Vector2 a) {
			return 0;
		}
	}
	public class V3ComparerPrecision : IEqualityComparer<Vector3> {
		/// <summary>
		/// Passed unchanged to Math3d.V3Equal on every comparison.
		/// </summary>
		double _sqrPrecision;

		public V3ComparerPrecision (double sqrPrecision) {
			_sqrPrecision = sqrPrecision;
		}

		public bool Equals (Vector3 a, Vector3 b) {
			return Math3d.V3Equal (a, b, _sqrPrecision);
		}
		public int GetHashCode (Vector3 a) {
			return 0;
		}
	}

}
