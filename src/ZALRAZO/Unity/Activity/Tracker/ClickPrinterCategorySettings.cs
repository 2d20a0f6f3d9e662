/*
 * Passes when the printer application's selected category is desiredCategory; a currentCategory of
 * -1 means nothing is selected and fails the step before the categories array is indexed.
 */
using UnityEngine;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class ClickPrinterCategorySettings : TrackerStepSettingsBase {
        public TabletPrinterApplication printerApplication;
        public PrinterCategory desiredCategory;

        public override bool containsPath {
            get {
                return false;
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            bool validation = false;

            if (printerApplication.currentCategory != -1 && printerApplication.categories[printerApplication.currentCategory] == desiredCategory) {
                validation = true;
            }

            return validation;
        }
    }
}
