/*
 * Prints documents from categories found under _categoriesContent. Image categories show their
 * preview sprites in a reused pool of image buttons, and clicking one moves a highlight frame onto
 * it and enables printing; "other" categories show their own content and print with index 0.
 * Printing asks the category for a PrintedDocumentRep, puts it on the tablet and tweens it out
 * over three seconds with a sound. On completion it counts the print, finalizes the rep with a
 * grab callback, shows the delete button and raises OnDocumentPrinted. Hiding kills a running
 * tween and destroys the held rep; showing resets the buttons and reapplies the category.
 */
using UnityEngine;
using System.Collections.Generic;
using Snapping = ZALRAZO.Unity.XR.Snapping;
using UnityEngine.UI;
using DG.Tweening;

namespace ZALRAZO.Unity.XR.Tablet
{
    //printer for tablet
    public class TabletPrinterApplication : UIApplication
    {
        /// <summary>
        /// Chooses how a category is displayed and printed: from a grid of preview images, or from
        /// the category's own custom content.
        /// </summary>
        public enum ViewType : int
        {
            image = 0,
            other
        }

        //number of completed prints
        private static int _printCounter = 0;

        //size of a preview image
        [SerializeField]
        private Vector2 imageSize = new Vector2(350.0f, 350.0f);
        //tablet device, parent of the printed document
        [SerializeField]
        [Validator.Required]
        private DeviceTablet _tabletDevice;
        //target local position for printed document
        [SerializeField]
        private Vector3 _printedTargetLocalPosition;
        //default printer audio
        [SerializeField]
        [Validator.Required]
        private AudioClip _printerClip;
        //available categories
        [SerializeField]
        [Validator.Required]
        private Transform _categoriesContent;
        //used when an element is selected
        [SerializeField]
        [Validator.Required]
        private RectTransform _highlightedImage;
        //element content container
        [SerializeField]
        [Validator.Required]
        private Transform _contentTransform;
        //button to print the object
        [SerializeField]
        [Validator.Required]
        private Button _printButton;
        //button to delete printed element
        [SerializeField]
        [Validator.Required]
        private Button _deleteButton;
        //object shown while a printed document is waiting
        [SerializeField]
        [Validator.Required]
        public GameObject _hideObject;

        //image cache
        private List<Image> _cachedImages;
        //current printing transition
        private Sequence _currentSequence;
        //current printed document
        public PrintedDocumentRep currentDocumentRep { get; private set; }
        //mesh to use as printing basis
        [Validator.Required]
        public Mesh printedDocumentMesh;

        //ui to play ui sound
        private UITablet _uiTablet;

        //by default, it's -1 (no category)
        private int _currentCategory = -1;
        //selected image (not used for "other" type category)
        private int _selectedImageIndex = -1;

        //returns print counter
        public static int printCounter { get { return _printCounter; } }
        //list of available categories
        public PrinterCategory[] categories { get; private set; }
        //current category
        public int currentCategory { get { return _currentCategory; } }
        //selected image
        public int selectedImageIndex { get { return _selectedImageIndex; } }

        //invoked when the printing is done
        public ObjectEvent OnDocumentPrinted;
        //invoked when the printing starts (before the end)
        public ObjectEvent OnDocumentStartPrint;

        //setup references
        public override bool Init(UITablet uiTablet)
        {
            bool ret = true;
            // Setup runs once per initDone state; a second call returns true without work.
            if(!data.initDone)
            {
                _uiTablet = uiTablet;
                // The counter is static and shared by all instances, so initializing any printer
                // resets it to zero.
                _printCounter = 0;
                _cachedImages = new List<Image>(10);
                categories = _categoriesContent.GetComponentsInChildren<PrinterCategory>();
                if (categories.Length == 0)
                    ret = false;
                else
                {
                    for (int i = 0; i < categories.Length; i++)
                    {
                        categories[i].Init();
                    }
                    // Starting state: print disabled, delete hidden, the highlight sized like an
                    // image, hidden and parked under this app, and the hide object off.
                    _printButton.interactable = false;
                    _deleteButton.gameObject.SetActive(false);
                    _highlightedImage.sizeDelta = imageSize;
                    UpdateSelection(-1);
                    _hideObject.SetActive(false);
                }

                PostInit(uiTablet);
            }
            return ret;
        }

