using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Raised with the tablet application involved.
    /// </summary>
    public delegate void UIApplicationEvent(IApplication application);

    public interface ITransform
    {
        Transform transform { get; }
    }

    public interface IDocument : ITargetInteractive
    {
        DocumentCategoryRef category { get; }

        Sprite uiSpriteNormal { get; }
        Sprite uiSpriteHighlight { get; }

        string documentName { get; }
        string templateName { get; }

        Document.DocumentAction AttatchTemplate();
    }

    public interface IApplication : IGameObject
    {
        /// <summary>
        /// Return false if the application cannot be shown
        /// </summary>
        /// <returns></returns>
        bool ShowApplication();

        /// <summary>
        /// The user has clicked on go back button
        /// </summary>
        void RequestBack();

        void HideApplication();

        UIApplicationData data { get; }
    }

    public interface IDocumentContainerApplication : IGameObject
    {
        /// <summary>
        /// The overload without a document takes no target, unlike OpenDocument(IDocument).
        /// </summary>
        void OpenDocument();
        void OpenDocument(IDocument doc);
        void AddDocument(IDocument doc);
        void RemoveDocument(IDocument doc);
        void ShowDocumentScreen();
    }

    public interface IPanel : ITransform
    {
        PanelData data { get; }

        /// <summary>
        /// Initializes UI elements with reference to parent application
        /// </summary>
        void Init(IApplication parentApplication);

        /// <summary>
        /// hides the panel
        /// </summary>
        bool Hide(bool useEvent = true);

        /// <summary>
        /// Display the panel
        /// </summary>
        bool Show();
    }

    public interface IPopup : IInitable, IGameObject
    {
        UIPopupData data { get; }

        /// <summary>
        /// Show the popup
        /// </summary>
        /// <param name="hideEvent">Event called when the pop up is closed</param>
        bool Show(EmptyEvent hideEvent = null);

        /// <summary>
        /// Hide the popup
        /// </summary>
        /// <param name="callEvent">Call the hide event when the popup is hidden</param>
        void Hide(bool callEvent = true);
    }

    public interface IPrinterItem : IGameObject
    {
        string itemName { get; }
        Sprite previewSprite { get; }
        Material printedMaterial { get; }
        GameObject prefabToGrab { get; }

        /// <summary>
        /// Builds the printed representation from the given mesh.
        /// </summary>
        PrintedDocumentRep PrintItem(Mesh mesh);
    }
}
