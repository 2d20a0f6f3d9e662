/*
 * Lets the user pick a color for each editable material group of an object and writes those colors
 * onto an instance of it. Init reads the swatches from the children of content that carry a
 * Button, keeping _colors and _childs index-aligned, and wires each swatch to OnClickColor.
 * SetupColorPickerFromTransform groups a prefab's editable materials by a hash of their cleaned
 * name and builds one category toggle per group. _selectedColors holds one swatch index per
 * category. ApplyColors later maps each material of an instance back to its category through the
 * same hash. SetupColorPicker must run before any swatch click, because OnClickColor writes into
 * _selectedColors.
 */
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletColorPickerPopup : UIPopup
    {
        public EmptyEvent ApplyClickEvent;
        public EmptyEvent ResetClickEvent;
        public EmptyEvent OnColorChanged;

        public Transform content;
        public Transform highlight;
        public Button okButton;
        public Button applyButton;
        public Button resetColorsButton;
        public GameObject lockImage;

        [SerializeField]
        private Text _headerLabel;
        [SerializeField]
        private Text _colorNameLabel;

        /// <summary>
        /// When true, OnClickReset also moves the highlight onto the reset button and selects
        /// MonoColorStruct.resetColor before ResetClickEvent fires; Hide sets it back to false.
        /// </summary>
        public bool stableReset = false;

        public MonoColorStruct selectedColor { get; private set; }

        public Transform categoryParent;
        public GameObject colorCategoryItemPrefab;

        private List<Toggle> _colorCategories;
        /// <summary>
        /// One entry per category, each an index into _colors and _childs, so category c shows
        /// _colors[_selectedColors[c]].
        /// </summary>
        private int[] _selectedColors;
        private int _currentCategory = 0;
        /// <summary>
        /// Index-aligned with _childs: entry i is the color of the swatch transform _childs[i].
        /// </summary>
        private MonoColorStruct[] _colors;
        private MonoColorStruct _selectedColor;
        private Transform[] _childs;

        /// <summary>
        /// Maps a material-name hash to every shared material with that name; the position of a key
        /// in enumeration order is used as its category index in ApplyColors.
        /// </summary>
        private Dictionary<int, List<Material>> _materialsToChange = new Dictionary<int, List<Material>>(new IntComparer());

        private static ILogger _logger;

        public override void Init()
        {
            // The body runs only while data.initDone is false, so repeated calls do not rebuild
            // the swatches.
            if (!data.initDone)
            {
                // Both arrays come from the same scan, so an index from a button click addresses
                // the same swatch in each.
                _colors = GetColors(out _childs);

                for (int i = 0; i < _childs.Length; ++i)
                {
                    Button b = _childs[i].GetComponent<Button>();
                    if (b != null)
                    {
                        // Clearing the listeners first keeps a button from getting a second
                        // handler if this runs again.
                        b.onClick.RemoveAllListeners();
                        // A fresh copy per iteration, so each lambda keeps its own swatch index
                        // rather than the final loop value.
                        int j = i;
                        b.onClick.AddListener(() => OnClickColor(j));
                    }
                }

                resetColorsButton.gameObject.SetActive(false);
                _colorNameLabel.text = string.Empty;
                _headerLabel.text = "Choisir une couleur";

                // Nothing is highlighted and OK stays disabled until the first swatch is chosen;
                // OnClickColor turns both on.
                highlight.gameObject.SetActive(false);
                okButton.interactable = false;

                PostInit();
            }
        }

        /// <summary>
        /// Children without a Button are skipped, so indices count only swatches: children [Label,
        /// Red, Blue] with buttons on the last two give [Red, Blue].
        /// </summary>
        public MonoColorStruct[] GetColors()
        {
            List<MonoColorStruct> colors = new List<MonoColorStruct>(content.childCount);

            for (int i = 0; i < content.childCount; ++i)
            {
                var child = content.GetChild(i);
                Button b = child.GetComponent<Button>();
                if (b != null)
                {
                    colors.Add(new MonoColorStruct(
                        child.name,
                        child.GetComponent<Image>().color,
                        string.Empty));
                }
            }
            return colors.ToArray();
        }

        /// <summary>
        /// Same scan as GetColors, also returning the matching transforms so the highlight can be
        /// moved onto a swatch by index.
        /// </summary>
        public MonoColorStruct[] GetColors(out Transform[] colorTransforms)
        {
            List<MonoColorStruct> colors = new List<MonoColorStruct>(content.childCount);
            List<Transform> colorsTransform = new List<Transform>(content.childCount);

            for (int i = 0; i < content.childCount; ++i)
            {
                var child = content.GetChild(i);
                Button b = child.GetComponent<Button>();
                if (b != null)
                {
                    colorsTransform.Add(child);
                    colors.Add(new MonoColorStruct(
                        child.name,
                        child.GetComponent<Image>().color,
                        string.Empty));
                }
            }
            colorTransforms = colorsTransform.ToArray();
            return colors.ToArray();
        }

        public void SetupColorPickerFromTransform(Transform prefabToSpawn)
        {
            // Each call starts a fresh grouping, so categories from a previous prefab do not carry
            // over.
            _materialsToChange = new Dictionary<int, List<Material>>();

            MeshRenderer[] renderers = prefabToSpawn.GetComponentsInChildren<MeshRenderer>();

            List<string> categories = new List<string>(renderers.Length);

            for (int i = 0; i < renderers.Length; ++i)
            {
                for (int j = 0; j < renderers[i].sharedMaterials.Length; ++j)
                {
                    // Only materials whose name contains ColorPickerCache.EDITABLE_STRING become
                    // categories; all other materials are ignored.
                    if (renderers[i].sharedMaterials[j].name.Contains(ColorPickerCache.EDITABLE_STRING))
                    {
                        // Removing the " (Instance)" suffix lets an instanced material and its
                        // shared original produce the same key.
                        string name = renderers[i].sharedMaterials[j].name.Replace(" (Instance)", string.Empty);

                        // The key is 13 * 7 + name.GetHashCode(), that is 91 plus the name's hash;
                        // ApplyColors computes it the same way, so the two must stay identical.
                        int hash = 13;
                        hash = hash * 7 + name.GetHashCode();
                        Debug.LogFormat("SETUP: {0} : {1}", renderers[i].sharedMaterials[j], renderers[i].sharedMaterials[j].name);

                        // Only the first material with a given key adds a category label. Later
                        // ones just join its list, so the labels follow the order in which keys
                        // were first inserted.
                        if (_materialsToChange.ContainsKey(hash))
                        {
                            _materialsToChange[hash].Add(renderers[i].sharedMaterials[j]);
                        }
                        else
                        {
                            _materialsToChange.Add(hash, new List<Material>() { renderers[i].sharedMaterials[j] });
                            categories.Add(FormatMaterialName(name));
                        }
                    }
                }
            }
            SetupColorPicker(categories.ToArray());
        }

        /// <summary>
        /// A name with '@' that splits into exactly three parts is reduced to its middle part with
        /// the first letter uppercased. Then EDITABLE_STRING is removed and underscores become
        /// spaces, so "x@wall_trim@y" gives "Wall trim".
        /// </summary>
        private string FormatMaterialName(string name)
        {
            if (name.Contains("@"))
            {
                string[] s = name.Split('@');
                if (s.Length == 3)
                {
                    name = s[1];
                    char[] res = name.ToCharArray();
                    res[0] = System.Char.ToUpper(res[0]);
                    name = new string(res);
                }

            }
            return name.Replace(ColorPickerCache.EDITABLE_STRING, string.Empty).Replace("_", " ");
        }

        /// <summary>
        /// Reuses existing category toggles, relabels them and instantiates more only when needed,
        /// hiding surplus ones. A null array yields a single default category.
        /// </summary>
        public void SetupColorPicker(params string[] categories)
        {
            if (categories == null)
            {
                categories = new string[] { "Couleur principale" };
            }

            // Every category starts on swatch 0, the first button child of content.
            _selectedColors = new int[categories.Length];
            for (int i = 0; i < _selectedColors.Length; ++i)
            {
                _selectedColors[i] = 0;
            }

            if (_colorCategories == null)
            {
                _colorCategories = new List<Toggle>(categories.Length);
            }

            if (categories.Length >= _colorCategories.Count)
            {
                ToggleGroup group = categoryParent.GetComponent<ToggleGroup>();

                for (int i = 0; i < _colorCategories.Count; ++i)
                {
                    _colorCategories[i].gameObject.SetActive(true);
                    // The label is the Text on child index 1 of the toggle prefab.
                    _colorCategories[i].transform.GetChild(1).GetComponent<Text>().text = categories[i];
                }

                for (int i = _colorCategories.Count; i < categories.Length; ++i)
                {
                    GameObject colorCat = Instantiate(colorCategoryItemPrefab);
                    colorCat.transform.SetParent(categoryParent);
                    colorCat.transform.localRotation = Quaternion.identity;
                    // After reparenting, the local transform is reset so the new toggle sits at
                    // categoryParent's origin with unit scale and rotation.
                    colorCat.transform.localPosition = Vector3.zero;
                    colorCat.transform.localScale = Vector3.one;

                    colorCat.transform.GetChild(1).GetComponent<Text>().text = categories[i];

                    Toggle t = colorCat.GetComponent<Toggle>();
                    t.isOn = false;
                    t.group = group;

                    int j = i;
                    // The listener fires when the toggle turns on and when it turns off;
                    // OnChangeCategory acts only on the on state.
                    t.onValueChanged.AddListener(b => OnChangeCategory(j));

                    _colorCategories.Add(colorCat.GetComponent<Toggle>());
                }
            }
            else
            {
                for (int i = 0; i < categories.Length; ++i)
                {
                    _colorCategories[i].gameObject.SetActive(true);
                    _colorCategories[i].transform.GetChild(1).GetComponent<Text>().text = categories[i];
                }
                for (int i = categories.Length; i < _colorCategories.Count; ++i)
                {
                    _colorCategories[i].gameObject.SetActive(false);
                }
            }
            // With at least one category, the first is turned on, which fires OnChangeCategory
            // through the toggle group; if it was already on, OnChangeCategory is called directly.
            if (categories.Length > 0)
            {
                bool wasOn = _colorCategories[0].isOn;
                _colorCategories[0].isOn = true;
                if (wasOn)
                {
                    OnChangeCategory(0);
                }
            }
            // Set after the toggle handling, so the first category stays current even if no change
            // event fired.
            _currentCategory = 0;
        }

        /// <summary>
        /// Returns one color per category in category order, looked up through each category's
        /// stored swatch index.
        /// </summary>
        public MonoColorStruct[] GetSelectedColors()
        {
            MonoColorStruct[] colors = new MonoColorStruct[_selectedColors.Length];
            for (int i = 0; i < colors.Length; ++i)
            {
                colors[i] = _colors[_selectedColors[i]];
            }
            return colors;
        }

        /// <summary>
        /// A null instance is ignored. Otherwise currentColors is rebuilt from scratch, and only
        /// materials whose key exists in _materialsToChange are recolored and recorded.
        /// </summary>
        public void ApplyColors(IColorable colorableInstance)
        {
            if (colorableInstance != null)
            {
                colorableInstance.currentColors = new List<MonoColorStruct>();

                var renderers = colorableInstance.transform.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < renderers.Length; ++i)
                {
                    for (int j = 0; j < renderers[i].sharedMaterials.Length; ++j)
                    {
                        if (renderers[i].sharedMaterials[j].name.Contains(ColorPickerCache.EDITABLE_STRING))
                        {
                            string name = renderers[i].sharedMaterials[j].name.Replace(" (Instance)", string.Empty);

                            int hash = 13;
                            hash = hash * 7 + name.GetHashCode();

                            if (_materialsToChange.ContainsKey(hash))
                            {
                                // k is the key's position in enumeration order and so the category
                                // index: with keys A then B, a material keyed B gives k = 1 and
                                // takes _colors[_selectedColors[1]].
                                int k = 0;
                                foreach (var c in _materialsToChange)
                                {
                                    if (c.Key == hash)
                                    {
                                        break;
                                    }
                                    k++;
                                }
                                // Writing through materials rather than sharedMaterials changes
                                // this renderer's own material instances, not the shared assets
                                // that serve as keys.
                                renderers[i].materials[j].color = _colors[_selectedColors[k]].color;
                                colorableInstance.currentColors.Add(new MonoColorStruct(_colors[_selectedColors[k]], name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the default button layout and turns stableReset off before the base popup
        /// hides.
        /// </summary>
        public override void Hide(bool callEvent = true)
        {
            resetColorsButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(true);
            stableReset = false;
            base.Hide(callEvent);
        }

        /// <summary>
        /// Every showing starts with apply hidden, OK visible and the lock overlay removed.
        /// </summary>
        public override bool Show(EmptyEvent hideEvent = null)
        {
            applyButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(true);
            LockColors(false);
            return base.Show(hideEvent);
        }

        public void SetCurrentObjectName(string name)
        {
            _headerLabel.text = string.Format("Choisir une couleur pour l'ojbet {0}", name);
        }

        public void LockColors(bool state)
        {
            lockImage.SetActive(state);
        }

        /// <summary>
        /// Off events from the toggle group are ignored. _currentCategory must be set before
        /// OnClickColor, because that call writes into _selectedColors[_currentCategory]; in the
        /// other order the choice would be stored under the previous category.
        /// </summary>
        public void OnChangeCategory(int index)
        {
            if (_colorCategories[index].isOn)
            {
                Debug.LogFormat("Value changed [{0}] val={1}", index, _colorCategories[index].isOn);

                _selectedColor = _colors[_selectedColors[index]];

                _currentCategory = index;
                OnClickColor(_selectedColors[index]);
            }
        }

        public void OnClickApply()
        {
            if (ApplyClickEvent != null)
            {
                ApplyClickEvent.Invoke();
            }
        }

        /// <summary>
        /// The index addresses _childs and _colors together. The choice is stored for the current
        /// category, the highlight moves onto that swatch, and OnColorChanged fires.
        /// </summary>
        private void OnClickColor(int index)
        {
            if (!highlight.gameObject.activeInHierarchy)
            {
                highlight.gameObject.SetActive(true);
            }
            if (!okButton.interactable)
            {
                okButton.interactable = true;
            }
            highlight.position = _childs[index].position;
            _selectedColor = _colors[index];
            _selectedColors[_currentCategory] = index;

            _colorNameLabel.text = string.Format("Couleur actuelle: {0}", _selectedColor.name);

            if (OnColorChanged != null)
            {
                OnColorChanged.Invoke();
            }
        }

        /// <summary>
        /// Only _selectedColor changes here; no category's entry in _selectedColors is touched.
        /// ResetClickEvent fires whether or not stableReset is set.
        /// </summary>
        public void OnClickReset()
        {
            if (stableReset)
            {
                highlight.position = resetColorsButton.transform.position;
                _selectedColor = MonoColorStruct.resetColor;

                _colorNameLabel.text = "Couleur actuelle: Couleur d'origine";

                if (OnColorChanged != null)
                {
                    OnColorChanged.Invoke();
                }
            }
            if (ResetClickEvent != null)
            {
                ResetClickEvent.Invoke();
            }
        }

        public static ILogger logger
        {
            get
            {
                // Created lazily. If no ILogging implementation is available, _logger stays null
                // and the lookup is tried again on the next access.
                if (_logger == null)
                {
                    var lm = Implementator.Get<ILogging>();
                    if (lm != null)
                    {
                        _logger = lm.Get("UnityLogger", "TABLET");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Because of Conditional, calls to these methods are removed from any code compiled
        /// without the DEBUG_TABLET symbol.
        /// </summary>
        [Conditional("DEBUG_TABLET")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_TABLET")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_TABLET")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
