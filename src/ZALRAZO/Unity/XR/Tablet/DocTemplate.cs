/*
 * Abstract base for a tablet document view built on a CanvasGroup. Subclasses name their hosting
 * application and redraw from the arguments passed to Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
	using ZALRAZO.Unity.Validator;

	[RequireComponent (typeof (CanvasGroup))]
	public abstract class DocTemplate : MonoBehaviour
	{
		[Tooltip ("The name of the template")]
		public string templateName = "templateName";
		
		[Tooltip ("The canvas group of this template")]
		[Required]
		public CanvasGroup canvasGroup;

		public abstract IDocumentContainerApplication targetApplication { get; }

		public bool useVerticalScrollBar;
		public bool useHorizontalScrollBar;

		public abstract bool Refresh (params object[] arguments);

		/// <summary>
		/// Deactivates the whole GameObject; subclasses may override to hide differently.
		/// </summary>
		public virtual void HideTemplate()
		{
			this.gameObject.SetActive(false);
		}
	}
}
