/*
 * Places a marker mesh at a snapping hit point, colors it through its first child's material, and
 * records and replays its pose and visibility. SetupVisualMark picks color, scale, position and
 * orientation depending on whether a mount point is involved. SaveData captures world position,
 * rotation, lossy scale and active state into a FrameData. LoadData passes a tick and ratio to the
 * replay data so that ReplayUpdateReplaying can blend two loaded frames. Coloring needs the
 * material, which Awake fetches and the color methods fetch again if it is still null.
 */
namespace ZALRAZO.Unity.XR.Snapping
{
    using UnityEngine;

    public class VisualTarget : MonoBehaviour, IReplayable, ZALRAZO.Unity.IGameObject
    {
        /// <summary>
        /// Unity's renderer.material returns a per-renderer copy, so recoloring this marker leaves
        /// other users of the same material asset unchanged.
        /// </summary>
        private Material _mat;

        private ReplayData<VisualTarget.FrameData> data = new ReplayData<VisualTarget.FrameData>();
        /// <summary>
        /// Reused between saves while SaveFrame returns false; set to null once it returns true, so
        /// the next save fills a new instance rather than the one just passed in.
        /// </summary>
        private VisualTarget.FrameData _frameDataCache;
        public string _replayId = string.Empty;

        void Reset()
        {
            // Reset runs when the component is added or reset in the editor, so each marker gets
            // its own GUID-based replay id.
            _replayId = System.Guid.NewGuid().ToString();
        }

        void Awake()
        {
            GetMaterial();
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        private void GetMaterial()
        {
            // Requires child index 0 with a MeshRenderer; Unity throws if the child or the
            // renderer is missing.
            _mat = transform.GetChild(0).GetComponent<MeshRenderer>().material;
        }

        public bool isActive()
        {
            return gameObject.activeInHierarchy;
        }

        public void ChangeVisualMarkColor(Color color)
        {
            if (_mat == null)
            {
                GetMaterial();
            }
            _mat.SetColor(SnappingOptions.colorCacheID, color);
            // The outline keeps the main RGB but uses a fixed, nearly transparent alpha.
            _mat.SetColor(SnappingOptions.outlineCacheID, new Color(color.r, color.g, color.b, 0.0118f));
        }

        public Color GetColor()
        {
            if (_mat == null) GetMaterial();
            return _mat.GetColor(SnappingOptions.colorCacheID);
        }

        public void SetTransformData(Vector3 position, Vector3 hitNormal, Vector3 scale)
        {
            transform.position = position;
            transform.localScale = scale;
            // Premultiplying applies a world-space turn from the current up to the normal, keeping
            // the marker's spin around that axis; up (0,1,0) to normal (1,0,0) is a -90° turn
            // about Z.
            transform.rotation = Quaternion.FromToRotation(transform.up, hitNormal) * transform.rotation;
        }

        /// <summary>
        /// A null surface changes nothing, including visibility, so a previously shown marker stays
        /// shown.
        /// </summary>
        public void SetupVisualMark(SnappingSurface surface, Vector3 point, Vector3 normal, bool isMountPoint, MountPoint currentMountPoint = null, float size = .5f)
        {
            if (surface != null)
            {
                gameObject.SetActive(true);

                if (!isMountPoint)//SnappingPoint
                {
                    ChangeVisualMarkColor(Color.green);
                    transform.localScale = Vector3.one;
                    transform.position = point;
                    transform.rotation = Quaternion.FromToRotation(transform.up, normal) * transform.rotation;
                }
                else//Mountpoint
                {
                    // Applies only when a mount point is given; the fallback branch resets scale
                    // to one.
                    transform.localScale = size * Vector3.one;

                    if (currentMountPoint != null)//If we have a mountpoint
                    {
                        ChangeVisualMarkColor(Color.cyan);
                        transform.position = currentMountPoint.tempWorldPos;
                    }
                    else//no mountpoint -> use normal snappingsurface point
                    {
                        ChangeVisualMarkColor(Color.green);
                        transform.localScale = Vector3.one;
                        transform.position = point;
                        transform.rotation = Quaternion.FromToRotation(transform.up, normal) * transform.rotation;
                    }

                    // A surface-defined direction takes precedence over the hit normal for the
                    // final orientation.
                    if (surface.useUniqueDirection)
                    {
                        transform.rotation = Quaternion.FromToRotation(transform.up, surface.uniqueWorldDirection) * transform.rotation;
                    }
                    else
                    {
                        transform.rotation = Quaternion.FromToRotation(transform.up, normal) * transform.rotation;
                    }
                }
            }
        }

        void OnDestroy()
        {
            // The check skips unregistering when no manager instance exists.
            if (ReplayManager.instance != null)
                ReplayManager.instance.Unregister(this);
        }

        #region Replay
        public void ReplayAwake()
        {

        }

        public void ReplayPreUpdate()
        {

        }

        public void ReplayUpdateRecording()
        {

        }

        /// <summary>
        /// Does nothing until a frame pair is loaded. Ratio 0 gives fd1 and 1 gives fd2; ratio 0.25
        /// between x=0 and x=4 gives x=1.
        /// </summary>
        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                transform.position = Vector3.Lerp(data.fd1.position, data.fd2.position, data.ratio);
                transform.rotation = Quaternion.Lerp(data.fd1.rotation, data.fd2.rotation, data.ratio);
                // lossyScale is recorded, so it is written back as the world scale.
                transform.SetLossyScale(Vector3.Lerp(data.fd1.scale, data.fd2.scale, data.ratio));
                // Visibility is not blended; it follows the earlier frame.
                gameObject.SetActive(data.fd1.visible);
            }
        }

