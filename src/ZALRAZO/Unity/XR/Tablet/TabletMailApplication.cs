/*
 * Keeps a list of mail documents and a parallel list of list rows spawned under _content, so one
 * index (_selectedIndex) addresses both a document and its row. Init gathers the MailDocument
 * children of _defaultMails, sets their dates and adds a row for each. It then loads more mails
 * from "mails.json", either at once if a user is already active or on the first
 * "active_user_change" message. Clicking a row, or scanning a mail, sets the index; OpenDocument
 * then shows that mail in mailScreen, marks it opened and swaps its row icon to the opened
 * sprites. GenerateDefaultJSON writes the mail data of every child of _defaultMails back to that
 * file.
 */
using UnityEngine;
using System.Collections.Generic;
using Snapping = ZALRAZO.Unity.XR.Snapping;
using UnityEngine.UI;
using Globalization = System.Globalization;

namespace ZALRAZO.Unity.XR.Tablet
{
    //used for mail application for tablet, contains mails, opening document, etc.
    public class TabletMailApplication : UIApplication
    {
        //reference to the mail screen
        [Validator.Required]
        public TabletMailListDetailsPanel mailScreen;

        //parent object of the spawned mails
        [SerializeField]
        [Validator.Required]
        private Transform _content;
        /// <summary>
        /// Row icon sprites: the closed pair is for unread mails and the opened pair for read ones;
        /// each pair gives the normal and highlight sprite handed to UISubAdvancedImageEntity.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        private Sprite _openedSpriteNormal;
        [SerializeField]
        [Validator.Required]
        private Sprite _openedSpriteHighlight;
        [SerializeField]
        [Validator.Required]
        private Sprite _closedSpriteNormal;
        [SerializeField]
        [Validator.Required]
        private Sprite _closedSpriteHighlight;
        //parent object of default mails
        [SerializeField]
        [Validator.Required]
        private Transform _defaultMails;
        //mail item prefab, spawned when an item is added
        [SerializeField]
        [Validator.Required]
        private GameObject _itemPrefab;

        //document list
        private List<MailDocument> _documents;
        //current selected index
        private int _selectedIndex;
        //item list
        private List<Transform> _items;

        //tablet ui, used for the title bar
        private UITablet _uiTablet;

        //return readonly documents
        public IEnumerable<MailDocument> documents { get { return _documents.AsReadOnly(); } }
        //returns selected mail doc if valid
        public MailDocument selectedDocument { get { if (_selectedIndex >= 0 && _selectedIndex < _documents.Count) return _documents[_selectedIndex]; return null; } }

        /// <summary>
        /// Collects mailData from each child of _defaultMails that has a MailDocument. Mails loaded
        /// by SetupMails are parented there too, so they are included.
        /// </summary>
        public void GenerateDefaultJSON()
        {
            List<MailData> datas = new List<MailData>();
            for (int i = 0; i < _defaultMails.childCount; i++)
            {
                if (_defaultMails.GetChild(i).GetComponent<MailDocument>() != null)
                {
                    datas.Add(_defaultMails.GetChild(i).GetComponent<MailDocument>().mailData);
                }
            }

            // With no mail found, nothing is written and any existing file is left as it was.
            if (datas.Count > 0)
            {
                MailData.GenerateFile(datas, "mails.json");
            }
        }

