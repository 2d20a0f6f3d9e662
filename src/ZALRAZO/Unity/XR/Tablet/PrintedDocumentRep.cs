/*
 * Represents a printed document in XR, with the clone of a prefab doing the actual interaction.
 * Create builds a mesh object with a disabled box collider and clones the prefab. It hooks the
 * clone's release callback and sets its replay id. FinalizePrinting stores the grab callback and
 * enables the collider, so it must run before interaction. Pointer and interact events pass to the
 * clone's ITargetDefault, and a trigger press then fires the grab callback and destroys this
 * object.
 */
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet {
    public class PrintedDocumentRep:MonoBehaviour, ITargetDefault,IActivable {
        EmptyEvent _grabEvent;

        [SerializeField,Validator.Required]

        Texture2D _printedTexture;

        [Validator.Required]
        public GameObject targetDefaultObject;

        public GameObject originalPrefab { get; private set; }
        ITargetDefault _targetDefault;

        public bool active {
            get => _active;
            set => _active = value;
        }
        bool _active = true;
        BoxCollider _collider;
        public static PrintedDocumentRep Create(GameObject targetDefaultToClone, Material printedMaterial, Mesh mesh) {
            var printableRep = new GameObject("__DYNAMIC_PrintedDocumentRep",
                typeof(MeshFilter),
                typeof(MeshRenderer),
                typeof(PrintedDocumentRep)).GetComponent<PrintedDocumentRep>();
            printableRep.transform.localEulerAngles=new Vector3(0,0,180);
            // The source prefab is kept here, while every later setup step targets the clone.
            printableRep.originalPrefab = targetDefaultToClone;
            
            printableRep.targetDefaultObject = GameObject.Instantiate(targetDefaultToClone);
            printableRep.targetDefaultObject.name = targetDefaultToClone.name;
            
            // Only a clone with ITargetMoveObject gets the release hook, which fires when it is
            // released onto a snapping surface.
            if (printableRep.targetDefaultObject.GetComponent<ITargetMoveObject>() != null) {
                printableRep.targetDefaultObject.GetComponent<ITargetMoveObject>().SetEvents(null,
                    printableRep.OnReleaseSnappingObject, null);
            }

            if (printableRep.targetDefaultObject.GetComponent<IReplayable>() != null) {
                // The id comes from the printer's static counter; for example, a counter of 3
                // gives "@_printedDocument_3".
                printableRep.targetDefaultObject.GetComponent<IReplayable>().replayId = $"@_printedDocument_{TabletPrinterApplication.printCounter}";
            }

          

            // OnInteract and OnPointer both forward through this reference.
            printableRep._targetDefault = printableRep.targetDefaultObject.GetComponent<ITargetDefault>();
            printableRep.GetComponent<MeshFilter>().sharedMesh = mesh;
            printableRep.GetComponent<MeshRenderer>().sharedMaterial = printedMaterial;
            
            printableRep._collider = printableRep.gameObject.AddComponent<BoxCollider>();
            // The collider stays off until FinalizePrinting, so the document cannot be hit while
            // printing.
            printableRep._collider.enabled = false;
            return printableRep;
        }

        internal void FinalizePrinting(EmptyEvent grabEvent) {
            _grabEvent = grabEvent;
            _collider.enabled = true;
        }
        
        public void OnInteract(IUserDevice userDevice) {
            
            // The trigger state is read first, and the clone receives the interaction whether or
            // not the trigger was pressed.
            var isDown = userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_POINTER);
            _targetDefault.OnInteract(userDevice);
            
            if (!isDown)
                return;
            // This is the callback handed to FinalizePrinting.
            _grabEvent(); 
            Destroy(gameObject);
        }

        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
            return _targetDefault.OnPointer(pointer, userDevice);
        }

        void OnReleaseSnappingObject(Transform transform, SnappingSurface surface) {
            // The clone's replay entry is removed before the clone is destroyed, and this object
            // itself stays.
            ReplayManager.instance.Unregister(targetDefaultObject.GetComponent<IReplayable>());
            Destroy(targetDefaultObject);
        }
    }
}
