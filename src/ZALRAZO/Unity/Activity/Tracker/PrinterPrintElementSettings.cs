/*
 * Step settings that pass once the tablet printer starts printing the document made from the
 * desired element's prefab. StartStep resets the flag and subscribes to the printer event, the
 * handler sets the flag and records the printed object's transform on a match, and Evaluate
 * reports the flag, unsubscribing and clearing it after a success.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class PrinterPrintElementSettings : TrackerStepSettingsBase
    {
        public TabletPrinterApplication printerApplication;
        public MonoBehaviour desiredElement;

        /// <summary>
        /// Set by the handler on a match; it keeps its last value across runs.
        /// </summary>
        public Transform printedDocumentMovingObject { get; private set; }

        public override bool containsPath { get { return false; } }

        private IPrinterItem _printerItem;
        private bool _correctPrintedDocument;

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);
            _correctPrintedDocument = false;

            _printerItem = desiredElement.GetComponent<IPrinterItem>();

            printerApplication.OnDocumentStartPrint += OnElementPrinted;
        }

        private void OnElementPrinted(object element)
        {
            PrintedDocumentRep printedDocumentRep = (PrintedDocumentRep)element;

            if (printedDocumentRep == null)
            {
                _correctPrintedDocument = false;
                return;
            }

            else if (printedDocumentRep.originalPrefab == _printerItem.prefabToGrab)
            {
                // Reached only when the print came from the desired prefab; prints from other
                // prefabs leave the flag as it was.
                _correctPrintedDocument = true;
                printedDocumentMovingObject = printedDocumentRep.targetDefaultObject.transform;
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = _correctPrintedDocument;

            if (_correctPrintedDocument)
            {
                printerApplication.OnDocumentStartPrint -= OnElementPrinted;
                _correctPrintedDocument = false;
            }

            return result;
        }
    }
}
