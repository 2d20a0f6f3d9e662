using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Base of the 2D panels. It counts the panels shown (navigation stays locked while any is) and
    /// the modal ones, and tells listeners when the modal count changes.
    /// </summary>
    public class UIBase : MonoBehaviour
    {
        public delegate void ModalCountChangeEvent(int modalCount);

        /// <summary>
        /// Raised with the new count each time <see cref="modalCount"/> changes.
        /// </summary>
        public static event ModalCountChangeEvent OnModalCountChange;

        private static int _modalCount;

        /// <summary>
        /// Panels shown at the moment.
        /// </summary>
        public static int visibleCount { get; set; }

        /// <summary>
        /// Modal panels shown at the moment.
        /// </summary>
        public static int modalCount
        {
            get { return _modalCount; }
            set
            {
                if (_modalCount != value)
                {
                    _modalCount = value;
                    ModalCountChangeEvent handler = OnModalCountChange;
                    if (handler != null)
                        handler(_modalCount);
                }
            }
        }

        private static ILogger _logger;

        /// <summary>
        /// The "UI" channel; stays null (and is asked again) while no ILogging is registered.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "UI");
                }
                return _logger;
            }
        }
    }
}
