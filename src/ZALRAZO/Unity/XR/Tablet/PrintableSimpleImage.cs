/*
 * A printer item named "SimpleImage" by default. It carries an inspector-set preview sprite,
 * printed material and prefab to grab. PrintItem builds a PrintedDocumentRep from the prefab and
 * material using the mesh passed in. Its IGameObject members map explicitly onto the component's
 * transform, gameObject and enabled state.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet {
	public class PrintableSimpleImage : MonoBehaviour, IPrinterItem {
		[SerializeField, Required] private Sprite _previewSprite;
		[SerializeField, Required] private Material _printedMaterial;
		[SerializeField, Required] private GameObject _prefabToGrab;
		[SerializeField] private string _itemName = "SimpleImage";

		/// <summary>
		/// Overridable to change how the printed copy is produced.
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
