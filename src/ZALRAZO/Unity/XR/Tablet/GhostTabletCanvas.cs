/*
 * Builds a world-space canvas on a given object that mirrors a tablet's layout. CloneFromTablet
 * reads the UITablet under an InteractiveCanvas and copies the canvas size, pivot, scale, rotation
 * and event camera. It then creates or reuses three RectTransform areas (application, home menu
 * and top UIs) on the object's GhostTabletCanvas, and copies each area's layout from the tablet's
 * matching parent through CopyRectTransformData. The component only holds those three references,
 * so a later clone reuses them instead of adding new children. ParentAndResetPosition is a
 * separate static helper that moves a transform under a new parent and zeroes its local placement.
 */
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class GhostTabletCanvas : MonoBehaviour
    {
        /// <summary>
        /// Filled by CloneFromTablet when null; if already assigned, that RectTransform is
        /// re-parented and overwritten rather than replaced.
        /// </summary>
        public RectTransform application;
        public RectTransform homeMenu;
        public RectTransform topUIs;

        #region Helpers
        /// <summary>
        /// objectToLink must already carry a RectTransform and a GhostTabletCanvas, since neither
        /// is added here, and canvas must contain a UITablet, which may be inactive.
        /// </summary>
        public static void CloneFromTablet(GameObject objectToLink, InteractiveCanvas canvas)
        {
            UITablet tablet = canvas.GetComponentInChildren<UITablet>(true);

            // create canvas comp
            Canvas ghostCanvas = objectToLink.GetComponentOrAdd<Canvas>();
            ghostCanvas.renderMode = RenderMode.WorldSpace;
            // Takes the camera from the source Canvas so the ghost uses the same event camera in
            // world space.
            ghostCanvas.worldCamera = canvas.GetComponent<Canvas>().worldCamera;

            // transform the canvas
            RectTransform ghostCanvasRectTransform = objectToLink.transform as RectTransform;
            ghostCanvasRectTransform.sizeDelta = canvas.rectTransform.sizeDelta;
            ghostCanvasRectTransform.pivot = canvas.rectTransform.pivot;
            ghostCanvasRectTransform.localScale = canvas.rectTransform.localScale;
            // Only world rotation is copied here, not position.
            ghostCanvasRectTransform.rotation = canvas.rectTransform.rotation;

            // add the RectTransform to link to
            GhostTabletCanvas ghostTabletCanvas = objectToLink.GetComponent<GhostTabletCanvas>();

            #region Application
            if (ghostTabletCanvas.application == null)
            {
                GameObject app = new GameObject("Application", typeof(RectTransform));
                ghostTabletCanvas.application = app.transform as RectTransform;
            }
            // Parenting comes before the copy because the copied values are local; in the other
            // order, SetParent would change them to keep the world pose.
            ghostTabletCanvas.application.SetParent(objectToLink.transform);
            CopyRectTransformData(ghostTabletCanvas.application, tablet.applicationParent);
            #endregion
            #region Home menu
            if (ghostTabletCanvas.homeMenu == null)
            {
                GameObject app = new GameObject("HomeMenu", typeof(RectTransform));
                ghostTabletCanvas.homeMenu = app.transform as RectTransform;
            }
            ghostTabletCanvas.homeMenu.SetParent(objectToLink.transform);
            CopyRectTransformData(ghostTabletCanvas.homeMenu, tablet.homeMenuParent);
            // The tablet's home menu parent must have a GridLayoutGroup; cell size, spacing and
            // padding are copied so the ghost's children lay out on the same grid.
            GridLayoutGroup og = tablet.homeMenuParent.GetComponent<GridLayoutGroup>();
            GridLayoutGroup ng = ghostTabletCanvas.homeMenu.gameObject.GetComponentOrAdd<GridLayoutGroup>();
            ng.cellSize = og.cellSize;
            ng.spacing = og.spacing;
            ng.padding = og.padding;
            #endregion
            #region Top UIs
            if (ghostTabletCanvas.topUIs == null)
            {
                GameObject app = new GameObject("TopUIs", typeof(RectTransform));
                ghostTabletCanvas.topUIs = app.transform as RectTransform;
            }
            ghostTabletCanvas.topUIs.SetParent(objectToLink.transform);
            GhostTabletCanvas.CopyRectTransformData(ghostTabletCanvas.topUIs, tablet.topUIs.transform as RectTransform);
            #endregion
        }

        /// <summary>
        /// Moves dest to its new parent's origin with no rotation and unit scale, and zeroes
        /// anchoredPosition. dest must be a RectTransform, because the cast would otherwise give
        /// null. TabletToolsPickerApplication uses this to pull tools into its content.
        /// </summary>
        public static void ParentAndResetPosition(Transform dest, Transform newParent)
        {
            dest.SetParent(newParent);
            dest.localPosition = Vector3.zero;
            dest.localRotation = Quaternion.identity;
            dest.localScale = Vector3.one;
            (dest.transform as RectTransform).anchoredPosition = Vector3.zero;
        }

        /// <summary>
        /// Copies the local pose, then the size, pivot and anchors. The values are relative to each
        /// parent, so they match on screen only when both parents have the same layout.
        /// </summary>
        static void CopyRectTransformData(RectTransform dest, RectTransform src)
        {
            // local object with offsets
            dest.localPosition = src.localPosition;
            dest.localRotation = src.localRotation;
            dest.localScale = src.localScale;
            // global
            dest.sizeDelta = src.sizeDelta;
            dest.pivot = src.pivot;
            dest.anchorMax = src.anchorMax;
            dest.anchorMin = src.anchorMin;
        }
        #endregion
    }
}
#pragma warning restore 649
