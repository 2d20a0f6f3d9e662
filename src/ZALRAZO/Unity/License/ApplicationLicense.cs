/*
 * Singleton license component for the running application, built on the shared License base. It
 * stores its license in license.json and passes the product name and settings version 2 to the
 * base Save and Load. It raises a query event when the base input UI is created and a validated
 * event when it is torn down. When CreateInstance reports true, the instance receives this
 * component's settings and events, and a component that is not the instance destroys itself in
 * Awake. Enabled components are tracked in _instances.
 */
using UnityEngine;
using ZALRAZO.License;

namespace ZALRAZO.Unity.License
{
    public sealed class ApplicationLicense : License<ApplicationLicense>
    {
        /// <summary>
        /// When set, replaces Application.productName wherever productName is read, including the
        /// UI title and the name passed to Save and Load.
        /// </summary>
        public EmptyStringEvent OnGetProductName;

        [SerializeField]
        bool showEvents;

        public UnityEngine.Events.UnityEvent OnInputQuery;
        public UnityEngine.Events.UnityEvent OnInputValidated;

        const string LEGAL_FR =
            "La copie et / ou l'utilisation non autorisée de cette application, quelqu'en soit le moyen, " +
            "est strictement interdite. Toutes les informations contenues dans ce logiciel sont et demeurent " +
            "la propriété de ZALRAZO SARL et de ses fournisseurs, le cas échéant. Les concepts intellectuels et " +
            "techniques contenus dans ce document restent la propriété exclusive de ZALRAZO SARL et de ses " +
            "fournisseurs et peuvent être couverts par la loi française et les brevets étrangers, et sont " +
            "protégés par le secret commercial ou le droit d'auteur. La diffusion ou la reproduction de ce " +
            "contenu est strictement interdite sauf autorisation écrite préalable de ZALRAZO SARL.";

        const string LEGAL_EN =
            "Unauthorized copying and/or use of this application, via any medium is strictly prohibited. " +
            "All information contained herein is, and remains the property of ZALRAZO SARL and its suppliers, " +
            "if any. The intellectual and technical concepts contained herein are proprietary to ZALRAZO SARL " +
            "and its suppliers and may be covered by French Law and Foreign Patents, patents in process, " +
            "and are protected by trade secret or copyright law. Dissemination of this information or " +
            "reproduction of this material is strictly forbidden unless prior written permission is obtained " +
            "from ZALRAZO SARL.";

        /// <summary>
        /// Passed with the product name to the base Save and Load, so changing it changes what they
        /// receive for existing license files.
        /// </summary>
        const int JSON_APPLICATION_LICENSE_SETTINGS_VERSION = 2;

        public override string licenseFile
        {
            get
            {
                string temp = System.IO.Path.Combine(licenseFolder, "license.json");
                return temp;
            }
        }

        /// <summary>
        /// When CreateInstance reports true, the instance takes this component's settings and both
        /// events before the duplicate check. A component that is not the instance afterwards is
        /// destroyed at once and returns.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (CreateInstance("ApplicationLicenseManager", this))
            {
                instance.settings = settings;
                instance.OnInputQuery = OnInputQuery;
                instance.OnInputValidated = OnInputValidated;
            }

            if (instance != this)
            {
                DestroyImmediate(this);
                return;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Enabled components join _instances and OnDisable removes them, so the set follows
            // the enabled state.
            _instances.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _instances.Remove(this);
        }

        protected override bool CreateUI()
        {
            bool ret = base.CreateUI();

            // Title and legal text are set only if the base created the UI, but OnInputQuery fires
            // either way. The French legal text is the one shown.
            if (ret)
            {
                // title
                licenseInput.appID.text = productName;

                // legal
                licenseInput.legal.text = LEGAL_FR;
            }

            OnInputQuery.Invoke();

            return ret;
        }

        protected override bool DestroyUI()
        {
            bool ret = base.DestroyUI();

            // Fires after base teardown whether or not the base reported success.
            OnInputValidated.Invoke();

            return ret;
        }

        public override void Save()
        {
            Save(JSON_APPLICATION_LICENSE_SETTINGS_VERSION, productName);
        }

        public override void Load()
        {
            Load(JSON_APPLICATION_LICENSE_SETTINGS_VERSION, productName);
        }

        /// <summary>
        /// With no OnGetProductName listener, the player setting is used. With a listener, its
        /// returned string wins even when it is empty.
        /// </summary>
        string productName
        {
            get
            {
                string ret = Application.productName;

                if (OnGetProductName != null)
                {
                    ret = OnGetProductName.Invoke();
                }

                return ret;
            }
        }
    }
}
