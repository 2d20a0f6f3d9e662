/*
 * Runs an activity in which the user searches the scene for anomaly elements. StartActivity reads
 * the current settings and picks the asked elements, either at random or from an explicit list. It
 * shows those elements and hides the rest, showing each hidden one's default object instead. It
 * then configures selection and optional proximity audio help, and puts the tablet in the user's
 * left hand with its camera application shown. While the activity is active, Update plays a help
 * clip each time the user's feet enter an asked element's radius. StopActivity writes a user
 * report, then a solution JSON with one PNG per asked element, renders both through the report
 * generator and restarts.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;


using ZALRAZO.Utils.Extensions;
using ZALRAZO.Unity.Extensions;

using ZALRAZO.Utils.JSON;

using ZALRAZO.Utils.IO;


namespace ZALRAZO.Unity.Activity
{
	public class ErrorActivity : ActivityBase
	{
		public const string NAME = "Recherche d'anomalies";
		public const string TYPE = "__ERROR";

		public const string TEXTURE_FOLDER = "Assets/_/Textures/ErrorActivityImages/";

		public AudioClip helpClip;


		/// <summary>
		/// Elements the user must find this run, filled by AssignSelectedSettings; index i here
		/// matches index i in _sources.
		/// </summary>
		protected ErrorElement[] _askedElements;
		/// <summary>
		/// One audio source per asked element, indexed like _askedElements; created only when help
		/// is on.
		/// </summary>
		private AudioSource[] _sources;
		/// <summary>
		/// Asked elements whose help radius currently contains the user's feet, so the clip plays
		/// once on entry rather than every frame.
		/// </summary>
		private List<ErrorElement> _insideElements;
		private bool _useHelp;

		/// <summary>
		/// Skill categories copied into report tasks by AddSkills, which iterates this array
		/// directly, so it must be non-null when Save or SaveSolution runs.
		/// </summary>
		public Skill.MonoSkill[] customSkills = null;

		#region Behaviour Methods

		public override string type { get { return TYPE; } }
		public override Type settingsType { get { return typeof(ErrorActivitySettings); } }
		public override string activityName { get { return NAME; } }

		public override void DisableActivity()
		{
			SetObjectsActive(false);
		}

		public override void StartActivity()
		{
			startTime = DateTime.Now;

			// currentSettings must be an ErrorActivitySettings; otherwise the as cast yields null
			// and AssignSelectedSettings cannot read it.
			ErrorActivitySettings errorActivitySettings = currentSettings as ErrorActivitySettings;
			AssignSelectedSettings(errorActivitySettings);

			// Enables the proximity help check in Update.
			active = true;

			if (tablet != null)
			{
				_tabletScanner = tablet.ui.GetApplication<XR.Tablet.TabletCameraApplication>();
				tablet.Grab(XR.Side.LEFT, XR.NotifyManager.instance.activeUser);
				tablet.ui.GetApplication<XR.Tablet.TabletCameraApplication>().ShowApplication();
				tablet.ui.LockAllApplications(true, 
					typeof(XR.Tablet.TabletCameraApplication),
					typeof(XR.Tablet.TabletDirectionsApplication),
					typeof(XR.Tablet.TabletTimeApplication),
					typeof(XR.Tablet.TabletMailApplication),
					typeof(XR.Tablet.TabletDocumentsApplication));
			}

			// Listeners are notified only after the elements and the tablet are set up.
			if (OnActivityLaunched != null)
			{
				OnActivityLaunched();
			}
		}

		

		/// <summary>
		/// Chooses the asked elements first, then pushes the per-run flags onto each chosen
		/// element; the loop touches only chosen elements, so the choice must come before it.
		/// </summary>
		protected void AssignSelectedSettings(ErrorActivitySettings errorActivitySettings)
		{
		
			if (errorActivitySettings.isRandom)
			{
				_askedElements = RandomizeErrorElements(errorActivitySettings.randomQuantity);
			}
			else
			{
				_askedElements = RetrieveSelectedErrorElements(errorActivitySettings.selectedElements);
			}
		

			for (int i = 0; i < _askedElements.Length; i++)
			{
				_askedElements[i].useClickDelay = errorActivitySettings.useClickDelay;
				_askedElements[i].canBeSelectedByTheUser = errorActivitySettings.canBeSelectedByTheUser;

				// Disabling the collider when selection is off also stops pointer rays from
				// hitting the element, on top of the element's own canBeSelectedByTheUser check.
				Collider collider = _askedElements[i].GetComponent<Collider>();
				if (collider != null)
				{
					collider.enabled = errorActivitySettings.canBeSelectedByTheUser;
				}

				// AutoErrorElement instances are repositioned through PlaceElement on every run.
				if (_askedElements[i] is AutoErrorElement)
				{
					(_askedElements[i] as AutoErrorElement).PlaceElement();
				}
			}

			_useHelp = errorActivitySettings.useHelp;
			// Audio sources are built only when help is on, and Update checks the same flag before
			// it touches _sources.
			if (_useHelp)
			{
				SetupAudioSources();
			}
		}

		/// <summary>
		/// Draws randomQuantity distinct elements without replacement. Each pick is removed from
		/// the pool, so with 8 elements and a quantity of 3 the index ranges are 0..7, then 0..6,
		/// then 0..5. Each picked element's parent is shown and its default object hidden, and
		/// whatever stays in the pool gets the reverse.
		/// </summary>
		private ErrorElement[] RandomizeErrorElements(int randomQuantity)
		{
			ErrorElement[] targets = new ErrorElement[randomQuantity];
			// Works on a copy, so the removals below leave the manager's own list untouched.
			List<ErrorElement> elements = new List<ErrorElement>(ErrorElementsManager.instance.data);

			for (int i = 0; i < randomQuantity; i++)
			{
				int random = UnityEngine.Random.Range(0, elements.Count);
				targets[i] = elements[random];

				targets[i].transform.parent.gameObject.SetActive(true);

				if (targets[i].errorData.defaultObject != null)
				{
					targets[i].errorData.defaultObject.SetActive(false);
				}

				elements.RemoveAt(random);
			}

			for (int i = 0; i < elements.Count; i++)
			{
				elements[i].transform.parent.gameObject.SetActive(false);
				if (elements[i].errorData.defaultObject != null)
				{
					elements[i].errorData.defaultObject.SetActive(true);
				}
			}

			return targets;
		}

		/// <summary>
		/// Walks the manager's data in order and keeps each element whose errorData matches an
		/// entry of selectedElements with ==. The result follows the manager's order, not the
		/// selection order. Slots are filled by count, so if fewer elements match than
		/// selectedElements holds, the trailing slots stay null.
		/// </summary>
		private ErrorElement[] RetrieveSelectedErrorElements(List<ErrorData> selectedElements)
		{
			ErrorElement[] targets = new ErrorElement[selectedElements.Count];
			bool found = false;
			int count = 0;
			for (int i = 0; i < ErrorElementsManager.instance.dataCount; i++)
			{
				found = false;
				for (int j = 0; j < selectedElements.Count; j++)
				{
					if (ErrorElementsManager.instance.data[i].errorData == selectedElements[j])
					{
						targets[count] = ErrorElementsManager.instance.data[i];
						ErrorElementsManager.instance.data[i].gameObject.SetActive(true);

						if (ErrorElementsManager.instance.data[i].errorData.defaultObject != null)
						{
							ErrorElementsManager.instance.data[i].errorData.defaultObject.SetActive(false);
						}

						count++;
						found = true;

						// Stops at the first match, so each manager element is placed at most
						// once.
						break;
					}
				}
				if (!found)
				{
					ErrorElementsManager.instance.data[i].transform.parent.gameObject.SetActive(false);
					if (ErrorElementsManager.instance.data[i].errorData.defaultObject != null)
					{
						ErrorElementsManager.instance.data[i].errorData.defaultObject.SetActive(true);
					}
				}
			}

			return targets;
		}

		/// <summary>
		/// Adds a fully 3D source to each asked element, with linear rolloff from full volume at
		/// the element to silence at helpToggleDiameter, twice the radius Update uses as its
		/// trigger. With a diameter of 5, the clip starts inside 2.5 units and stays audible out to
		/// 5.
		/// </summary>
		private void SetupAudioSources()
		{
			// The argument sets capacity only; the list starts empty.
			_insideElements = new List<ErrorElement>(_askedElements.Length);

			_sources = new AudioSource[_askedElements.Length];
			for (int i = 0; i < _askedElements.Length; i++)
			{
				_sources[i] = _askedElements[i].gameObject.AddComponent<AudioSource>();
				_sources[i].spatialBlend = 1.0f;
				_sources[i].rolloffMode = AudioRolloffMode.Linear;
				_sources[i].minDistance = 0f;
				_sources[i].maxDistance = _askedElements[i].helpToggleDiameter;
				_sources[i].dopplerLevel = 0f;
				_sources[i].playOnAwake = false;
				_sources[i].loop = false;

				_sources[i].clip = helpClip;
			}
		}

		/// <summary>
		/// Tracks enter and leave per element against the user's foot position. Entering the radius
		/// adds the element and plays its clip unless it is already playing. Leaving removes it, so
		/// re-entering plays the clip again, while staying inside never replays it.
		/// </summary>
		private void Update()
		{
			if (active && _useHelp)
			{
				Vector3 position = XR.NotifyManager.instance.activeUser.footPosition;
				float distance = 0f;
				for (int i = 0; i < _askedElements.Length; i++)
				{
					distance = Vector3.Distance(position, _askedElements[i].transform.position);
					if (distance < _askedElements[i].helpToggleRadius)
					{
						if (!_insideElements.Contains(_askedElements[i]))
						{
							if (!_sources[i].isPlaying)
							{
								_sources[i].Play();
							}
							_insideElements.Add(_askedElements[i]);
						}
					}
					else if (_insideElements.Contains(_askedElements[i]))
					{
						_insideElements.Remove(_askedElements[i]);
					}
				}
			}
		}



		public override void StopActivity()
		{
			// JSON du rapport sur la mission de l'utilisateur
			String path = Path.GetTempFileName() + ".json";
			// Path.GetTempFileName creates an empty temp file and returns its name; appending
			// .json gives a separate path, which Save writes.
			Save(path);

			// JSON de la solution a partager au formateur
			String solutionJSON = Path.GetTempFileName() + ".json";

			// Enregistrement des images sur le chemin suivantt
			String solutionFolder = Path.Combine(XR.NotifyManager.sessionPath, "Solution/");
			solutionFolder = PathEx.Normalize(solutionFolder);

			Debug.Log(solutionFolder);

			// The solution folder must exist before SaveSolution creates its Images subfolder and
			// writes PNGs there.
			if (!Directory.Exists(solutionFolder))
			{
				Directory.CreateDirectory(solutionFolder);
			}


			SaveSolution(solutionJSON, solutionFolder);


			// The generator reads the solution JSON written just above and puts the HTML and PDF
			// in the solution folder, next to the Images folder that the relative image paths
			// point into.
			string solutionReportFilename = Path.Combine(solutionFolder, "Solution.pdf");
			string solutionHtmlFilename = Path.Combine(solutionFolder, "Solution.html");
			string solutionTemplateFilename = "template.html";
			string solutionJSONFilepath = solutionJSON;

			Unity.Report.Generate(solutionTemplateFilename,
				solutionReportFilename, solutionHtmlFilename,
				solutionJSONFilepath, false, false, true);

			// Sauvegarde rapport PDF
			SaveReportPDF("Rapport_Anomalies", path, "template.html");


			// Réinitialisation du programme
			XR.NotifyManager.instance.Restart();
		}

		private void SetObjectsActive(bool value)
		{
			ErrorElementsManager.instance.SetErrorElementsActive(value);
		}

		#endregion


		/// <summary>
		/// Builds the user's report from the shared basic tasks, a validation task only when
		/// selection was enabled, and a check task carrying the customSkills entries, then writes
		/// it through SetupJsonSave.
		/// </summary>
		public override void Save(string file = null)
		{
			List<Task> tasks = new List<Task>();
			ActivityManager.AddBasicTasksInActivityReport(ref tasks, currentSettings, ActivityManager.instance.equipmentsData);

			ErrorActivitySettings errorActivitySettings = currentSettings as ErrorActivitySettings;
			if (errorActivitySettings.canBeSelectedByTheUser)
			{
				// Task : Valider les anomalies
				tasks.Add(GetValidatedByTheUserTask());
			}
			// Task : Effectuer la vérification de l'environnement
			Task checkTask = new Task("Effectuer la vérification de l'environnement", string.Empty);
			AddSkills(checkTask);
			checkTask.AddItem("Voir les photographies ci dessous", Result.None);
			tasks.Add(checkTask);


			SetupJsonSave(file, tasks, string.Empty, "3", "3", true);
		}

		/// <summary>
		/// Writes the solution from an optional time task plus one task that lists every asked
		/// element, with its sprite saved as a PNG under solutionFolder/Images and referenced by a
		/// relative path.
		/// </summary>
		protected void SaveSolution(string file, string solutionFolder)
		{
			List<Task> tasks = new List<Task>();

			if (currentSettings.settingsTime.useTime)
			{
				tasks.Add(currentSettings.settingsTime.GetTimeTaskInformation());
			}

			Task errorTask = new Task("Anomalies à identifier", "Liste des anomalies");
			AddSkills(errorTask);

			// On place l'image de chaque erreur dans le dossier
			string imageFolder = Path.Combine(solutionFolder, "Images/");
			imageFolder = PathEx.Normalize(imageFolder);

			Debug.Log(imageFolder);

			if (!Directory.Exists(imageFolder))
			{
				Directory.CreateDirectory(imageFolder);
			}

			for (int i = 0; i < _askedElements.Length; i++)
			{
				// The file name is built from the name and id with special characters removed;
				// AddImage below rebuilds the same expression for the relative path, so the two
				// must stay identical.
				string imagePath = Path.Combine(imageFolder, XR.Snapping.SnappingFunctions.RemoveSpecialCharacters(_askedElements[i].errorData.name + "_" + _askedElements[i].errorData.id + ".png"));
				imagePath = PathEx.Normalize(imagePath);

				// Copies the sprite's texture pixels into a new ARGB32 texture before encoding;
				// GetPixels requires the source texture to be readable.
				Texture2D texture = new Texture2D(_askedElements[i].errorData.sprite.texture.width, _askedElements[i].errorData.sprite.texture.height, TextureFormat.ARGB32, false);
				texture.SetPixels(_askedElements[i].errorData.sprite.texture.GetPixels());
				File.WriteAllBytes(imagePath, texture.EncodeToPNG());

				// The image size passed is half the texture size; a 1024x768 texture is listed as
				// 512x384.
				errorTask.AddImage(ActivityManager.GetFormattedString(_askedElements[i].errorData.name), Path.Combine("Images/", XR.Snapping.SnappingFunctions.RemoveSpecialCharacters(_askedElements[i].errorData.name + "_" + _askedElements[i].errorData.id + ".png")), new Vector2Int(texture.width / 2, texture.height / 2), Result.None);
			}

			GC.Collect();

			tasks.Add(errorTask);

			SetupJsonSave(file, tasks, "Anomalies de l'activité", "3", "3", false);
		}

		/// <summary>
		/// Turns each customSkills entry that has a non-empty category and at least one element
		/// into a Skill, adding one entry per element with an empty second argument; other entries
		/// are skipped.
		/// </summary>
		private void AddSkills(Task task)
		{
			for (int i = 0; i < customSkills.Length; i++)
			{
				if (customSkills[i].category != string.Empty && customSkills[i].elements.Length > 0)
				{
					Skill skill = new Skill(customSkills[i].category);

					for (int j = 0; j < customSkills[i].elements.Length; j++)
					{
						skill.AddElement(customSkills[i].elements[j], string.Empty);
					}

					task.AddSkill(skill);
				}
			}
		}

		/// <summary>
		/// Scores selection as Fail when nothing is selected, Success when everything is, and
		/// Intermediate otherwise, with the selected fraction as the score; 3 of 4 gives 0.75. With
		/// no asked elements, 0 equals Length, so the second check wins with Success, and the
		/// fraction is 0/0, which is NaN.
		/// </summary>
		private Task GetValidatedByTheUserTask()
		{
			Task item = new Task("Valider les anomalies", "L'utilisateur a correctement validé les anomalies présentes dans l'environnement");
			int selected = 0;
			for (int i = 0; i < _askedElements.Length; i++)
			{
				if (_askedElements[i].selected)
				{
					selected++;
				}
			}

			Result valid = Result.Intermediate;
			if (selected == 0) {
				valid = Result.Fail;
			}
			if (selected == _askedElements.Length)
			{
				valid = Result.Success;
			}

			item.AddItem(new Item("Nombre d'élements sélectionnés", valid, new ScoreProgress(((float)selected / (float)_askedElements.Length), true)));
			return item;
		}


	}
}
