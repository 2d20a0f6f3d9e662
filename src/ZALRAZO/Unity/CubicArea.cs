/*
 * Describes an oriented box by its center, Euler rotation and size, optionally relative to a
 * linked Transform. UpdatePoints turns these into eight world corners and six face planes, which
 * isInside and GetRandomPoint read. It must be called again after the box or the transform moves.
 * hash combines name, center, rotation and size, and is recomputed only by CalculateHash. A small
 * struct caches the last size, rotation and center.
 */
using System;
using ZALRAZO.Extensions;
using UnityEngine;

namespace ZALRAZO.Unity
{
  [Serializable]
  public class CubicArea
  {
    public string name = "MyAreaName";
    [SerializeField]
    private Vector3 _center;

    public Vector3 rotation;
    public Vector3 size;

    public bool isLocal;

    public Color color = Color.red;

    public Vector3[] points = new Vector3[8];
    public Plane[] planes = new Plane[6];

    public int hash;

    public CubicArea()
    {
    }

    public CubicArea(Vector3 center, Vector3 rotation, Vector3 size, bool isLocalPosition, Transform linkedTransform)
    {
      this.isLocal = isLocalPosition;
      _center = center;
      this.rotation = rotation;
      this.size = size;
      CalculateHash();
      UpdatePoints(linkedTransform);
    }

    public CubicArea(CubicArea area)
    {
      this.isLocal = area.isLocal;
      name = area.name;
      color = area.color;
      _center = area._center;
      rotation = area.rotation;
      size = area.size;
      CalculateHash();
      // Plane entries are cloned, so the copy's planes are separate objects from the source's.
      CopyPoints(area);
    }

    public Vector3 GetCenter(Transform linkedTransform)
    {
      // TransformPoint applies the transform's position, rotation and scale to the stored center.
      if (this.isLocal && linkedTransform != null)
        return linkedTransform.TransformPoint(_center);
      return _center;
    }

    public Quaternion GetRotation(Transform linkedTransform)
    {
      Quaternion quaternion = Quaternion.Euler(rotation);
      if (this.isLocal && linkedTransform != null)
        quaternion = linkedTransform.rotation * quaternion;
      return quaternion;
    }

    /// <summary>
    /// Starts at corner 0 and moves along the x edge (0→1), the y edge (1→3) and the z edge (0→4),
    /// each by an independent uniform length. For size (2,4,6) the offsets fall in [0,2], [0,4] and
    /// [0,6]. It reads points, so UpdatePoints must have run.
    /// </summary>
    public Vector3 GetRandomPoint()
    {
      Vector3 vec1 = points[1] - points[0];
      float magnitude1 = vec1.magnitude;
      Vector3 vector3 = points[0] + vec1.normalized * UnityEngine.Random.Range(0.0f, magnitude1);
      Vector3 vec2 = points[3] - points[1];
      float magnitude2 = vec2.magnitude;
      Vector3 position = vector3 + vec2.normalized * UnityEngine.Random.Range(0.0f, magnitude2);
      Vector3 vec3 = points[4] - points[0];
      float magnitude3 = vec3.magnitude;
      return position + vec3.normalized * UnityEngine.Random.Range(0.0f, magnitude3);
    }

