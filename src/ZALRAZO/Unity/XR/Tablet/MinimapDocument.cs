/*
 * A tablet document that shows a map image. It builds a sprite from the assigned texture and hands
 * it to the MinimapTemplate, together with the world coordinates of the map's lower-left and
 * upper-right corners. The template is fetched on first need. ForceOpen opens the document through
 * that template's application, so Load or AttatchTemplate must run first.
 */
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class MinimapDocument : Document
    {
        [SerializeField]
        private Vector2             _worldLowerLeftOrigin;

        [SerializeField]
        private Vector2             _worldUpperRightOrigin;

        public Sprite               sprite { get; private set; }

        [SerializeField]
        private string              _documentName;

        private MinimapTemplate     _template;

        [SerializeField, Required]
        private Texture2D           _texture;

        public override string documentName
        {
            get
            {
                return _documentName;
            }
        }

        public override string type
        {
            get
            {
                return "minimap";
            }
        }

        public override DocumentAction baseAction
        {
            get
            {
                return DocumentAction.none;
            }
        }

        public override string templateName
        {
            get
            {
                return "MinimapTemplate";
            }
        }
        
        /// <summary>
        /// Runs the base Start and builds the sprite only when _initialData is null; the sprite
        /// covers the whole texture with a centered pivot.
        /// </summary>
        public override void Start()
        {
            if (_initialData == null)
            {
                base.Start();
                sprite = Sprite.Create(_texture, new Rect(0.0f, 0.0f, _texture.width, _texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        public override DocumentAction AttatchTemplate()
        {
            if (_template == null)
            {
                _template = DocumentsTemplates.GetTemplateOfType<MinimapTemplate>();
            }

            // In the same case Start is called again here, so the sprite is rebuilt before each
            // refresh.
            if(_initialData == null)
            {
                Start();
            }

            _template.Refresh(sprite, _worldLowerLeftOrigin, _worldUpperRightOrigin, this);

            return baseAction;
        }

        public override void ForceOpen()
        {
            _template.targetApplication.OpenDocument(this);
        }

        public override void Load(object activity)
        {
            if (_template == null)
            {
                _template = DocumentsTemplates.GetTemplateOfType<MinimapTemplate>();
            }
        }
    }
}
