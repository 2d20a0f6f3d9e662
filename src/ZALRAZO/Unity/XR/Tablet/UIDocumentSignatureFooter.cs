/*
 * Footer under a document that lets the user sign it or mark it valid or invalid, and shows who
 * did so and when. Init wires the three buttons and creates per-document caches. Refresh must then
 * run before any click, since it sets the current document. Refresh shows the cached text and, if
 * a state is cached for that document, the button layout for that state; otherwise UpdateState
 * lays the buttons out from the passed state and the footer type. A click records the state and
 * receipt text, caches both, raises ClickEvent and lays the buttons out again.
 */
#pragma warning disable 649

using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Validator;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIDocumentSignatureFooter : MonoBehaviour
    {
        /// <summary>
        /// Signature uses only the sign button; ValidInvalid uses the valid and invalid buttons.
        /// </summary>
        public enum Type
        {
            ValidInvalid,
            Signature
        }

        #region Settings
        /// <summary>
        /// Raised on each button click after the caches are updated.
        /// </summary>
        public EmptyEvent ClickEvent;

        public Type type;

        /// <summary>
        /// Last state given by Refresh or chosen by a click; UpdateState reads it.
        /// </summary>
        public Document.DocumentState state;

        [Required]
        public Button signButton;

        [Required]
        public Button validButton;

        [Required]
        public Button invalidButton;

        [SerializeField, Required]
        Transform _validationTextTransform;
        ITextMeshProUGUI_Wrapper _validationText;
        #endregion

        #region Current
        IDocument _currentDocument;
        #endregion

        #region Cache
        /// <summary>
        /// Keyed by document; OnClickButton writes both dictionaries together, so they gain entries
        /// for the same documents.
        /// </summary>
        public Dictionary<IDocument, string> cachedTexts { get; private set; }
        public Dictionary<IDocument, Document.DocumentState> cachedStates { get; private set; }
        #endregion

        #region Internal data
        bool _initDone = false;
        #endregion

        #region Structure
        /// <summary>
        /// Calls after the first do nothing, so listeners are not added twice. It must run before
        /// Refresh, which reads the dictionaries created here; 10 is only their starting capacity.
        /// </summary>
        public void Init()
        {
            if (!_initDone)
            {
                _validationText = _validationTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                cachedTexts = new Dictionary<IDocument, string>(10);
                cachedStates = new Dictionary<IDocument, Document.DocumentState>(10);

                signButton.onClick.AddListener(() => OnClickButton(Document.DocumentState.signed));
                validButton.onClick.AddListener(() => OnClickButton(Document.DocumentState.validated));
                invalidButton.onClick.AddListener(() => OnClickButton(Document.DocumentState.invalidated));

                _initDone = true;
            }
        }
        #endregion
        #region Update
        /// <summary>
        /// A cached state takes priority over the argument when laying out the buttons, but the
        /// argument is still stored in state.
        /// </summary>
        public void Refresh(Document.DocumentState state, IDocument document, Type? newType = null)
        {
            this.state = state;
            _currentDocument = document;
            if (newType.HasValue)
                type = newType.Value;
            // Without a cached text, the label is cleared.
            if (cachedTexts.ContainsKey(document))
            {
                _validationText.text = cachedTexts[document];
            }
            else
            {
                _validationText.text = string.Empty;
            }
            if (cachedStates.ContainsKey(document))
            {
                // Cached layouts ignore type: a document validated earlier shows only a disabled
                // valid button, even on a Signature footer.
                switch (cachedStates[document])
                {
                    // The buttons keep whatever layout they had before this call.
                    case Document.DocumentState.unknown:
                        // nothing to do
                        break;
                    case Document.DocumentState.validated:
                        validButton.gameObject.SetActive(true);
                        signButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(false);
                        validButton.interactable = false;
                        break;
                    case Document.DocumentState.invalidated:
                        validButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(true);
                        invalidButton.interactable = false;
                        break;
                    case Document.DocumentState.signed:
                        validButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(true);
                        invalidButton.gameObject.SetActive(false);
                        signButton.interactable = false;
                        break;
                }
            }
            else
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Signature footers show only the sign button: clickable for unknown and invalidated,
        /// disabled for validated and signed. ValidInvalid footers show both buttons clickable
        /// while unknown, only a disabled valid button when validated or signed, and only a
        /// disabled invalid button when invalidated.
        /// </summary>
        void UpdateState()
        {
            switch (state)
            {
                case Document.DocumentState.unknown:
                    if (type == Type.Signature)
                    {
                        validButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(true);
                        signButton.interactable = true;
                    }
                    else
                    {
                        validButton.gameObject.SetActive(true);
                        validButton.interactable = true;
                        invalidButton.gameObject.SetActive(true);
                        invalidButton.interactable = true;
                        signButton.gameObject.SetActive(false);
                    }
                    break;
                case Document.DocumentState.validated:
                    if (type == Type.Signature)
                    {
                        validButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(true);
                        signButton.interactable = false;
                    }
                    else
                    {
                        validButton.gameObject.SetActive(true);
                        validButton.interactable = false;
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(false);
                    }
                    break;
                case Document.DocumentState.invalidated:
                    if (type == Type.Signature)
                    {
                        validButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(true);
                        signButton.interactable = true;
                    }
                    else
                    {
                        validButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(true);
                        invalidButton.interactable = false;
                        signButton.gameObject.SetActive(false);
                    }
                    break;
                case Document.DocumentState.signed:
                    if (type == Type.Signature)
                    {
                        validButton.gameObject.SetActive(false);
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(true);
                        signButton.interactable = false;
                    }
                    else
                    {
                        validButton.gameObject.SetActive(true);
                        validButton.interactable = false;
                        invalidButton.gameObject.SetActive(false);
                        signButton.gameObject.SetActive(false);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// _currentDocument, set by Refresh, is the cache key here. The text records the active
        /// user's name and the current date and time.
        /// </summary>
        void OnClickButton(Document.DocumentState state)
        {
            this.state = state;
            _validationText.text = $"Réception effectuée par : {NotifyManager.instance.activeUser.userName}\r\nRéception effectuée le {DateTime.Now.ToString("yyy/MM/dd")} à {DateTime.Now.ToString("HH:mm")}";
            // An existing entry is overwritten, so a second click replaces the earlier receipt.
            if (cachedTexts.ContainsKey(_currentDocument))
            {
                cachedTexts[_currentDocument] = _validationText.text;
                cachedStates[_currentDocument] = state;
            }
            else
            {
                cachedTexts.Add(_currentDocument, _validationText.text);
                cachedStates.Add(_currentDocument, state);
            }
            // Listeners run before UpdateState, so they see the new state and text while the
            // buttons still show the old layout.
            ClickEvent?.Invoke();
            UpdateState();
        }
        #endregion
    }
}
#pragma warning restore 649
