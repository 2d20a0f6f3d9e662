/*
 * A Document that shows one texture as a sprite through the shared SimpleImageTemplate. Start
 * builds the sprite only when there is no _initialData. AttatchTemplate fetches the template on
 * first use, runs Start in the same case, then refreshes the template with the sprite, the zoom
 * flags and this document. Load also only fetches the template, and its argument is ignored.
 * ForceOpen needs the template to be already fetched by one of those two methods.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALRAZO.Unity.XR.Tablet {
	public class SimpleImageDocument : Document {
		[SerializeField] string _documentName;
		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old field names.
		/// </summary>
		[SerializeField, Required, FormerlySerializedAs("texture")] Texture2D _texture;
		[SerializeField, FormerlySerializedAs("useZoom")] bool _useZoom;
		[SerializeField, FormerlySerializedAs("saveZoomLevel")]	bool _saveZoomLevel = true;

		SimpleImageTemplate _template;

		#region Properties
		public override string documentName { get { return _documentName; } }

		public Sprite sprite { get; private set; }

		public override string type { get { return "image"; } }

		public override DocumentAction baseAction { get { return DocumentAction.none; } }

		public override string templateName { get { return "SimpleImageTemplate"; } }
		#endregion

		public override void Start() {
			if(_initialData == null) {
				base.Start();
				// The sprite covers the whole texture, with its pivot at the centre.
				sprite= Sprite.Create(_texture, new Rect(0f, 0f, _texture.width, _texture.height), new Vector2(0.5f, 0.5f));
			}
		}

		public override DocumentAction AttatchTemplate() {
			if(_template == null)
				_template = DocumentsTemplates.GetTemplateOfType<SimpleImageTemplate>();

			// Start runs on every attach without initial data, so the sprite is created again each
			// time.
			if(_initialData == null) Start();
			_template.Refresh(sprite, _useZoom, _saveZoomLevel, this);
			return baseAction;
		}

		/// <summary>
		/// _template must already be set by AttatchTemplate or Load; otherwise this throws.
		/// </summary>
		public override void ForceOpen() {
			_template.targetApplication.OpenDocument(this);
		}

		public override void Load(object activity) {
			if(_template == null) _template = DocumentsTemplates.GetTemplateOfType<SimpleImageTemplate>();
		}
	}
}