        //change current category
        public void ChangeCategory(int index)
        {
            // Clears the selection and disables printing, then hides the previous category's
            // custom content if it has one; -1 means no category was chosen yet.
            UpdateSelection(-1);
            _printButton.interactable = false;
            _selectedImageIndex = -1;
            if (_currentCategory != -1 && categories[_currentCategory].customInteractiveContent != null)
                categories[_currentCategory].customInteractiveContent.SetActive(false);
            _currentCategory = index;

            switch (categories[index].viewType)
            {
                //if the category uses images
                case ViewType.image:
                {
                        // The image cache only grows. With 4 cached and 6 sprites, the 4 are shown
                        // and 2 created at indices 4 and 5; switching to 3 sprites later hides
                        // indices 3 to 5 and shows 0 to 2.
                        if (categories[index].previewSprites.Length > _cachedImages.Count)
                        {
                            for (int i = 0; i < _cachedImages.Count; i++)
                            {
                                _cachedImages[i].gameObject.SetActive(true);
                            }

                            for (int i = _cachedImages.Count; i < categories[index].previewSprites.Length; i++)
                            {
                                // Each new slot is an Image with a Button, sized like imageSize,
                                // whose click passes its own index.
                                GameObject go = new GameObject("PrinterImage", typeof(Image), typeof(Button));
                                go.transform.SetParent(_contentTransform);
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localScale = Vector3.one;
                                go.transform.localRotation = Quaternion.identity;
                                (go.transform as RectTransform).sizeDelta = imageSize;
                                Button button = go.GetComponent<Button>();
                                // The loop index is copied so each listener keeps its own slot
                                // number.
                                int save = i;
                                button.onClick.AddListener(() => { OnClickContentImage(save); });
                                _cachedImages.Add(go.GetComponent<Image>());
                            }
                        }
                        else
                        {
                            for (int i = categories[index].previewSprites.Length; i < _cachedImages.Count; i++)
                            {
                                _cachedImages[i].gameObject.SetActive(false);
                            }

                            for (int i = 0; i < categories[index].previewSprites.Length; i++)
                            {
                                _cachedImages[i].gameObject.SetActive(true);
                            }
                        }

                        for (int i = 0; i < categories[index].previewSprites.Length; i++)
                        {
                            // Only the first N slots get sprites; hidden slots keep their old
                            // sprites.
                            _cachedImages[i].sprite = categories[index].previewSprites[i];
                        }

                        _selectedImageIndex = -1;
                    }
                break;

                //if the category uses a special type
                case ViewType.other:
                    {
                        // Requires customInteractiveContent to be set. Index 0 is used as the
                        // selection, so printing is enabled at once and all image slots are
                        // hidden.
                        categories[index].customInteractiveContent.SetActive(true);
                        _selectedImageIndex = 0;
                        _printButton.gameObject.SetActive(true);
                        _printButton.interactable = true;
                        for (int i = 0; i < _cachedImages.Count; i++)
                        {
                            _cachedImages[i].gameObject.SetActive(false);
                        }
                    }
                    break;
            }
        }

        //move image item highlight at index
        private void UpdateSelection(int index)
        {
            // A non-negative index must be below the cache count: the highlight is parented to
            // that image and centered. A negative index hides it and parks it under this app.
            _selectedImageIndex = index;

            if (_selectedImageIndex >= 0)
            {
                _highlightedImage.gameObject.SetActive(true);
                _highlightedImage.SetParent(_cachedImages[index].transform);
                _highlightedImage.localPosition = Vector3.zero;
            }
            else
            {
                _highlightedImage.gameObject.SetActive(false);
                _highlightedImage.SetParent(transform);
            }
        }

        //called when clicked on a category button
        public void OnClickPrinterItem(int index)
        {
            // Only clears the stored index; the highlight and the print button are left unchanged.
            _selectedImageIndex = -1;
        }

        //called when a content item is selected
        public void OnClickContentImage(int index)
        {
            UpdateSelection(index);
            _printButton.gameObject.SetActive(true);
            _printButton.interactable = true;
        }

