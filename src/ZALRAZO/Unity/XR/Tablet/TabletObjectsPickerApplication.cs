/*
 * Spawns pickable objects from buttons found under pool and the optional outsidePool. Each button
 * carries an ObjectPickerElement that, on click, is selected with the user's free hand device, the
 * one not holding the tablet. On a category change, elements of the current category with
 * targetActive set move under content and into _displayedElements, and the rest go back to pool.
 * ShowApplication and every Update set each element in the current category active or inactive to
 * match targetActive. Hovering an element with a preview shows the preview inside a helper sphere,
 * outlines it and spins it until the pointer leaves.
 */
using System.Collections.Generic;
using Snapping = ZALRAZO.Unity.XR.Snapping;
using UnityEngine.UI;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.Tablet
{
    //this script spawns an object (if activated) and moves it with the user device
    public class TabletObjectsPickerApplication : UIApplication
    {
        //object to disable / enable referencing objects this application contains
        [Validator.Required]
        public Transform pool;
        //same as pool, but it's to not forget to put them back inside pool when only inside transform is changed
        [Validator.Optional]
        public Transform outsidePool;
        //object to disable / enable referencing objects available inside the app
        [Validator.Required]
        public Transform content;
        //default prefab that will spawns always the same prefab
        [Validator.Required]
        public GameObject defaultObjectPrefab;
        //content pour application de l'editeur 
        [Validator.Optional]
        public Transform editorContentParent;
        //object que l'on va spawner dans la pool d'element a preview
        [Validator.Required]
        public Transform previewParent;
        //grosse bulle qui est une aide au preview
        [Validator.Required]
        public Transform spherePreview;
        //category handler that contains categories
        [Validator.Required]
        public ApplicationCategoryData categoryData;

        //element spawned in the POOL, represented with their default GameObject
        private ObjectPickerElement[] _elements;
        //Ui that requests the current object to spawn
        private UITopUIs _uiTopUIs;

        //elements displayed for the current category
        private List<ObjectPickerElement> _displayedElements;
        //used to add a "preview phase". In the little preview pannel, the highlighted object takes more space and moves on itself
        private ObjectPickerElement _highlightedElement;

        //shows a preview of the hovered element
        public bool showPreview = true;

        //prepare references
        public override bool Init(UITablet uITablet)
        {
            bool ret = true;
            if (!_data.initDone)
            {
                _uiTopUIs = uITablet.topUIs;
                spherePreview.gameObject.SetActive(false);

                List<UIAdvancedButton> items = new List<UIAdvancedButton>();
                // Buttons from outsidePool come first, so their elements get the lowest indices in
                // _elements.
                if(outsidePool != null)
                {
                    items.AddRange(outsidePool.GetComponentsInChildren<UIAdvancedButton>(true));
                }
                items.AddRange(pool.GetComponentsInChildren<UIAdvancedButton>(true));
                // With no buttons, false is returned and _elements and the category hookup are
                // left unset.
                if (items.Count == 0)
                    ret = false;
                else
                {
                    _displayedElements = new List<ObjectPickerElement>();
                    categoryData.Init();
                    categoryData.OnCategoryChanged += OnCategoryChanged;

                    _elements = new ObjectPickerElement[items.Count];
                    for (int i = 0; i < items.Count; i++)
                    {
                        // A copy of i is captured so each listener keeps its own index instead of
                        // the loop's final value.
                        int saveIndex = i;

                        GameObject element = items[i].gameObject;
                        element.GetComponent<Button>().onClick.AddListener(() => { OnClickButton(saveIndex); });

                        _elements[i] = element.GetComponent<ObjectPickerElement>();
                        // OnSnap and OnRelease are replaced, while OnEnter and OnExit are added
                        // to, so handlers added elsewhere to those two stay.
                        _elements[i].OnSnap = OnObjectSnap;
                        _elements[i].OnRelease = OnObjectRelease;
                        _elements[i].Init(_uiTopUIs, this);
                        if (showPreview)
                        {
                            _elements[i].OnEnter += () => { OnElementEnter(saveIndex); };
                            _elements[i].OnExit += () => { OnElementExit(saveIndex); };
                        }

                        // Elements with no category fall into the default category.
                        if (_elements[i].linkedCategory == null)
                            _elements[i].linkedCategory = categoryData.defaultCategory;

                        // Elements without targetActive start hidden.
                        if (!_elements[i].targetActive)
                            _elements[i].gameObject.SetActive(false);
                    }

                    // Starts on the second category when there is more than one, else on the
                    // default one. The handler is then called directly to place the elements,
                    // since setting currentCategory here does not reach OnCategoryChanged.
                    if (categoryData.categories.Length > 1)
                        categoryData.currentCategory = categoryData.categories[1];
                    else
                        categoryData.currentCategory = categoryData.defaultCategory;
                    categoryData.OnCategoryChanged();
                }

                PostInit(uITablet);
            }
            return ret;
        }

        public override bool ShowApplication()
        {
            // Only elements of the current category are touched; the others keep their active
            // state.
            for (int i = 0; i < _elements.Length; i++)
            {
                if (_elements[i].linkedCategory == categoryData.currentCategory)
                {
                    _elements[i].gameObject.SetActive(_elements[i].targetActive);
                }
            }
            return base.ShowApplication();
        }

        public void OnElementEnter(int index)
        {
            // Elements without a preview show nothing on hover.
            if (_elements[index].preview != null)
            {
                spherePreview.gameObject.SetActive(true);
                _elements[index].preview.gameObject.SetActive(true);
                _highlightedElement = _elements[index];
                // Outlines the whole preview in white with width 5.
                NotifyManager.highlight.OnOutline(_elements[index].preview.gameObject, Color.white, Outline.Mode.OutlineAll, 5.0f);
            }
        }

        public void OnElementExit(int index)
        {
            if(_elements[index].preview != null)
            {
                spherePreview.gameObject.SetActive(false);
                _elements[index].preview.gameObject.SetActive(false);
                _highlightedElement = null;
                NotifyManager.highlight.Off(_elements[index].preview.gameObject);
            }
        }

        public void Update()
        {
            // Only the active state is synced each frame; parenting and _displayedElements change
            // only in OnCategoryChanged.
            if (gameObject.activeInHierarchy)
            {
                for (int i = 0; i < _elements.Length; i++)
                {
                    if (_elements[i].linkedCategory == categoryData.currentCategory)
                    {
                        _elements[i].gameObject.SetActive(_elements[i].targetActive);
                    }
                }

                if (showPreview && _highlightedElement != null)
                {
                    // The sphere turns to face the user's head while the preview spins 30 degrees
                    // per second around its local up axis.
                    spherePreview.LookAt(NotifyManager.instance.activeUser.head.transform);
                    _highlightedElement.preview.transform.localEulerAngles += Vector3.up * Time.deltaTime * 30.0f;
                }
            }
        }

        private IUserDevice GetUserDevice()
        {
            // Returns the hand that is not holding the tablet: the left one if the right device is
            // the tablet, else the right one.
            if (NotifyManager.instance.activeUser.rightDevice is DeviceTablet)
                return NotifyManager.instance.activeUser.leftDevice;
            return NotifyManager.instance.activeUser.rightDevice;
        }

        private void OnClickButton(int index)
        {
            _elements[index].SelectElement(GetUserDevice());
            // Clicking hides the hover preview, because the object is now being picked.
            if(showPreview)
                OnElementExit(index);
        }

        private void OnCategoryChanged()
        {
            // Every element is parented either under content or under pool, so each element ends
            // up in exactly one of them.
            _displayedElements.Clear();
            for (int i = 0; i < _elements.Length; i++)
            {
                if (_elements[i].linkedCategory == categoryData.currentCategory)
                {
                    if (_elements[i].targetActive)
                    {
                        _displayedElements.Add(_elements[i]);
                        _elements[i].transform.SetParent(content);
                    }
                    else
                    {
                        _elements[i].transform.SetParent(pool);
                    }
                }
                else
                {
                    _elements[i].transform.SetParent(pool);
                }
            }
        }

        private void OnObjectSnap(Transform tr, Snapping.SnappingSurface surface)
        {
        }

        private void OnObjectRelease(Transform tr, Snapping.SnappingSurface surface)
        {
        }
    }
}
