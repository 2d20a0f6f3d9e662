using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Colours apply to MeshRenderer materials whose name contains "_editable".
    /// </summary>
    public interface IColorable: ITargetInteractive {
        bool isProxy { get; }

        bool colorableActive { get; set; }

        /// <summary>
        /// Presets are matched by name and material name, not by colour.
        /// </summary>
        List<MonoColorStruct> currentColors { get; set; }

        /// <summary> Key - hash of the editable material name, value - ColorPickerCache (Color, Material) </summary>
        Dictionary<int, List<ColorPickerCache>> cachedColorData { get; }

        /// <summary>
        /// Setup the colorable element based on <see cref="MonoColorStruct"/> configuration
        /// </summary>
        void InitColors();

        /// <summary>
        /// Function used to reset current colors to default
        /// </summary>
        void ResetColors();
    }
}