        //called when printing button is pressed
        public void OnClickPrint()
        {
            // The print button is hidden while a document prints, and the hide object shows that a
            // printed document is waiting.
            _printButton.interactable = false;
            _printButton.gameObject.SetActive(false);
            _hideObject.SetActive(true);

            currentDocumentRep = categories[_currentCategory].PrintItem(_selectedImageIndex, printedDocumentMesh);
            currentDocumentRep.transform.SetParent(_tabletDevice.transform);
            // The rep starts at the tablet's origin, turned 180 degrees around z and squeezed to
            // 0.69 in x. The joined tweens move it to _printedTargetLocalPosition and scale it to
            // 1 together over 3 seconds, linearly.
            currentDocumentRep.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            currentDocumentRep.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
            currentDocumentRep.transform.localScale = new Vector3(0.69f, 1.0f, 1.0f);

            //tweens
            Sequence seq = DOTween.Sequence();
            AudioManager.instance.PlayOneShot(_printerClip, _uiTablet.transform, AudioManager.AudioGroup.SFX);
            seq.Append(currentDocumentRep.transform.DOLocalMove(_printedTargetLocalPosition, 3.0f).SetEase(Ease.Linear));
            seq.Join(currentDocumentRep.transform.DOScale(Vector3.one, 3.0f).SetEase(Ease.Linear));
            // Image categories drop the highlight after printing, while "other" categories keep
            // their state.
            switch (categories[_currentCategory].viewType)
            {
                case ViewType.image:
                    UpdateSelection(-1);
                    break;
                case ViewType.other:
                    break;
            }

            // Fires before the tween runs, so listeners get the rep while it is still moving.
            if (OnDocumentStartPrint != null)
                OnDocumentStartPrint(currentDocumentRep);

            // Runs only if the tween finishes. It counts the print, finalizes the rep with the
            // grab callback, clears the stored sequence and shows the delete button before
            // notifying.
            seq.OnComplete(() => { _printCounter++; currentDocumentRep.FinalizePrinting(OnDocumentRepGrabbed); _currentSequence = null; _deleteButton.gameObject.SetActive(true); if (OnDocumentPrinted != null) OnDocumentPrinted(currentDocumentRep); });
            // Kept so HideApplication can stop a print in progress.
            _currentSequence = seq;
        }

        private void OnDocumentRepGrabbed()
        {
            // Once the printed document is grabbed, the waiting object and the delete button go
            // away.
            _hideObject.SetActive(false);
            _deleteButton.gameObject.SetActive(false);
        }

        //called when delete button is pressed
        public void OnClickDeletePrintedElement()
        {
            // Requires a printed rep. Its target object is unregistered from replay if it is
            // replayable, then destroyed along with the rep.
            _hideObject.SetActive(false);
            if (currentDocumentRep.targetDefaultObject != null)
            {
                if (currentDocumentRep.targetDefaultObject.GetComponent<IReplayable>() != null)
                    ReplayManager.instance.Unregister(currentDocumentRep.targetDefaultObject.GetComponent<IReplayable>());
                Destroy(currentDocumentRep.targetDefaultObject);
            }
            Destroy(currentDocumentRep.gameObject);
            _deleteButton.gameObject.SetActive(false);
            currentDocumentRep = null;
        }

        //reinit on hide
        public override void HideApplication()
        {
            base.HideApplication();
            // Killing the tween stops OnComplete, so an interrupted print is not counted. Any rep
            // still referenced, finished or not, is destroyed, but its target object is not.
            if (_currentSequence != null)
            {
                _currentSequence.Kill();
                _currentSequence = null;
            }
            if (currentDocumentRep != null)
            {
                Destroy(currentDocumentRep.gameObject);
                currentDocumentRep = null;
            }

        }

        //reset selection on show
        public override bool ShowApplication()
        {
            // Without a category, only the selection and flags are reset; otherwise ChangeCategory
            // rebuilds the view of the saved category.
            base.ShowApplication();
            if (_currentCategory == -1)
            {
                UpdateSelection(-1);
                _hideObject.SetActive(false);
                _currentCategory = -1;
                _selectedImageIndex = -1;
            }
            else
            {
                _hideObject.SetActive(false);
                ChangeCategory(_currentCategory);
            }
            // This runs after ChangeCategory, so the print button always comes back visible but
            // disabled and the delete button hidden.
            _printButton.gameObject.SetActive(true);
            _printButton.interactable = false;
            _deleteButton.gameObject.SetActive(false);
            return true;
        }
    }
}
