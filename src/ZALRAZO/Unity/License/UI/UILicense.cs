using ZALRAZO.License;
using ZALRAZO.Utils;
using ZALRAZO.Unity.UI;
using UnityEngine.UI;

namespace ZALRAZO.Unity.License.UI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DG.Tweening;
	using UnityEngine;

	/// <summary>
	/// License entry panel; each instance counts as visible and modal from Awake to OnDestroy, and
	/// is tracked for DestroyAllInstances.
	/// </summary>
	public class UILicense : UIBase
	{
		public delegate bool OnValidateDelegate(string text, bool overrideSerial = false);
		public OnValidateDelegate OnValidate;

		public BoolEvent OnUserInputValidated;

		public Text appID;
		public Text dongleID;
		public InputField input;
		public Text checksum;
		public Image image;

		public Text title;
		public Text intro;
		public Text message;
		public Text legal;
		public Sprite Ok;
		public Sprite Fail;
		public Sprite Wait;
		public Sprite Query;
		public Sprite Wrong;
		public Sprite Web;
		/// <summary>
		/// A different sprite shrinks the image over 0.2 s, swaps at zero scale, then grows back
		/// over 0.2 s; an equal sprite starts no tween.
		/// </summary>
		private Sprite sprite
		{
			get { return image.sprite; }
			set
			{
				if (image.sprite != value)
				{
					Sequence sequence = DG.Tweening.DOTween.Sequence();
					sequence.Append(image.rectTransform.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(delegate()
						{
							image.sprite = value;
						}
					));
					sequence.Append(image.rectTransform.DOScale(1f, 0.2f).SetEase(Ease.OutBack));
				}
			}
		}
		[NonSerialized]
		static List<UILicense> instances = new List<UILicense>();

		/// <summary>
		/// Unscaled time at which Update refocuses the input; 0 means nothing pending.
		/// </summary>
		private float continueEditAtTime = 0;
		private int failCounter = 0;
		/// <summary>
		/// Set around text written by code so the input callbacks skip it.
		/// </summary>
		private bool ignoreValidate = false;
		private bool ignoreValueChanged = false;
		private int caretPosition;
		private bool edited = false;

		void Awake()
		{
			visibleCount++;
			modalCount++;
			instances.Add(this);
		}

		void OnDestroy()
		{
			modalCount--;
			visibleCount--;
			instances.Remove(this);
		}
		void Start()
		{
			input.onValidateInput = OnValidateInput;
			input.onValueChanged.AddListener(OnValueChanged);
			input.onEndEdit.AddListener(OnEndEdit);

			// On laisse le temps du caret de se mettre sur le input à l'affichage du panel
			continueEditAtTime = Time.unscaledTime + 0.2f;
		}

		public void OnEndEdit(string text)
		{
			// Cette fonction intervient sur click sur le bouton valider 
			// ou sur input sur toutes les machines qui ne peuvent pas valider en fin de saisie (ios, android)

			// ici le texte est forcement complet
			string format = string.Empty;
			if (!string.IsNullOrEmpty(text))
			{
				// Keeps A-Z and 0-9 and puts a dash before every fifth kept character, e.g.
				// ABCD1234EFGH becomes ABCD-1234-EFGH.
				for (int c = 0; c < text.Length; c++)
				{
					if (ValidChar(text[c]))
					{
						if (c > 0 && ((format.Length + 1) % 5) == 0)
						{
							format += '-';
						}
						format += text[c];
					}
				}
			}

			// Ecriture du format GUI
			ignoreValidate = true;
			// The flag makes OnValidateInput return characters unchanged while the formatted text
			// is written.
			input.text = format;
			ignoreValidate = false;

			// The raw text, not the dashed form, is what gets validated.
			ValidateUserInput(text);
		}

		private bool ValidateUserInput(string text)
		{
			bool passed = false;
			// A read-only field validates nothing and reports false, but listeners are still
			// notified.
			if (!input.readOnly)
			{
				if (OnValidate != null)
				{
					passed = OnValidate(text);
				}
				// Locking the field makes any later call report false without validating.
				if (passed)
				{
					// Le champ devient non editable et le logiciel devrait disparaitre.
					input.readOnly = true;
				}
			}

			// Si d'autres souhaitent employer ce controle comme DlgLogin on peut récupérer facilement le retour.
			if (OnUserInputValidated != null)
			{
				OnUserInputValidated(passed);
			}

			return passed;
		}

		public void UpdateView(LicenseState licenseState, LicenseData licenseData, uint applicationID)
		{
			checksum.color = Color.gray;
			// 0 means the dongle answered, positive means its ID is unknown; a negative code
			// leaves texts and sprite unchanged.
			if (licenseData.errorCodeGetEncryptedPrivateDongleID == 0) // Dongle connecté avec succès
			{
				// MAJ champs non editables
				dongleID.text = licenseData.publicDongleID;
				if (input.readOnly)
				{
					// Re-enabling the field schedules a refocus 0.5 s later through Update.
					continueEditAtTime = Time.unscaledTime + 0.5f;
					input.readOnly = false;
				}

				/// Sécurité du still alive si un Soft à ouvert cette fenetre
				/// mais que la l'application est detectée apres coup. 
				/// On évite les messages d'erreur foireux
				if ((licenseData.applicationID == applicationID) && (licenseData.errorCodeDecryptLicense == 0))
				{
					input.text = licenseData.serial;
					message.text = "Licence VALIDÉE\n<color=lime>Validation automatique dans quelques secondes</color>";
					checksum.color = Color.green;
					sprite = Ok;
				}
				else
				{
					switch (licenseState)
					{
						case LicenseState.MissingData:
							message.text = "Licence NON APPLICABLE\n<color=yellow>Une licence valide doit être active au moment de la construction</color>";
							checksum.color = Color.yellow;
							sprite = Wrong;
							break;
						case LicenseState.DistantQuery:
							message.text = "Activation en ligne\n<color=lime>L'activation à distance est en cours</color>";
							checksum.color = Color.yellow;
							sprite = Web;
							break;
						default:
							// Only ever incremented, so the help line appears from the third
							// incorrect result on.
							failCounter++;
							message.text = "Licence INCORRECTE\n<color=yellow>Merci de vérifier et réessayer</color>";
							checksum.color = Color.yellow;
							if (failCounter > 2)
							{
								message.text += "\nVous pouvez nous contacter au <color=orange>01.23.45.67.89</color> pour obtenir de l'aide";
							}
							sprite = Fail;
							break;
					}
				}
			}
			else if (licenseData.errorCodeGetEncryptedPrivateDongleID > 0) // Dongle connecté mais ID inconnu
			{
				message.text = "Clé INCONNUE\n<color=orange>Vérifier que la clé est branchée</color>";
				checksum.color = Color.red;
				dongleID.text = "?";
				input.readOnly = true;
				sprite = Fail;
			}

			// Appended after whichever branch ran, so the warning accompanies every state.
			if (applicationID == 65535)
			{
				message.text += "\n<color=red>65535 n'est pas un ID d'application utilisable en production</color>";
			}
		}

		private void OnValueChanged(string text)
		{
			// Cette fonction intervient sur toutes les machines à chaque modification des caract

			// Les sprite
			if (!ignoreValueChanged)
			{
				sprite = Wait;

				/// Suppression du tiret de fin
				// S'il y a un tiret de fin et que je tape la touhce retour arriere
				if ((text.Length > 1) && (text[text.Length - 1] == '-'))
				{
					caretPosition = input.caretPosition;
					ignoreValueChanged = true;
					ignoreValidate = true;
					input.text = input.text.Remove(input.text.Length - 1);
					input.caretPosition = caretPosition - 1;
					ignoreValidate = false;
					ignoreValueChanged = false;
				}

				/// Launch the check only on licence complete
				if (CountValidChar(text) == 16)
				{
					if (ValidateUserInput(text))
					{
						sprite = Query;
						message.text = "Merci de PATIENTER pendant la validation";
					}
				}
				else
				{
					if (text.Length == 0)
					{
						message.text = "Merci de SAISIR la licence";
					}
					else
					{
						message.text = string.Empty;
					}
				}
			}
		}

		private bool ValidChar(char c)
		{
			return ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'));
		}
		private int CountValidChar(string text)
		{
			int count = 0;
			foreach (char c in text)
			{
				if (ValidChar(c))
				{
					count++;
				}
			}
			return count;
		}
		// called whenever text changes to validate input with char-per-char filtering 
		// (does not check for validation of full text at once). Returns replacement char to use instead of provided input char.
		private char OnValidateInput(string text, int charIndex, char addedChar)
		{
			// Returning default(char) makes InputField drop the typed character.
			if (!ignoreValidate)
			{
				// On force tout en MAJ
				addedChar = Char.ToUpperInvariant(addedChar);

				// If it's not an accepted character, remove it
				if (!ValidChar(addedChar))
				{
					addedChar = default(char);
				}
				// If the text reached its limit
				else if (CountValidChar(text) == 16)
				{
					addedChar = default(char);
				}
				// On insère les tirets
				else if ((charIndex > 0) && (((charIndex + 1) % 5) == 0) && (charIndex == input.text.Length))
				{
					bool dashFound = false;
					for (int i = 4; i < text.Length; i += 5)
					{
						if (text[i] != '-')
						{
							dashFound = true;
						}
					}
					if (!dashFound)
					{
						ignoreValueChanged = true;
						ignoreValidate = true;
						input.text += '-';
						ignoreValidate = false;
						ignoreValueChanged = false;
					}
				}
			}
			// Any accepted character marks the panel edited, lengthening the fade delay in
			// HideAndDestroy.
			if (addedChar != default(char))
			{
				edited = true;
			}
			return addedChar;
		}

		void Update()
		{
			// Dans certains cas (Load screen) on n'a pas le temps de mettre le focus sur l'input au premier Start d'où ce timing
			if (continueEditAtTime > 0 && Time.unscaledTime > continueEditAtTime)
			{
				if (!input.readOnly)
				{
					input.ActivateInputField();
				}
				continueEditAtTime = 0;
			}
			else if (Input.GetMouseButtonDown(0))
			{
				continueEditAtTime = Time.unscaledTime + 0.1f;
			}
		}

		// Disparition ad vitam
		public void HideAndDestroy()
		{
			// Disabled so Update stops refocusing; waits 1.5 s after an edit, else 0.5 s, then
			// fades 0.5 s. Needs a CanvasGroup on this object or a child.
			this.enabled = false;
			float delay = edited ? 1.5f : 0.5f;
			Sequence sequence = DOTween.Sequence();
			sequence.Append(this.GetComponentInChildren<CanvasGroup>().DOFade(0f, 0.5f));
			sequence.SetDelay(delay);
			sequence.OnComplete(delegate () { GameObject.Destroy(this.gameObject); });
		}

		// Fonction à appeller lorsqu'on autorise le preset de la licence via commande line
		// De plus toutes les applications sont déjà activées par défaut
		public static void DestroyAllInstances()
		{
			// Destroy is deferred to the end of the frame, so OnDestroy does not alter the list
			// during this loop.
			foreach (UILicense ui in instances)
			{
				GameObject.Destroy(ui.gameObject);
			}
		}
	}
}
