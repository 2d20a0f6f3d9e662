/*
 * Drives one foldable row of a document list. The row has a header with an icon, text, a "new"
 * marker and an arrow, above a subContent area that holds one sub-entry per added document. Init
 * caches the header parts by child position and must run before the other methods. AddNewSubEntry
 * instantiates a sub-item from IconsData and keeps the document list and subContent children in
 * the same order. It also folds the row. SwitchFoldoutState toggles the sub-entries' visibility,
 * the arrow sprites and the row height.
 */
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.Validator;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIDocumentItem : MonoBehaviour
    {
        const float __SIZE_OF_MAIN = 128f;
        const float __SIZE_OF_SUB = 64f;

        [Serializable]
        public class IconsData
        {
            [Required]
            public GameObject subItemPrefab;

            [Required]
            public Sprite normalRightArrow;
            [Required]
            public Sprite highlightRightArrow;
            [Required]
            public Sprite normalDownArrow;
            [Required]
            public Sprite highlightDownArrow;
        }

        public UIAdvancedButton baseButton;
        public RectTransform subContent;
        public DocumentCategoryRef category;

        #region Preload components
        /// <summary>
        /// Kept parallel to subContent's children: index i here is child i there, which
        /// HideNewImageOnSubDoc relies on.
        /// </summary>
        List<IDocument> _subDocuments;
        RectTransform _rectTransform;
        Text _mainText;
        Image _mainImage;
        Image _mainArrow;
        Image _mainNew;
        #endregion

        #region Settings
        IconsData _iconsData;
        #endregion

        #region State
        /// <summary>
        /// Starts open, so the first AddNewSubEntry folds the row.
        /// </summary>
        bool _foldoutState = true;

        public bool foldoutState
        {
            get
            {
                return _foldoutState;
            }
        }
        #endregion

        #region Structure
        public void Init(IconsData icons)
        {
            _iconsData = icons;

            _rectTransform = transform as RectTransform;
            _subDocuments = new List<IDocument>();
            // The header is found by position: its first child holds the icon at 0, the text at 1,
            // the new marker at 2 and the arrow at 3. A prefab with another order breaks these
            // lookups.
            _mainText = transform.GetChild(0).GetChild(1).GetComponent<Text>();
            _mainImage = transform.GetChild(0).GetChild(0).GetComponent<Image>();
            _mainNew = transform.GetChild(0).GetChild(2).GetComponent<Image>();
            _mainArrow = transform.GetChild(0).GetChild(3).GetComponent<Image>();
        }
        #endregion

        #region Structure
        public void SetMainText(string text)
        {
            _mainText.text = text;
        }

        /// <summary>
        /// Hands the sprite pair to UISubAdvancedImageEntity and shows the normal sprite right
        /// away.
        /// </summary>
        public void SetMainIcon(Sprite normalSprite, Sprite highlightSprite)
        {
            _mainImage.GetComponent<UISubAdvancedImageEntity>().SetSprites(normalSprite, highlightSprite, null);
            _mainImage.sprite = normalSprite;
        }

        public void SetMainArrow(Sprite normalSprite, Sprite highlightSprite)
        {
            _mainArrow.GetComponent<UISubAdvancedImageEntity>().SetSprites(normalSprite, highlightSprite, null);
            _mainArrow.sprite = normalSprite;
        }

        public void HideNewImage()
        {
            _mainNew.gameObject.SetActive(false);
        }

        public void ShowNewImage()
        {
            _mainNew.gameObject.SetActive(true);
        }

        /// <summary>
        /// Matches by reference and hides child 1 of every matching sub-entry, so a document added
        /// twice is cleared in both rows.
        /// </summary>
        public void HideNewImageOnSubDoc(IDocument doc)
        {
            for (int i = 0; i < _subDocuments.Count; i++)
            {
                if (_subDocuments[i] == doc)
                {
                    subContent.GetChild(i).GetChild(1).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Example: open with 3 sub-entries gives 128 + 3 * 64 = 320; folded gives 128 whatever the
        /// count.
        /// </summary>
        float GetTotalHeight()
        {
            if (_foldoutState)
                return __SIZE_OF_MAIN + subContent.childCount * __SIZE_OF_SUB;
            return __SIZE_OF_MAIN;
        }

        public void UpdateComponentHeight()
        {
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, GetTotalHeight());
        }

        /// <summary>
        /// SetMainArrow registers the new arrow pair, then the visible sprite is overridden: the
        /// normal one when onHide is true, the highlighted one otherwise.
        /// </summary>
        public void SwitchFoldoutState(bool onHide = false)
        {
            _foldoutState = !_foldoutState;
            if (_foldoutState)
            {
                subContent.gameObject.SetActive(true);
                SetMainArrow(_iconsData.normalDownArrow, _iconsData.highlightDownArrow);
                if (onHide)
                    _mainArrow.sprite = _iconsData.normalDownArrow;
                else
                    _mainArrow.sprite = _iconsData.highlightDownArrow;
            }
            else
            {
                subContent.gameObject.SetActive(false);
                SetMainArrow(_iconsData.normalRightArrow, _iconsData.highlightRightArrow);
                if (onHide)
                    _mainArrow.sprite = _iconsData.normalRightArrow;
                else
                    _mainArrow.sprite = _iconsData.highlightRightArrow;
            }
            // The height is recomputed on every toggle so the parent layout gets the new size.
            UpdateComponentHeight();
        }

        public Button AddNewSubEntry(IDocument doc)
        {
            _subDocuments.Add(doc);

            // subItemPrefab needs a Button on its root and a Text on its first child.
            GameObject instance = Instantiate(_iconsData.subItemPrefab);
            instance.transform.SetParent(subContent);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;

            // Adding always leaves the row folded: an open row is switched closed and a closed one
            // stays closed.
            if (_foldoutState)
                SwitchFoldoutState();

            // Shows the plain right arrow whether or not a switch happened, replacing the
            // highlighted one the switch sets.
            _mainArrow.sprite = _iconsData.normalRightArrow;

            instance.transform.GetChild(0).GetComponent<Text>().text = doc.documentName;

            return instance.GetComponent<Button>();
        }
        #endregion
    }
}
#pragma warning restore 649
