/*
 * Collects a colorable object's editable materials, grouped by a hash of the material name, along
 * with their colors at setup time. It also defines a named color entry with versioned binary read
 * and write. SetupCache walks the mesh renderers under an IColorable and returns a dictionary
 * shaped like IColorable.cachedColorData. The extension methods write and read single entries and
 * count-prefixed lists, with field order matching on both sides.
 */
using ZALRAZO.Unity.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    [SerializeField]
    public class ColorPickerCache {
        /// <summary>
        /// SetupCache matches this anywhere in a material name, case-sensitively.
        /// </summary>
        public static readonly string EDITABLE_STRING = "_editable";

        public Color color { get; private set; }
        public Material material { get; private set; }


        /// <summary>
        /// Records the color at construction, so the cached color stays the setup value even if the
        /// material is recolored later.
        /// </summary>
        public ColorPickerCache(Material material) {
            this.material = material;
            this.color = material.color;
        }

        public static Dictionary<int, List<ColorPickerCache>> SetupCache(IColorable colorable) {
            MeshRenderer[] renderers = colorable.transform.GetComponentsInChildren<MeshRenderer>();



            // Renderer count is only a capacity hint; the key count depends on how many distinct
            // editable names there are.
            Dictionary<int, List<ColorPickerCache>> cachedColorData = new Dictionary<int, List<ColorPickerCache>>(renderers.Length);
            for (int i = 0; i < renderers.Length; i++) {
                for (int j = 0; j < renderers[i].sharedMaterials.Length; j++) {
                    // Filtering goes through sharedMaterials; only matching slots are then taken
                    // from materials.
                    if (renderers[i].sharedMaterials[j].name.Contains(EDITABLE_STRING)) {
                        // Unity names per-renderer material copies with " (Instance)"; stripping
                        // it gives a shared material and its copies the same key.
                        var name = renderers[i].sharedMaterials[j].name.Replace(" (Instance)", string.Empty);

                        // Key is 91 plus name.GetHashCode(), so equal names share one list, with
                        // one entry per matching renderer slot.
                        int hashCode = 13;
                        hashCode = hashCode * 7 + name.GetHashCode();

                        // Caches renderers[i].materials[j], the renderer's own copy, so recoloring
                        // a cached material affects only that renderer.
                        if (cachedColorData.ContainsKey(hashCode))
                            cachedColorData[hashCode].Add(new ColorPickerCache(renderers[i].materials[j]));
                        else
                            cachedColorData.Add(hashCode, new List<ColorPickerCache>() { new ColorPickerCache(renderers[i].materials[j]) });


                    }
                }
            }

            return cachedColorData;
        }
    }

    [Serializable]
    public struct MonoColorStruct: IEquatable<MonoColorStruct> {
        /// <summary>
        /// Written first by Write and checked by ReadMonoColorStruct; any other stored value leaves
        /// the entry's fields unread.
        /// </summary>
        internal const int __VERSION = 1;

        public Color color;
        public string name;
        [HideInInspector]
        public string materialName;

        public MonoColorStruct(string name, Color color, string materialName = "") {
            this.name = name;
            this.color = color;
            this.materialName = materialName;
        }

        public MonoColorStruct(MonoColorStruct monoColorStruct, string materialName) {
            this.name = monoColorStruct.name;
            this.color = monoColorStruct.color;
            this.materialName = materialName;
        }

        /// <summary>
        /// resetColor and defaultColor are both transparent black with an empty material name; only
        /// their names tell them apart under ==.
        /// </summary>
        public static MonoColorStruct resetColor => new MonoColorStruct("RESET", new Color(0, 0, 0, 0), string.Empty);

        public static MonoColorStruct defaultColor => new MonoColorStruct("DEFAULT", new Color(0, 0, 0, 0), string.Empty);

        public override int GetHashCode() {
            int hash = 17;

            hash = hash * 23 + color.GetHashCode();
            hash = hash * 23 + (name != null ? name.GetHashCode() : 0);
            hash = hash * 23 + (materialName != null ? materialName.GetHashCode() : 0);

            return hash;

        }

        /// <summary>
        /// Compares only name and materialName, so entries differing just in color are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var m = (MonoColorStruct)obj;
            return m.name == name && m.materialName == materialName;
        }

        public bool Equals(MonoColorStruct mcs) => mcs.name == name && mcs.materialName == materialName;

        public static bool operator ==(MonoColorStruct c1, MonoColorStruct c2) => c1.Equals(c2);

        public static bool operator !=(MonoColorStruct c1, MonoColorStruct c2) => !(c1.Equals(c2));
    }

    public static class MonoColorStructExtension {

        /// <summary>
        /// A negative count yields null, and zero yields an empty list.
        /// </summary>
        public static List<MonoColorStruct> ReadMonoColorStructList(this SerializationReader sr) {
            int num = sr.ReadInt32();
            if (num < 0) {
                return null;
            }
            List<MonoColorStruct> monoColorStructs = new List<MonoColorStruct>(num);
            for (int i = 0; i < num; i++)
                monoColorStructs.Add(sr.ReadMonoColorStruct());

            return monoColorStructs;
        }

        public static MonoColorStruct ReadMonoColorStruct(this SerializationReader sr) {
            // On a version mismatch, the result stays default: null name, transparent black, null
            // materialName.
            MonoColorStruct res = new MonoColorStruct();
            int num = sr.ReadInt32();

            if (num == MonoColorStruct.__VERSION) {
                res.name = sr.ReadString();
                res.color = sr.ReadColor();
            }

            return res;
        }

        public static void Write(this SerializationWriter sw, List<MonoColorStruct> monoColorStructs) {
            sw.Write(monoColorStructs.Count);
            for (int i = 0; i < monoColorStructs.Count; i++)
                sw.Write(monoColorStructs[i]);
        }

        /// <summary>
        /// Keep the order version, name, color in step with ReadMonoColorStruct.
        /// </summary>
        public static void Write(this SerializationWriter sw, MonoColorStruct monoColorStruct) {
            sw.Write(MonoColorStruct.__VERSION);
            sw.Write(monoColorStruct.name);
            sw.Write(monoColorStruct.color);

        }
    }
}
