/*
 * Holds an editable layout type and custom settings on a component and writes them to the shared
 * file through MultiFacer.SaveType when SaveSettings is called, so the next MultiFacer Awake loads
 * that layout.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo {
    [AddComponentMenu("ZALRAZO/XR/Stereo/MultiFacer (Configurator)")]
    public class MultifacerConfigurator : MonoBehaviour {

        #region Fields
        public MultiFacer.Type type;
        public MultiFacer.CaveSettings custom;

        #endregion

        #region Methods
        /// <summary>
        /// Passes custom only for CaveCustom; for every other type only the type name is saved.
        /// </summary>
        public void SaveSettings() {
            MultiFacer.CaveSettings caveSettings = null;
            if(type == MultiFacer.Type.CaveCustom) {
                caveSettings = custom;
            }
            MultiFacer.SaveType(type, caveSettings); 
        }
        #endregion

        #region Monobehaviour
        void OnValidate() {
            if(gameObject.activeInHierarchy && custom != null) {
                // Counts below one are corrected, since zero would divide by zero
                // in the rect math.
                if(custom.displayCount<1) {
                    custom.displayCount=1;
                }
                // Keeps collaborativePosition within 0 to displayCount.
                if(custom.collaborativePosition > custom.displayCount) {
                    custom.collaborativePosition = custom.displayCount;
                }else if(custom.collaborativePosition < 0) {
                    custom.collaborativePosition = 0;
                }
            }
        }
        #endregion

    }
}
