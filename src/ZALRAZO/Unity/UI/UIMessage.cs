using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
	/// <summary>
	/// The message dialog of the operator UI, used through its static members: Show a title and
	/// a message (modal, with a progress bar or not), add text inputs, react to OK and Cancel,
	/// show an error, Hide. The component sits on an object that stays active; the dialog itself
	/// is the panel object.
	/// </summary>
	[AddComponentMenu("ZALRAZO/UI/UI Message")]
	public class UIMessage : MonoBehaviour
	{
		/// <summary>
		/// Called with the input field and its new text when an input changes.
		/// </summary>
		public delegate void OnInputDelegate(object sender, string value);

		[Header("Dialog")]
		public GameObject panel;
		public Text title;
		public Text message;
		public Text error;
		public Button ok;
		public Button cancel;
		public Slider progress;

		[Header("Inputs")]
		public RectTransform inputs;
		/// <summary>
		/// Row of one input: a Text (label) and an InputField in its children.
		/// </summary>
		public GameObject inputPrefab;

		/// <summary>
		/// Called by the OK and Cancel buttons of the dialog shown; cleared by Show and Hide.
		/// </summary>
		public static Action OnOk;
		public static Action OnCancel;

		[NonSerialized]
		static UIMessage _instance;

		[NonSerialized]
		bool _modal;

		[NonSerialized]
		readonly List<GameObject> _inputRows = new List<GameObject>();

		public static UIMessage instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<UIMessage>();
				}
				return _instance;
			}
		}

		public static bool isVisible
		{
			get { return instance != null && instance.dialog.activeInHierarchy; }
		}

		/// <summary>
		/// True while a modal dialog is shown.
		/// </summary>
		public static bool isVisibleAndModal
		{
			get { return isVisible && instance._modal; }
		}

		GameObject dialog
		{
			get { return panel != null ? panel : gameObject; }
		}

		void Awake()
		{
			_instance = this;
			if (ok != null)
			{
				ok.onClick.AddListener(() => { if (OnOk != null) OnOk(); });
			}
			if (cancel != null)
			{
				cancel.onClick.AddListener(() => { if (OnCancel != null) OnCancel(); });
			}
			if (panel != null)
			{
				panel.SetActive(false);
			}
		}

		void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// Shows the dialog with title and text; showProgress shows the progress bar at 0.
		/// </summary>
		public static void Show(string title, string text, bool modal, bool showProgress)
		{
			OnOk = null;
			OnCancel = null;
			UIMessage dialog = instance;
			if (dialog == null)
			{
				Debug.LogWarningFormat("UIMessage.Show({0}): no UIMessage in the scene", title);
				return;
			}
			dialog.ClearInputs();
			dialog._modal = modal;
			SetText(dialog.title, title);
			SetText(dialog.message, text);
			SetText(dialog.error, string.Empty);
			if (dialog.progress != null)
			{
				dialog.progress.value = 0;
				dialog.progress.gameObject.SetActive(showProgress);
			}
			dialog.dialog.SetActive(true);
		}

		/// <summary>
		/// Adds a text input labelled label, holding value; OnValueChange gets each change.
		/// </summary>
		public static void AddInput(string label, string placeholder, OnInputDelegate OnValueChange, string value, InputField.ContentType contentType)
		{
			UIMessage dialog = instance;
			if (dialog == null)
			{
				return;
			}

			Transform parent = dialog.inputs != null ? (Transform)dialog.inputs : dialog.dialog.transform;
			GameObject row;
			if (dialog.inputPrefab != null)
			{
				row = Instantiate(dialog.inputPrefab, parent);
			}
			else
			{
				row = new GameObject(label);
				row.transform.SetParent(parent, false);
				new GameObject("Label", typeof(Text)).transform.SetParent(row.transform, false);
				new GameObject("Input", typeof(InputField)).transform.SetParent(row.transform, false);
			}
			row.name = label;
			row.SetActive(true);
			dialog._inputRows.Add(row);

			SetText(row.GetComponentInChildren<Text>(true), label);
			InputField field = row.GetComponentInChildren<InputField>(true);
			if (field != null)
			{
				field.contentType = contentType;
				field.text = value ?? string.Empty;
				if (OnValueChange != null)
				{
					field.onValueChanged.AddListener((string text) => OnValueChange(field, text));
				}
			}
		}

		public static void SetMessage(string text)
		{
			if (instance != null)
			{
				SetText(instance.message, text);
			}
		}

		/// <summary>
		/// Progress from 0 to 1.
		/// </summary>
		public static void SetProgress(float value)
		{
			if (instance != null && instance.progress != null)
			{
				instance.progress.value = Mathf.Clamp01(value);
			}
		}

		/// <summary>
		/// Shows an error under the message; the dialog stays open.
		/// </summary>
		public static void Error(string format, params object[] args)
		{
			string text = args != null && args.Length > 0 ? string.Format(format, args) : format;
			if (instance != null && instance.error != null)
			{
				SetText(instance.error, text);
			}
			else
			{
				Debug.LogWarning(text);
			}
		}

		public static void Hide()
		{
			OnOk = null;
			OnCancel = null;
			if (instance != null)
			{
				instance.ClearInputs();
				instance._modal = false;
				instance.dialog.SetActive(false);
			}
		}

		void ClearInputs()
		{
			foreach (GameObject row in _inputRows)
			{
				if (row != null)
				{
					Destroy(row);
				}
			}
			_inputRows.Clear();
		}

		static void SetText(Text text, string value)
		{
			if (text != null)
			{
				text.text = value ?? string.Empty;
			}
		}
	}
}
