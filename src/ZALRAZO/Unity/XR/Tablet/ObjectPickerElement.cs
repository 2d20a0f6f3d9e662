/*
 * A tablet button that lets a user take an object. The object is either a scene object
 * implementing ITargetMoveObject or a copy spawned from a prefab by a BasicDistributor. Init must
 * run first: it creates a distributor holder when only a prefab is given, wires the snap, release
 * and destroy events, and sets the label. It also decides whether colours can be changed and may
 * build a stripped preview. SelectElement either opens the colour picker, whose callback grabs the
 * object and applies the chosen colours, or grabs directly. Grabbing logs the selection and
 * simulates a pointer-down and trigger press on the user's device.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Snapping;
using Logs = ZALRAZO.Unity.XR.Snapping.Logs;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet {
	public class ObjectPickerElement : UIAdvancedButton {

		public GameObject preview { get; private set; }

		public SnappingEvent OnSnap;
		public SnappingEvent OnRelease;
		public SnappingEvent OnDestroy;
		[Optional]
		public Transform objectTransform;
		[Optional]
		public GameObject prefab;

		protected ITargetMoveObject _target;
		protected BasicDistributor _distributor;

		[SerializeField]
		private bool _canChangeColor;

		/// <summary>
		/// A distributor takes precedence over a directly targeted object when both exist.
		/// </summary>
		public bool targetActive {
			get {
				if(_distributor != null)
					return _distributor.active;

				if(_target != null)
					return _target.active;

				return false;
			}
		}

		[Optional]
		public UIAdvancedButton linkedCategory;
		protected UITopUIs _uiTopUIs;
		public virtual void Init(UITopUIs uiTopUIs, TabletObjectsPickerApplication application) {
			_uiTopUIs = uiTopUIs;
			if(this.button == null)
			this.button = GetComponent<Button>();
			// With only a prefab, an empty holder named after it is created far from the origin. A
			// BasicDistributor is added to the holder to spawn copies of the prefab.
			if(prefab != null && objectTransform == null) {
				objectTransform = new GameObject(prefab.name).transform;
				SnappingFunctions.FormatTransformName(objectTransform);
				objectTransform.position = Vector3.one * 999f;
				_distributor = objectTransform.gameObject.AddComponent<BasicDistributor>();
				_distributor.prefab = prefab;
			}

			// objectTransform must be set at this point, either from the inspector or by the block
			// above.
			_target = objectTransform.GetComponent<ITargetMoveObject>();
			if(_target != null)
				_target.SetEvents(OnSnap,OnRelease,OnDestroy);

			// Reassigned from the object itself, so a distributor already placed on
			// objectTransform is also picked up.
			_distributor = objectTransform.GetComponent<BasicDistributor>();
			if(_distributor != null) {
				_distributor.OnSnapSpawnedObject += OnSnap;
				_distributor.OnReleaseSpawnedObject += OnRelease;
				_distributor.OnDestroySpawnedObject += OnDestroy;
			}

			// The label is derived only when none is set. With a linked category, every occurrence
			// of the category's text is removed from the object name before formatting.
			if(highlightText == string.Empty) {
				if(linkedCategory != null)
					highlightText = UITablet.GetFormattedString(objectTransform.name.Replace(linkedCategory.highlightText,string.Empty));
				else
					highlightText = UITablet.GetFormattedString(objectTransform.name);
			}

			// For a distributor, the colour check reads its prefab; for a scene object, it reads
			// the object itself.
			IColorable target = null;
			if(_distributor != null) {
				if (_distributor.prefab != null)
					target = _distributor.prefab.GetComponent<IColorable>();
			} else
				target = objectTransform.GetComponent<IColorable>();

			if(target != null) {
				var canChangeColor = target.colorableActive;
				// Colour changing stays enabled only if a shared material somewhere in the
				// hierarchy has a name containing ColorPickerCache.EDITABLE_STRING.
				if(canChangeColor) {
					canChangeColor = false;
					var materials = new List<Material>();
					GetSharedMaterials(target.transform, materials);

					for(var m = 0; m < materials.Count; m++) {
						if(!materials[m].name.Contains(ColorPickerCache.EDITABLE_STRING))
							continue;

						canChangeColor = true;
						break;
					}

					// Only a scene object gets the result written back. For a distributor the
					// prefab is left alone, and GrabObject applies the flag to each spawned copy
					// instead.
					if(_distributor == null)
						target.colorableActive = canChangeColor;
					_canChangeColor = canChangeColor;
				}
			}
			else _canChangeColor = false;

			// The button's second child must carry the Text that shows the label.
			transform.GetChild(1).GetComponent<Text>().text = highlightText;
			if(application.showPreview)
				SetupPreviewObject(application);
		}

		/// <summary>
		/// Previews are built only for distributor-based elements.
		/// </summary>
		private void SetupPreviewObject(TabletObjectsPickerApplication application) {
			if(_distributor != null) {
				preview = Instantiate(_distributor.prefab);
				// Colliders go first, then every MonoBehaviour except SnappingSettings, then the
				// SnappingSettings in a separate pass.
				foreach(var collider in preview.GetComponentsInChildren<Collider>(true))
					Destroy(collider);

				foreach(var element in preview.GetComponentsInChildren<MonoBehaviour>(true)) {
					if(element is SnappingSettings)
						continue;

					Destroy(element);
				}

				foreach(var element in preview.GetComponentsInChildren<SnappingSettings>(true)) {
					Destroy(element);
				}

				// Rotation is reset before measuring so the bounds match the preview's upright
				// pose.
				preview.transform.rotation = Quaternion.identity;
				var bounds = MeshTools.GetEncapsulatedBounds(preview.transform);
				preview.transform.SetParent(application.previewParent);
				preview.transform.localPosition = -bounds.centerOffset;
				preview.transform.localRotation = Quaternion.identity;
				preview.transform.localScale = Vector3.one;
				// Objects larger than one unit are scaled down to fit. Example: size (2, 0.5, 1)
				// gives a factor of 0.5, and the centre offset is scaled by the same factor so the
				// preview stays centred.
				if(bounds.bounds.size.MaxAxis() > 1) {
					float factor = 1f / bounds.bounds.size.MaxAxis();
					preview.transform.localScale = Vector3.one * factor;
					preview.transform.localPosition = -bounds.centerOffset * factor;
				}

				// The preview starts hidden.
				preview.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Depth-first walk collecting every renderer's shared materials, duplicates included.
		/// </summary>
		private void GetSharedMaterials(Transform transform, List<Material> materials) {
			var renderer = transform.GetComponent<Renderer>();
			if(renderer != null)
				materials.AddRange(renderer.sharedMaterials);

			for(var i = 0; i < transform.childCount; i++) {
				GetSharedMaterials(transform.GetChild(i), materials);
			}
		}

		/// <summary>
		/// Does nothing when the device has no input.
		/// </summary>
		public virtual void GrabObject(IUserDevice userDevice) {
			if(userDevice.input != null) {
				if(_distributor != null) {
					SnappingOptions.LogComplexityAndEvent(UITablet.logEventHash, string.Format("Sélection de l'objet {0} depuis la tablette", _distributor.prefab.name), Logs.ComplexityType.resting, objectTransform, 1f);
					_distributor.OnPointer(PointerEvent.down, userDevice);
					// The trigger is marked as down before OnInteract, so the distributor treats
					// the call as a trigger press.
					userDevice.input.buttonDown.Add(ButtonID.TRIGGER_CLASSIC);
					_distributor.OnInteract(userDevice);

					// The colour flag is copied to the copy just spawned for this hand, since the
					// prefab was never changed.
					if(_canChangeColor) {
						var spawnedObject = _distributor.GetLastSpawnedObject(userDevice.side);
						var targetable = spawnedObject.GetComponent<IColorable>();
						if(targetable != null)
							targetable.colorableActive = _canChangeColor;
					}
				}
				else {
					SnappingOptions.LogComplexityAndEvent(UITablet.logEventHash, string.Format("Sélection de l'objet {0} depuis la tablette", _target.transform.name), Logs.ComplexityType.resting, objectTransform, 1f);
					userDevice.input.buttonDown.Add(ButtonID.TRIGGER_CLASSIC);
					_target.OnPointer(PointerEvent.down, userDevice);
					_target.OnInteract(userDevice);
				}
			}
		}

		public virtual void SelectElement(IUserDevice userDevice) {
			if(_canChangeColor) {
				// The grab is deferred to the popup's callback, so the object is taken only after
				// colours are chosen.
				_uiTopUIs.ShowPopup("ColorPicker", new EmptyEvent(() => {
					GrabElementWithColor(userDevice);
				}));
				_uiTopUIs.GetPopup<TabletColorPickerPopup>().SetCurrentObjectName(highlightText);
				if(_distributor != null) {
					_uiTopUIs.GetPopup<TabletColorPickerPopup>().SetupColorPickerFromTransform(_distributor.prefab.transform);
					return;
				}

				_uiTopUIs.GetPopup<TabletColorPickerPopup>().SetupColorPickerFromTransform(prefab != null ? prefab.transform : objectTransform);
			}
			else
				GrabObject(userDevice);
		}

		/// <summary>
		/// The side is read before grabbing. Colours then go to the copy last spawned on that side
		/// or, for a scene object, to the target selected by the active user's DeviceSnapping on
		/// that side. The popup is hidden afterwards.
		/// </summary>
		private void GrabElementWithColor(IUserDevice userDevice) {
			var colorPicker = _uiTopUIs.GetPopup<TabletColorPickerPopup>();
			var side = userDevice.side;
			GrabObject(userDevice);
			SnappingOptions.LogComplexityAndEvent(UITablet.logEventHash, "Changement de la couleur d'un objet depuis la tablette", Logs.ComplexityType.resting, objectTransform, 1f);
			if(_distributor != null)
				colorPicker.ApplyColors(_distributor.GetLastSpawnedObject(userDevice.side).transform.GetComponent<IColorable>());
			else {
				var device = NotifyManager.instance.activeUser.GetDevice(side) as DeviceSnapping;
				colorPicker.ApplyColors(device.selectedTarget.transform.GetComponent<IColorable>());
			}

			_uiTopUIs.Hide();
		}
	}
}
