using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Validator;

    /// <summary>
    /// Tablet application listing the user's documents (images, maps...), one foldable row per
    /// category; a click on a document opens it in the documents panel through its template.
    /// </summary>
    public class TabletDocumentsApplication : UIApplication, IDocumentContainerApplication
    {
        [Required]
        public TabletDocumentsListDetailsPanel documentScreen;
        [Required]
        public DocumentCategories documentCategories;
        /// <summary>
        /// Parent of the category rows.
        /// </summary>
        [Required]
        public Transform content;
        /// <summary>
        /// A category row: a UIDocumentItem.
        /// </summary>
        [Required]
        public GameObject itemPrefab;
        [Required]
        public UIDocumentItem.IconsData icons;
        /// <summary>
        /// Documents listed from the start (IDocument children).
        /// </summary>
        [Optional]
        public Transform defaultDocuments;

        private List<IDocument> _documents;
        private Dictionary<int, UIDocumentItem> _items;
        private IDocument _selectedDocument;

        public override bool Init(UITablet uiTablet)
        {
            if (!_data.initDone)
            {
                _documents = new List<IDocument>();
                _items = new Dictionary<int, UIDocumentItem>();

                documentScreen.Init(this);

                if (defaultDocuments != null)
                {
                    IDocument[] docs = defaultDocuments.GetComponentsInChildren<IDocument>(true);
                    for (int i = 0; i < docs.Length; i++)
                        AddDocument(docs[i]);
                }

                PostInit(uiTablet);
            }
            return true;
        }

        private int GetCategoryKey(IDocument doc)
        {
            if (doc.category == null)
                return documentCategories.unknownKey;
            return doc.category.categoryHash;
        }

        private UIDocumentItem GetOrCreateItem(int key)
        {
            UIDocumentItem item;
            if (_items.TryGetValue(key, out item) && item != null)
                return item;

            GameObject instance = Instantiate(itemPrefab);
            instance.transform.SetParent(content);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;

            item = instance.GetComponent<UIDocumentItem>();
            item.Init(icons);
            item.SetMainText(documentCategories.GetFormattedCategoryName(key));
            if (item.baseButton != null)
            {
                UIDocumentItem row = item;
                item.baseButton.button.onClick.AddListener(() => row.SwitchFoldoutState());
            }

            _items[key] = item;
            return item;
        }

        /// <summary>
        /// Lists the document under its category; a document already listed is ignored.
        /// </summary>
        public void AddDocument(IDocument doc)
        {
            if (doc == null || _documents.Contains(doc))
                return;

            _documents.Add(doc);

            UIDocumentItem item = GetOrCreateItem(GetCategoryKey(doc));
            Button button = item.AddNewSubEntry(doc);
            if (button != null)
                button.onClick.AddListener(() => OpenDocument(doc));
            item.ShowNewImage();
            item.UpdateComponentHeight();
        }

        /// <summary>
        /// Removes the document; its category row is rebuilt from the documents left, or destroyed
        /// when none is left.
        /// </summary>
        public void RemoveDocument(IDocument doc)
        {
            if (doc == null || !_documents.Remove(doc))
                return;

            if (_selectedDocument == doc)
                _selectedDocument = null;

            int key = GetCategoryKey(doc);
            UIDocumentItem item;
            if (_items.TryGetValue(key, out item))
            {
                _items.Remove(key);
                if (item != null)
                {
                    item.transform.SetParent(null);
                    Destroy(item.gameObject);
                }

                List<IDocument> others = _documents.FindAll(d => GetCategoryKey(d) == key);
                for (int i = 0; i < others.Count; i++)
                {
                    _documents.Remove(others[i]);
                    AddDocument(others[i]);
                }
            }
        }

        /// <summary>
        /// Opens the selected document; the application is shown first if needed.
        /// </summary>
        public void OpenDocument()
        {
            if (_selectedDocument == null)
                return;

            if (!gameObject.activeSelf)
                ShowApplication();

            if (tablet != null)
                tablet.uiTopTitleBar.SwitchHomeToBack();

            ShowDocumentScreen();
            documentScreen.OpenDocument(_selectedDocument);

            UIDocumentItem item;
            if (_items.TryGetValue(GetCategoryKey(_selectedDocument), out item) && item != null)
                item.HideNewImageOnSubDoc(_selectedDocument);
        }

        /// <summary>
        /// Opens a document given from outside (scanned, attached); it is listed first if needed.
        /// </summary>
        public void OpenDocument(IDocument doc)
        {
            if (doc == null)
                return;

            AddDocument(doc);
            _selectedDocument = doc;
            OpenDocument();
        }

        public void ShowDocumentScreen()
        {
            documentScreen.Show();
        }

        /// <summary>
        /// Back from an open document goes to the list; back from the list goes home.
        /// </summary>
        public override void RequestBack()
        {
            if (documentScreen.gameObject.activeSelf)
            {
                documentScreen.Hide(true);
                if (tablet != null)
                    tablet.uiTopTitleBar.SwitchBackToHome();
            }
            else
            {
                base.RequestBack();
            }
        }

        public override void HideApplication()
        {
            if (documentScreen.gameObject.activeSelf)
                documentScreen.Hide(true);
            base.HideApplication();
        }
    }
}