        public void ReplayUpdate()
        {

        }

        public void ReplayPostUpdate()
        {

        }

        /// <summary>
        /// The setter uses "as", so data of another frame type leaves the field null.
        /// </summary>
        public IReplayData replayData { get { return data; } set { data = value as ReplayData<VisualTarget.FrameData>; } }

        public string replayId { get { return _replayId; } set { _replayId = value; } }


        #region FrameStoring
        public void SaveData(long tick, long subtick)
        {
            if (_frameDataCache == null) _frameDataCache = new VisualTarget.FrameData();
            _frameDataCache.position = transform.position;
            _frameDataCache.rotation = transform.rotation;
            // World scale is recorded, matching SetLossyScale on playback.
            _frameDataCache.scale = transform.lossyScale;
            _frameDataCache.visible = gameObject.activeInHierarchy;
            if (data.SaveFrame(tick, subtick, _frameDataCache)) _frameDataCache = null;
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        /// <summary>
        /// Snapshot of one recorded frame; Equals lets identical consecutive frames be recognized.
        /// </summary>
        private class FrameData
        {
            public override bool Equals(object obj)
            {
                bool res = obj is FrameData;
                if (res)
                {
                    // Unity's == on Vector3 and Quaternion is approximate, so tiny differences
                    // still count as equal.
                    if (position != ((FrameData)obj).position) res = false;
                    if (rotation != ((FrameData)obj).rotation) res = false;
                    if (scale != ((FrameData)obj).scale) res = false;
                    if (visible != ((FrameData)obj).visible) res = false;
                }
                return res;
            }
            public override int GetHashCode()
            {
                // Folds each field into the hash with multiply-by-13 steps starting from 23.
                int hashCode = 23;
                hashCode = hashCode * 13 + position.GetHashCode();
                hashCode = hashCode * 13 + rotation.GetHashCode();
                hashCode = hashCode * 13 + scale.GetHashCode();
                hashCode = hashCode * 13 + visible.GetHashCode();
                return hashCode;
            }

            public override string ToString()
            {
                // Visibility is not included in the text.
                return string.Format("{0} Transform: {1} {2} {3}",
                    ReplayManager.prefix,
                    position,
                    rotation,
                    scale);
            }

            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public bool visible;
        }
        #endregion
        #endregion

        Transform ZALRAZO.Unity.IGameObject.transform{get{return transform;}}
        GameObject ZALRAZO.Unity.IGameObject.gameObject {get{return gameObject;}}
        /// <summary>
        /// Explicit interface members forward to the MonoBehaviour's own transform, gameObject and
        /// enabled.
        /// </summary>
        bool ZALRAZO.Unity.IGameObject.enabled{get{return base.enabled;}set{base.enabled = value;}}
    }
}
