/*
 * Groups the printer items found under it into one category. Init must be called before anything
 * else: it collects every IPrinterItem on this object and its active children, builds a preview
 * sprite array that matches items index for index, and hides any custom interactive content.
 * GetItemTransform and PrintItem both index into items, so the index must come from that same
 * array. IGameObject is implemented explicitly by forwarding to the component.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet {
	public class PrinterCategory : MonoBehaviour, IGameObject, IInitable {
		[SerializeField] private string _categoryName = "Category";
		public TabletPrinterApplication.ViewType viewType;
		[SerializeField, Optional] private GameObject _customInteractiveContent;

		public string categoryName { get { return _categoryName; } }

		public IPrinterItem[] items { get; private set; }
		public Sprite[] previewSprites { get; private set; }
		public GameObject customInteractiveContent { get { return _customInteractiveContent; } }

		public void Init() {
			items = GetComponentsInChildren<IPrinterItem>();
			previewSprites = new Sprite[items.Length];
			for(var v = 0; v < items.Length; v++) {
				previewSprites[v] = items[v].previewSprite;
			}

			// The custom content starts hidden.
			if(_customInteractiveContent != null) _customInteractiveContent.SetActive(false);
		}

		/// <summary>
		/// Throws when the index falls outside items.
		/// </summary>
		public Transform GetItemTransform(int index) {
			return items[index].transform;
		}

		public PrintedDocumentRep PrintItem(int index, Mesh mesh) {
			return items[index].PrintItem(mesh);
		}

		#region IGameObject
		Transform IGameObject.transform { get { return transform; } }

		GameObject IGameObject.gameObject { get { return gameObject; } }

		bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
		#endregion
	}
}
