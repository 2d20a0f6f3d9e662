/*
 * A printer item named "Document" by default, whose preview sprite, printed material and prefab
 * are set in the inspector. PrintItem creates a PrintedDocumentRep from that prefab and material
 * together with the mesh it is given. The explicit IGameObject members forward to this component's
 * own transform, gameObject and enabled flag.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet {
	public class PrintableDocument : MonoBehaviour, IPrinterItem {
		[SerializeField, Required] private Sprite _previewSprite;
		[SerializeField, Required] private Material _printedMaterial;
		[SerializeField, Required] private GameObject _prefabToGrab;
		[SerializeField] private string _itemName = "Document";

		/// <summary>
		/// Virtual, so subclasses can replace how the printed copy is built.
		/// </summary>
		public virtual PrintedDocumentRep PrintItem(Mesh mesh) {
			var clone = PrintedDocumentRep.Create(prefabToGrab, _printedMaterial, mesh);
			return clone;
		}

		#region Properties
		public string itemName { get { return _itemName; } }

		public Sprite previewSprite { get { return _previewSprite; } }

		public Material printedMaterial { get { return _printedMaterial; } }

		public GameObject prefabToGrab { get { return _prefabToGrab; } }
		#endregion

		#region IGameObject
		Transform IGameObject.transform { get { return transform; } }

		GameObject IGameObject.gameObject { get { return gameObject; } }

		bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
		#endregion
	}
}