        public override bool Init(UITablet uiTablet)
        {
            bool ret = true;
            // Setup runs only while initDone is false; a repeated call skips it and returns true.
            if(!_data.initDone)
            {
                _uiTablet = uiTablet;
                _items = new List<Transform>();
                mailScreen.Init(this);

                _documents = new List<MailDocument>();
                for (int i = 0; i < _defaultMails.childCount; i++)
                {
                    IDocument baseDoc = _defaultMails.GetChild(i).GetComponent<IDocument>();
                    if(baseDoc != null)
                    {
                        MailDocument doc = baseDoc as MailDocument;
                        // A fixed editorDate is parsed with the French culture, so day and month
                        // are read in that order; otherwise the date is set 2 to 47 whole hours
                        // before now, since Random.Range with ints excludes the upper bound.
                        if (!doc.mailData.useRandomDate)
                            doc.mailData.date = System.DateTime.Parse(doc.mailData.editorDate, new Globalization.CultureInfo("fr-FR"));
                        else
                            doc.mailData.date = System.DateTime.Now - System.TimeSpan.FromHours(Random.Range(2, 48));
                        AddDocument(baseDoc);
                        _selectedIndex = _items.Count - 1;
                    }
                    _selectedIndex = 0;
                }

                // The file is read only once a user is active; until then the app subscribes and
                // waits for the user change message.
                if (NotifyManager.instance.activeUser != null)
                {
                    SetupMails();
                }
                else
                {
                    NotifyManager.instance.OnMessage += OnMessage;
                }

                // Only default mails count here when loading was deferred, because the file has
                // not been read yet.
                if (_documents.Count == 0)
                    ret = false;

                PostInit(uiTablet);
            }
            return ret;
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Unsubscribing after the first user change makes the file load happen only once.
            if (message == "active_user_change")
            {
                SetupMails();
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        void OnDestroy()
        {
            // Unsubscribes only while playing and while the notify manager still exists.
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated && NotifyManager.instance)
                NotifyManager.instance.OnMessage -= OnMessage;
        }

        private void SetupMails()
        {
            // Each file record is skipped when an existing document's mailData is == to it, so
            // calling this twice adds no duplicate rows for those records.
            MailData[] datas = MailData.ReadFile("mails.json");
            if (datas != null)
            {
                for (int i = 0; i < datas.Length; i++)
                {
                    bool addData = true;
                    for (int j = 0; j < _documents.Count; j++)
                    {
                        if(_documents[j].mailData == datas[i])
                        {
                            addData = false;
                            break;
                        }
                    }

                    if (addData == false) continue;

                    // The new object gets SnappingSettings and MailDocument and is placed under
                    // _defaultMails, which makes it part of the defaults that GenerateDefaultJSON
                    // writes out.
                    GameObject obj = new GameObject("MailData", typeof(Snapping.SnappingSettings), typeof(MailDocument));
                    obj.transform.SetParent(_defaultMails);
                    MailDocument doc = obj.GetComponent<MailDocument>();
                    doc.mailData = datas[i];
                    AddDocument(doc);
                    _selectedIndex = _items.Count - 1;
                }
            }
        }
        //hide mail screen
        public override void RequestBack()
        {
            // Hides the mail screen and turns the title bar's back button back into home.
            mailScreen.Hide(true);
            _uiTablet.uiTopTitleBar.SwitchBackToHome();
        }
        //select document at index
        public void SelectDocument(int index)
        {
            // The index must be valid in both _documents and _items, because OpenDocument indexes
            // them directly.
            _selectedIndex = index;
            OpenDocument();
        }
        //open selected document
        public void OpenDocument()
        {
            _uiTablet.uiTopTitleBar.SwitchHomeToBack();
            // The row icon is reached as row child 0, then its child 0, the same icon object
            // AddDocument sets; switching to the opened sprites marks the mail as read in the
            // list.
            mailScreen.OpenDocument(_documents[_selectedIndex]);
            _documents[_selectedIndex].mailData.opened = true;
            _items[_selectedIndex].GetChild(0).GetChild(0).GetComponent<Image>().sprite = _openedSpriteNormal;
            _items[_selectedIndex].GetChild(0).GetChild(0).GetComponent<UISubAdvancedImageEntity>().SetSprites(_openedSpriteNormal, _openedSpriteHighlight);
        }
        //mail application implements scanned behavior
        public void OpenDocument(IDocument scannedDocument)
        {
            // Documents that are not MailDocument are ignored, and nothing opens.
            if (scannedDocument is MailDocument)
            {
                MailDocument tmp = scannedDocument as MailDocument;
                if (!_documents.Contains(tmp))
                {
                    // The index is taken before adding; AddDocument appends to both lists, so for
                    // example with 3 mails the new one lands at index 3.
                    _selectedIndex = _documents.Count;
                    AddDocument(tmp);
                }
                else
                {
                    // A mail already in the list is found by reference and reopened at its current
                    // position.
                    for (int i = 0; i < _documents.Count; i++)
                    {
                        if (_documents[i] == tmp)
                        {
                            _selectedIndex = i;
                            break;
                        }

                    }
                }

                OpenDocument();
            }
        }
        public void AddDocument(IDocument doc)
        {
            // A document already in the list is ignored, so each mail has one row.
            if (doc is MailDocument)
            {
                MailDocument tmp = doc as MailDocument;
                if (_documents.Contains(tmp)) return;

                _documents.Add(tmp);
                // Scale, rotation and z are reset after parenting, so the row sits flat in the
                // list whatever the prefab's own transform is; x and y are kept.
                GameObject clone = Instantiate(_itemPrefab);
                clone.transform.SetParent(_content);
                clone.transform.localScale = Vector3.one;
                clone.transform.localPosition = new Vector3(clone.transform.localPosition.x, clone.transform.localPosition.y, 0.0f);
                clone.transform.localRotation = Quaternion.identity;
                // Row layout under child 0: child 0 is the icon, 1 the sender, 2 the title, 3 the
                // date and 4 the attachment marker.
                Transform child = clone.transform.GetChild(0);
                child.GetChild(1).GetComponent<Text>().text = MailData.GetFormattedMail(tmp.mailData.sender);
                child.GetChild(2).GetComponent<Text>().text = tmp.mailData.title;
                // The date is shown as day, short month name and year in French.
                child.GetChild(3).GetComponent<Text>().text = tmp.mailData.date.ToString("d MMM yyyy", Globalization.CultureInfo.CreateSpecificCulture("fr-FR"));
                // The attachment marker shows when either an attached document or an attached
                // image is set.
                child.GetChild(4).gameObject.SetActive(tmp.mailData.attachedDocument != null || tmp.mailData.attachedImage != null);
                Button _switcherButton = clone.transform.GetChild(0).GetComponent<Button>();
                if (tmp.mailData.opened)
                {
                    child.GetChild(0).GetComponent<Image>().sprite = _openedSpriteNormal;
                    child.GetChild(0).GetComponent<UISubAdvancedImageEntity>().SetSprites(_openedSpriteNormal, _openedSpriteHighlight);
                }
                else
                {
                    child.GetChild(0).GetComponent<Image>().sprite = _closedSpriteNormal;
                    child.GetChild(0).GetComponent<UISubAdvancedImageEntity>().SetSprites(_closedSpriteNormal, _closedSpriteHighlight);
                }

                // The click handler looks up the item's current position, so removing an earlier
                // item later still selects the right entry.
                Transform saveItem = clone.transform;
                _switcherButton.onClick.AddListener(() => { SelectDocument(_items.IndexOf(saveItem)); });
                // The row is appended right after its document, which keeps the two lists in step.
                _items.Add(clone.transform);
            }
        }

        public void RemoveDocument(IDocument doc)
        {
            // The row and the document are removed at the same index, which keeps the two lists
            // parallel.
            if (doc is MailDocument)
            {
                for (int i = 0; i < _documents.Count; i++)
                {
                    if (_documents[i] == (MailDocument)doc)
                    {
                        Destroy(_items[i].gameObject);
                        _items.RemoveAt(i);
                        _documents.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Inverts the RGB of the row's image and of its first child's text; the three-argument
        /// Color sets alpha to 1.
        /// </summary>
        public void OnEnterItem(Transform item)
        {
            Image img = item.GetComponent<Image>();
            img.color = new Color(1.0f - img.color.r, 1.0f - img.color.g, 1.0f - img.color.b);
            Text txt = item.GetChild(0).GetComponent<Text>();
            txt.color = new Color(1.0f - txt.color.r, 1.0f - txt.color.g, 1.0f - txt.color.b);
        }
        /// <summary>
        /// Applies the same inversion as OnEnterItem, so leaving restores the colors; for example,
        /// red 0.2 becomes 0.8 on enter and 0.2 again on exit.
        /// </summary>
        public void OnExitItem(Transform item)
        {
            Image img = item.GetComponent<Image>();
            img.color = new Color(1.0f - img.color.r, 1.0f - img.color.g, 1.0f - img.color.b);
            Text txt = item.GetChild(0).GetComponent<Text>();
            txt.color = new Color(1.0f - txt.color.r, 1.0f - txt.color.g, 1.0f - txt.color.b);
        }

        /// <summary>
        /// Adds the released document to the list, then removes this handler from its MovingObject
        /// so it runs once for that release.
        /// </summary>
        private void OnReleaseDocumentFromSnapping(Transform transform, Snapping.SnappingSurface surface)
        {
            AddDocument(transform.GetComponent<IDocument>());
            Snapping.MovingObject moving = transform.GetComponent<Snapping.MovingObject>();
            moving.OnReleaseEvent -= OnReleaseDocumentFromSnapping;
        }
    }
}
