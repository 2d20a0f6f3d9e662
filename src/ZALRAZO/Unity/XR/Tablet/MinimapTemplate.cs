using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Validator;

    /// <summary>
    /// Template that shows a map image of the site and, while shown, a marker at the active user's
    /// position: the image spans the world rectangle from the lower-left to the upper-right origin
    /// (x and z of the world).
    /// </summary>
    public class MinimapTemplate : DocTemplate
    {
        [SerializeField, Optional]
        private TabletDocumentsApplication _targetApplication;

        [Required]
        public Image mapImage;
        [Optional]
        public RectTransform userMarker;

        public Vector2 worldLowerLeft { get; private set; }
        public Vector2 worldUpperRight { get; private set; }
        public MinimapDocument document { get; private set; }

        public override IDocumentContainerApplication targetApplication
        {
            get
            {
                if (_targetApplication == null)
                    _targetApplication = GetComponentInParent<TabletDocumentsApplication>(true);
                return _targetApplication;
            }
        }

        /// <summary>
        /// Arguments: the map sprite, the world lower-left and upper-right origins, the document.
        /// </summary>
        public override bool Refresh(params object[] arguments)
        {
            if (arguments == null || arguments.Length < 3 || !(arguments[1] is Vector2) || !(arguments[2] is Vector2))
                return false;

            mapImage.sprite = arguments[0] as Sprite;
            mapImage.preserveAspect = true;
            worldLowerLeft = (Vector2)arguments[1];
            worldUpperRight = (Vector2)arguments[2];
            document = arguments.Length > 3 ? arguments[3] as MinimapDocument : null;

            UpdateUserMarker();
            return true;
        }

        private void Update()
        {
            UpdateUserMarker();
        }

        /// <summary>
        /// Where a world position falls on the map, from (0,0) at the lower-left origin to (1,1)
        /// at the upper-right one.
        /// </summary>
        public Vector2 WorldToMap(Vector3 worldPosition)
        {
            return new Vector2(
                Mathf.InverseLerp(worldLowerLeft.x, worldUpperRight.x, worldPosition.x),
                Mathf.InverseLerp(worldLowerLeft.y, worldUpperRight.y, worldPosition.z));
        }

        private void UpdateUserMarker()
        {
            if (userMarker == null)
                return;

            IUser user = NotifyManager.isInstantiated ? NotifyManager.instance.activeUser : null;
            userMarker.gameObject.SetActive(user != null && user.head != null);
            if (user == null || user.head == null)
                return;

            // The marker is a child of the map image, placed from the image's centre.
            Vector2 mapPosition = WorldToMap(user.head.transform.position);
            Vector2 size = mapImage.rectTransform.sizeDelta;
            userMarker.anchoredPosition = new Vector2((mapPosition.x - 0.5f) * size.x, (mapPosition.y - 0.5f) * size.y);
        }
    }
}
