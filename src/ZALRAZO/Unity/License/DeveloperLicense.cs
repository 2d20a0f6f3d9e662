/*
 * Developer license component, one per license type, that also runs in the editor. In edit mode,
 * OnEnable loads and validates the license, and SetSerial keeps a serialized decrypted copy of the
 * serial in buildLicenseData. In play mode, XR11 and XR1n components hand that copy to one manager
 * made through CreateInstance. Load maps the type to product and application IDs, reads
 * license.developer.json under the type name, then validates. XR1n in play mode validates against
 * buildLicenseData, and Get searches the enabled components by type.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.License;

namespace ZALRAZO.Unity.License
{
    [ExecuteInEditMode]
    public sealed class DeveloperLicense : License<DeveloperLicense>
    {
        public enum Type
        {
            None = 0,
            XR11 = 1,
            XR1n = 2,
            CAD = 3,
        }

        /// <summary>
        /// Indexed by Type's integer value, so the entry order must follow the enum; for example,
        /// index 2 is the XR1n text.
        /// </summary>
        static public readonly string[] typeDisplayNames =
        {
            "None",
            "XR 1-1 (Runtime need a developer license on target system)",
            "XR 1-* (Runtime free-of-charge for non-commercial use only)",
            "CAD (Licence used to import CAD files)"
        };

        /// <summary>
        /// Defaults to XR11. Its value selects the IDs in UpdateSettings, the Save/Load name, the
        /// UI text and whether Awake makes a manager.
        /// </summary>
        public Type developerLicenseType = Type.XR11;

        /// <summary>
        /// Serialized but hidden. It holds the result of decrypting the current serial in edit
        /// mode, and in play mode it is handed to the manager and used as the reference for XR1n
        /// validation.
        /// </summary>
        [SerializeField, HideInInspector]
        LicenseData buildLicenseData = new LicenseData();

        const string LEGAL_11_FR =
            "Cette application a été générée à partir d'une licence à utilisation commerciale du SDK conçut par " +
            "la société ZALRAZO. L'application générée nécessite qu'une licence de développement possédant au moins " +
            "la cible utilisée pour la compilation soit présente sur la machine qui l'exécute.";

        const string LEGAL_11_EN = "";

        const string LEGAL_1N_FR =
            "Cette application a été générée à partir d'une licence à utilisation non commerciale du SDK conçut " +
            "par la société ZALRAZO. L'application générée ne nécessitent pas qu'une licence de développement soit " +
            "présente sur la machine qui l'exécute si et seulement si elle est usage non commercial uniquement " +
            "(qui n'implique pas de profit).";

        const string LEGAL_1N_EN = "";

        const int JSON_DEVELOPER_LICENSE_SETTINGS_VERSION = 1;

        public override string licenseFile
        {
            get
            {
                string temp = System.IO.Path.Combine(licenseFolder, "license.developer.json");
                return temp;
            }
        }

        public static DeveloperLicense Get(Type type, bool validate = true)
        {
            return Get(new Type[] { type }, validate);
        }

        /// <summary>
        /// Returns the first enabled component, in _instances order, whose type matches any entry
        /// of types. With validate, each match is revalidated and kept only when its state is Ok;
        /// otherwise the search moves on. For example, types {XR11, XR1n} with an invalid XR11
        /// component and a valid XR1n one returns the XR1n one. Returns null when nothing
        /// qualifies.
        /// </summary>
        public static DeveloperLicense Get(Type[] types, bool validate = true)
        {
            DeveloperLicense ret = null;

            foreach (var deveioperLicense in _instances)
            {
                foreach (var type in types)
                {
                    if (deveioperLicense.developerLicenseType == type)
                    {
                        if (validate)
                        {
                            deveioperLicense.LicenseValidate();

                            if (deveioperLicense.licenseState == LicenseState.Ok)
                            {
                                ret = deveioperLicense;
                                break;
                            }
                        }
                        else
                        {
                            ret = deveioperLicense;
                            break;
                        }
                    }
                }
                // The break above only leaves the inner loop; this one ends the outer search.
                if (ret != null) break;
            }

            return ret;
        }

        protected override void Awake()
        {
            base.Awake();

            // A manager is made only in play mode and only for XR11 and XR1n. None and CAD
            // components, and every component in edit mode, stay as they are.
            if (PlayMode.application.isPlaying)
            {
                if (developerLicenseType == Type.XR11 || developerLicenseType == Type.XR1n)
                {
                    if (CreateInstance("DeveloperLicenseManager", this))
                    {
                        // Settings, type and build data are copied before Load, so UpdateSettings
                        // and validation inside Load see this component's values.
                        instance.settings = settings;
                        instance.developerLicenseType = developerLicenseType;
                        instance.buildLicenseData = buildLicenseData;
                        instance.Load();
                    }

                    // A component that is not the manager destroys itself and returns before
                    // further setup.
                    if (instance != this)
                    {
                        DestroyImmediate(this);
                        return;
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            // Added before base.OnEnable runs, so this component is already in _instances while
            // the base enables.
            _instances.Add(this);
            base.OnEnable();

            // In edit mode, DecryptModule.Initialize is called before Load. Any exception is
            // logged, not thrown, so enabling completes even if loading fails.
            if (!PlayMode.application.isPlaying)
            {
                try
                {
                    DecryptModule.Initialize();
                    Load();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _instances.Remove(this);
        }

        public override bool SetSerial(string text, bool overrideSerial = false)
        {
            var ret = base.SetSerial(text, overrideSerial);
            var serial = GetSerial();

            // Re-decrypts only when the stored serial differs and only in edit mode, with a
            // private dongle ID of 0 and no public dongle ID. In play mode buildLicenseData stays
            // as it was built.
            if (buildLicenseData.serial != serial)
            {
                if (!PlayMode.application.isPlaying)
                {
                    buildLicenseData = LicenseData.Decrypt(settings.productID, serial, 0, null);
                }
            }

            return ret;
        }

        /// <summary>
        /// Do not use at runtime
        /// </summary>
        /// <returns>null if a validation error is encountered</returns>
        public LicenseData DecryptBuildSerial()
        {
            // Null when there is no build data or no serial. Otherwise it decrypts the stored
            // serial with its stored dongle IDs, without changing buildLicenseData.
            LicenseData ret = null;

            if (buildLicenseData != null && buildLicenseData.serial != null)
            {
                ret = LicenseData.Decrypt(settings.productID, buildLicenseData.serial, buildLicenseData.privateDongleID, buildLicenseData.publicDongleID);
            }

            return ret;
        }

        public override void LicenseValidate()
        {
            // XR1n in play mode checks against buildLicenseData instead of running base
            // validation. Every other case, including XR1n in the editor, goes to
            // base.LicenseValidate.
            if (PlayMode.application.isPlaying && developerLicenseType == Type.XR1n)
            {
                var currentState = LicenseState.Invalid;

                // datas stays locked while it is searched and while editData is written.
                lock (datas)
                {
                    /*
                     * Copy data
                     */
                    for (int i = 0; i < datas.Count; ++i)
                    {
                        var data = datas[i];

                        // An entry matches only if its application ID, public dongle ID, serial
                        // and all four system flags equal the build data. The first match is
                        // copied into editData.
                        if (  data.applicationID == settings.applicationID
                           && data.publicDongleID == buildLicenseData.publicDongleID
                           && data.serial == buildLicenseData.serial
                           && data.classic == buildLicenseData.classic
                           && data.cave == buildLicenseData.cave
                           && data.rift == buildLicenseData.rift
                           && data.vive == buildLicenseData.vive
                           )
                        {
                            editData.CopyFrom(data, true);
                            currentState = LicenseState.Ok;
                            break;
                        }
                    }

                    /*
                     * For XR 1-n licenses, simply copy user license if they are set
                     */
                    if (currentState != LicenseState.Ok)
                    {
                        // Without a matching entry, a user serial equal to the build serial still
                        // passes, by taking the build data whole.
                        if (editData.serial == buildLicenseData.serial)
                        {
                            editData.CopyFrom(buildLicenseData, true);
                            currentState = LicenseState.Ok;
                        }
                        else
                        {
                            // Otherwise both error codes are cleared, the build public dongle ID
                            // is shown and the view is flagged for refresh. The state stays
                            // Invalid.
                            editData.errorCodeDecryptLicense = 0;
                            editData.errorCodeGetEncryptedPrivateDongleID = 0;
                            editData.publicDongleID = buildLicenseData.publicDongleID;
                            updateView = true;
                        }
                    }
                }

                licenseState = currentState;

                // Each call uses up one pending event, a USB one before a user one, never both.
                if (usbEvent > 0)
                {
                    usbEvent--;
                }
                else if (userEvent > 0)
                {
                    userEvent--;
                }
            }
            else
            {
                base.LicenseValidate();
            }
        }

        /// <summary>
        /// The title is always set when the UI is created. Type text and French legal text are set
        /// only for XR11 and XR1n, so CAD and None keep what the base UI shows.
        /// </summary>
        protected override bool CreateUI()
        {
            bool ret = base.CreateUI();

            if (ret)
            {
                // title
                licenseInput.title.text = "Licence développement";

                // appID
                switch (developerLicenseType)
                {
                    case Type.XR11:
                        licenseInput.appID.text = "Type DEV-1-1";
                        licenseInput.legal.text = LEGAL_11_FR;
                        break;

                    case Type.XR1n:
                        licenseInput.appID.text = "Type DEV-1-*";
                        licenseInput.legal.text = LEGAL_1N_FR;
                        break;
                }
            }

            return ret;
        }

        protected override bool DestroyUI()
        {
            bool ret = base.DestroyUI();

            return ret;
        }

        /// <summary>
        /// Maps the type to fixed IDs: None gives product 0 and application 0xffff, XR11 gives 1
        /// and 1, CAD gives 1 and 2, and XR1n gives 1 and 3. Load calls it before the base Load.
        /// </summary>
        void UpdateSettings()
        {
            switch (developerLicenseType)
            {
                case Type.None:
                    settings.productID = 0;
                    settings.applicationID = 0xffff;
                    break;

                case Type.XR11:
                    settings.productID = 1;
                    settings.applicationID = 1;
                    break;

                case Type.XR1n:
                    settings.productID = 1;
                    settings.applicationID = 3;
                    break;

                case Type.CAD:
                    settings.productID = 1;
                    settings.applicationID = 2;
                    break;
            }
        }

        public override void Save()
        {
            // The name passed is the enum name, for example "XR1n", so renaming an enum member
            // changes what is passed for existing files.
            Save(JSON_DEVELOPER_LICENSE_SETTINGS_VERSION, developerLicenseType.ToString());
        }

        public override void Load()
        {
            // Order matters: the IDs are set for the type, the file is read, and then the state is
            // recomputed from what was loaded.
            UpdateSettings();
            Load(JSON_DEVELOPER_LICENSE_SETTINGS_VERSION, developerLicenseType.ToString());
            LicenseValidate();
        }
    }
}
