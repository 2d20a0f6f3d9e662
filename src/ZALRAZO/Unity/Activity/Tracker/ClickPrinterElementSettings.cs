/*
 * Passes when the printer application shows the category that contains desiredElement and has that
 * element selected. StartStep resolves the element's IPrinterItem and searches every category for
 * it, caching the first category that lists it. Evaluate then compares the application's current
 * category and selected image index against those cached values.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class ClickPrinterElementSettings : TrackerStepSettingsBase {
        public TabletPrinterApplication printerApplication;
        public MonoBehaviour desiredElement;

        PrinterCategory _category;
        IPrinterItem _printerItem;

        public override bool containsPath {
            get {
                return false;
            }
        }

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);
            _category = null;
            _printerItem = desiredElement.GetComponent<IPrinterItem>();

            // Both loops stop at the first match. If no category lists the item, _category stays
            // null.
            for (int i = 0; i < printerApplication.categories.Length; i++) {
                for (int j = 0; j < printerApplication.categories[i].items.Length; j++) {
                    if (_printerItem == printerApplication.categories[i].items[j]) {
                        _category = printerApplication.categories[i];
                        break;
                    }
                }

                if (_category != null) {
                    break;
                }
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            bool validation = false;

            // The -1 checks guard both array reads, and the selected index is applied to
            // _category's items only after the current category is known to be _category.
            if (printerApplication.currentCategory != -1 && printerApplication.categories[printerApplication.currentCategory] == _category && printerApplication.selectedImageIndex != -1 && _category.items[printerApplication.selectedImageIndex] == _printerItem) {
                validation = true;
            }

            return validation;
        }
    }
}
