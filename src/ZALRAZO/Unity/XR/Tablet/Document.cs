/*
 * Base class for documents shown in the tablet apps. Subclasses supply the name, type, template
 * name and default action, and they implement AttatchTemplate, ForceOpen and Load. The base class
 * keeps the category reference, the list sprites and a validation state. Changes to that state are
 * announced through OnValidation.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public abstract class Document: MovingObject, IDocument
    {
        public delegate void IDocumentEvent(IDocument doc);
        public delegate void DocumentEvent(Document doc);
        
        public enum DocumentAction
        {
            /// <summary>
            /// No action is registered for the document
            /// </summary>
            none = 0,
            remove = 1,
        }

        public enum DocumentState
        {
            unknown = 0, 
            validated = 1,
            invalidated = 2,
            signed = 3 
        }

        #region Events

        /// <summary>
        /// Raised with this document whenever documentState changes value.
        /// </summary>
        public DocumentEvent                OnValidation;

        #endregion

        #region Value Fields

        [SerializeField]
        private DocumentCategoryRef _category;
        [SerializeField, Optional]
        private Sprite              _uiSpriteNormal;
        [SerializeField, Optional]
        private Sprite              _uiSpriteHighlight;
        private DocumentState       _documentState = DocumentState.unknown;

        #endregion

        #region Abstract

        public abstract string documentName { get; }
        public abstract    string type              { get; }
        public abstract DocumentAction baseAction { get; }

        public abstract string templateName { get; }

        #endregion

        public DocumentCategoryRef category { get { return _category; } }
        //Raw image of the page shown on the Tablet App list
        public Sprite uiSpriteNormal { get { return _uiSpriteNormal; } }
        //Raw image of the page shown hilighted on the Tablet App list
        public Sprite uiSpriteHighlight { get { return _uiSpriteHighlight; } }

        public DocumentState documentState
        {
            get { return _documentState; }
            set
            {
                // Assigning the current state again raises nothing, so listeners see only real
                // transitions.
                if(value != _documentState)
                {
                    _documentState = value;
                    if (OnValidation != null)
                    {
                        OnValidation(this);
                    }
                }
            }
        }

        [Optional]
        public MeshRenderer mainRenderer;

        /// <summary>
        /// Prepares the document's template for display and returns the action to apply; the
        /// subclasses shown here return baseAction.
        /// </summary>
        public abstract DocumentAction AttatchTemplate();

        public abstract void ForceOpen();

        /// <summary>
        /// Lists and other string displays show documentName.
        /// </summary>
        public override string ToString()
        {
            return documentName;
        }

        public abstract void Load(object settings);
    }
}
