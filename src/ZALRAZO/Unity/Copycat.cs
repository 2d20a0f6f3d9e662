/*
 * In the editor, mirrors the mesh hierarchy of another GameObject onto this one. When reference
 * differs from the hidden serialized _reference, edit-mode Update deletes the current children and
 * mesh components. It then recursively rebuilds them, copying names, local positions, local
 * rotations, and the shared meshes and materials. At play start, deleteMeshAtStart can remove the
 * copy again.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
  [ExecuteInEditMode()]
  [AddComponentMenu("ZALRAZO/Copycat")]
  public class Copycat : MonoBehaviour
  {
    public GameObject reference;
    /// <summary>
    /// Serialized record of the last reference copied, so the rebuild runs only when the field
    /// changes, not on every editor update.
    /// </summary>
    [HideInInspector] [SerializeField]
    private GameObject _reference;
    public bool deleteMeshAtStart = true;

    void Start()
    {
      if (Application.isPlaying && deleteMeshAtStart)
        DeleteMesh();
    }

    void Update()
    {
      if (Application.isEditor && !Application.isPlaying)
      {
        if (_reference != reference)
        {
          _reference = reference;
          DeleteMesh();
          CopyGameObjectFromTo(_reference, gameObject);
        }
      }
    }

    void DeleteMesh()
    {
      // Children are collected first, because destroying them while enumerating the transform
      // would change the collection being walked.
      System.Collections.Generic.List<GameObject> childs = new System.Collections.Generic.List<GameObject>();
      foreach (Transform child in transform)
        childs.Add(child.gameObject);
      // DestroyImmediate is used because this also runs in edit mode, where deferred Destroy is
      // not allowed.
      childs.ForEach(child => DestroyImmediate(child));

      MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
      if (renderer != null)
        DestroyImmediate(renderer);

      MeshFilter filter = gameObject.GetComponent<MeshFilter>();
      if (filter != null)
        DestroyImmediate(filter);
    }

    public void CopyGameObjectFromTo(GameObject source, GameObject destination)
    {
      if (source && destination)
      {
        foreach (Transform child in source.transform)
        {
          GameObject childGO = child.gameObject;
          GameObject newChildGO = new GameObject(childGO.name);
          newChildGO.transform.parent = destination.transform;
          newChildGO.transform.localPosition = childGO.transform.localPosition;
          newChildGO.transform.localRotation = childGO.transform.localRotation;

          // Grandchildren are rebuilt under each new child before the source's own mesh is copied
          // onto the destination.
          CopyGameObjectFromTo(childGO, newChildGO);
        }

        CopyMeshFromTo(source, destination);
      }
    }

    public static void CopyMeshFromTo(GameObject source, GameObject destination)
    {
      if (source)
      {
        MeshFilter filter = source.GetComponent<MeshFilter>();
        if (filter)
        {
          MeshFilter newFilter = destination.AddComponent<MeshFilter>();
          newFilter.sharedMesh = filter.sharedMesh;

          MeshRenderer renderer = source.GetComponent<MeshRenderer>();
          if (renderer)
          {
            MeshRenderer newRenderer = destination.AddComponent<MeshRenderer>();
            newRenderer.sharedMaterials = renderer.sharedMaterials;
            newRenderer.shadowCastingMode = renderer.shadowCastingMode;
          }
        }
        else
        {
          // The skinned renderer is looked for only when the source has no MeshFilter; a
          // MeshRenderer without a MeshFilter is not copied.
          SkinnedMeshRenderer renderer = source.GetComponent<SkinnedMeshRenderer>();
          if (renderer)
          {
            SkinnedMeshRenderer newRenderer = destination.AddComponent<SkinnedMeshRenderer>();
            newRenderer.sharedMaterials = renderer.sharedMaterials;
            newRenderer.shadowCastingMode = renderer.shadowCastingMode;
            newRenderer.sharedMesh = renderer.sharedMesh;
          }
        }
      }
    }
  }
}