    public void UpdatePoints(Transform linkedTransform)
    {
      Vector3 extents = size / 2f;
      Vector3 center = GetCenter(linkedTransform);

      // Empty arrays are replaced with full-size ones before the corners and planes are written.
      if (points.Length == 0)
        points = new Vector3[8];

      if (planes.Length == 0)
        planes = new Plane[6];

      Quaternion currentRotation = GetRotation(linkedTransform);
      Vector3 f = currentRotation * Vector3.forward;
      Vector3 u = currentRotation * Vector3.up;
      Vector3 r = currentRotation * Vector3.right;

      // Corners are sign patterns on the half extents: 0 to 3 lie on the +z face and 4 to 7 on the
      // -z face.
      points[0] = center + ApplyRotation(f, u, r, new Vector3(-extents.x, -extents.y, extents.z));
      points[1] = center + ApplyRotation(f, u, r, new Vector3(extents.x, -extents.y, extents.z));
      points[2] = center + ApplyRotation(f, u, r, new Vector3(-extents.x, extents.y, extents.z));
      points[3] = center + ApplyRotation(f, u, r, new Vector3(extents.x, extents.y, extents.z));
      points[4] = center + ApplyRotation(f, u, r, new Vector3(-extents.x, -extents.y, -extents.z));
      points[5] = center + ApplyRotation(f, u, r, new Vector3(extents.x, extents.y, -extents.z));
      points[6] = center + ApplyRotation(f, u, r, new Vector3(-extents.x, extents.y, -extents.z));
      points[7] = center + ApplyRotation(f, u, r, new Vector3(extents.x, -extents.y, -extents.z));

      // Each plane passes through three corners of one face, in order +z, +y, +x, -x, -z, -y. The
      // order of each triple sets the plane orientation that isInside relies on.
      planes[0] = new Plane(points[0], points[1], points[2]);
      planes[1] = new Plane(points[2], points[5], points[6]);
      planes[2] = new Plane(points[1], points[7], points[5]);
      planes[3] = new Plane(points[0], points[2], points[6]);
      planes[4] = new Plane(points[4], points[6], points[7]);
      planes[5] = new Plane(points[0], points[4], points[7]);
    }

    private void CopyPoints(CubicArea cubicArea)
    {
      points = new Vector3[8];
      planes = new Plane[6];

      for (int i = 0; i < 8; i++)
        points[i] = cubicArea.points[i];
      for (int i = 0; i < 6; i++)
        planes[i] = cubicArea.planes[i].Clone() as Plane;
    }

    public bool isInside(Vector3 point)
    {
      bool result = true;
      for (int index = 0; index < 6; ++index)
      {
        // A point is inside only if GetSide is false for all six planes; the first true ends the
        // loop.
        if (planes[index].GetSide(point, 1000))
        {
          result = false;
          break;
        }
      }

      return result;
    }

    public Collider[] FindInside(Transform linkedTransform)
    {
      // The box covers the full size and is oriented by the area's rotation.
      return Physics.OverlapBox(GetCenter(linkedTransform), size / 2, GetRotation(linkedTransform));
    }

    private Vector3 ApplyRotation(Vector3 f, Vector3 u, Vector3 r, Vector3 p)
    {
      // Same as rotating p by the box rotation, written with its right, up and forward axes; for
      // example, p (1,0,0) maps to r.
      return p.x * r + p.y * u + p.z * f;
    }

    public int CalculateHash()
    {
      hash = 13;
      // unchecked lets the multiply-and-add wrap on overflow instead of throwing. color and
      // isLocal do not affect the result.
      unchecked
      {
        hash = (hash * 7) + name.GetHashCode();
        hash = (hash * 7) + _center.GetHashCode();
        hash = (hash * 7) + rotation.GetHashCode();
        hash = (hash * 7) + size.GetHashCode();
      }

      return hash;
    }
  }


  /// <summary>
  /// Snapshot of size, rotation and center. UpdateData with no transform stores the raw unlinked
  /// values.
  /// </summary>
  public struct CubicAreaEditorCachedSettings
  {
    public Vector3 lastSize;
    public Quaternion lastRot;
    public Vector3 lastPos;

    public CubicAreaEditorCachedSettings(Vector3 lastSize, Quaternion lastRot, Vector3 lastPos)
    {
      this.lastSize = lastSize;
      this.lastRot = lastRot;
      this.lastPos = lastPos;
    }

    public void UpdateData(CubicArea cubicArea, Transform linkedTransform = null)
    {
      lastSize = cubicArea.size;
      lastRot = cubicArea.GetRotation(linkedTransform);
      lastPos = cubicArea.GetCenter(linkedTransform);
    }
  }
}
