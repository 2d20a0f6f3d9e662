using UnityEngine;

namespace ZALRAZO.Unity
{
    // The wrapper interfaces are in ZALRAZO.Unity, where all their callers find them.

    /// <summary>
    /// A 3D TextMesh Pro text seen without the TextMesh Pro types (font: a TMP_FontAsset).
    /// </summary>
    public interface ITextMeshPro_Wrapper : IGameObject
    {
        string text { get; set; }
        Color color { get; set; }
        float fontSize { get; set; }
        MeshRenderer meshRenderer { get; }
        ScriptableObject font { get; set; }
    }

    /// <summary>
    /// A canvas TextMesh Pro text seen without the TextMesh Pro types.
    /// </summary>
    public interface ITextMeshProUGUI_Wrapper : IGameObject
    {
        string text { get; set; }
        Color color { get; set; }
    }

    /// <summary>
    /// A TextMesh Pro input field seen without the TextMesh Pro types.
    /// </summary>
    public interface ITextMeshProInputField_Wrapper : IGameObject
    {
        string text { get; set; }
        bool interactable { get; set; }
    }

    /// <summary>
    /// An Ultimate Rope seen without the plug-in's types (no member is used yet).
    /// </summary>
    public interface IUltimateRope_Wrapper
    {
    }
}

namespace ZALRAZO.Unity.Interfaces
{
    /// <summary>
    /// The namespace imported by the wrappers' files and some of their users; the interfaces
    /// themselves are in ZALRAZO.Unity, so this class only makes the namespace exist.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
