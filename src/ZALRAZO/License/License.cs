/*
 * Decrypts license serials through the native Core and DecryptModule calls, stores the results in
 * a JSON file, and runs a Unity singleton component that keeps a license state up to date.
 * CreateInstance builds the GameObject. OnEnable registers for USB device changes, and Start (for
 * the singleton in play mode only) loads the stored licenses and starts a background loop. That
 * loop reacts to the usbEvent and userEvent counters and to activation requests: it runs
 * LicenseValidate, which decrypts the stored serials and then the edited one, and sets
 * licenseState and updateView. Update on the main thread reads those flags to show, fill, save and
 * remove the license UI, while networkActivation passes the activation steps between the two
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using ZALRAZO.License;
using ZALRAZO.Unity;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils.Checksum;
using ZALRAZO.Utils.Threading;
using ZALRAZO.Unity.ThreadSafe;
using ZALRAZO.Unity.SystemProcess;
using static ZALRAZO.Unity.SystemProcess.Logging;
using ZALRAZO.Unity.License.UI;
using System.Runtime.InteropServices;
using System.Text;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using Thread = ZALRAZO.Utils.Threading.Thread;
using Type = ZALRAZO.Unity.SystemProcess.Logging.Type;

namespace ZALRAZO.License
{
    public class Const
    {
        /// <summary>
        /// Default passed as the product identifier to every decryption call through
        /// Settings.productID.
        /// </summary>
        public const uint DEFAULT_PRODUCT_ID = 1;
    }
    
    /// <summary>
    /// Per-application identifiers: productID goes to the native decryption calls, and a decrypted
    /// license passes only when its application ID equals applicationID.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        public uint productID = Const.DEFAULT_PRODUCT_ID;
        public ushort applicationID = 65535;
    }
    
    /// <summary>
    /// One license record: the serial, the dongle identifiers and enabled systems obtained by
    /// decrypting it, and the two native error codes from that decryption; Save and Load never
    /// touch the error codes, so they live only in memory.
    /// </summary>
    [System.Serializable]
    public class LicenseData
    {
        public string   serial;
        public uint     privateDongleID;
        public uint     applicationID;
        public bool     classic;
        public bool     cave;
        public bool     rift;
        public bool     vive;
        /// <summary>
        /// Kept private but still serialized by Unity because of SerializeField; the publicDongleID
        /// property is a plain pass-through to it.
        /// </summary>
        [SerializeField]
        private string _publicDongleID;
        
        /// <summary>
        /// Nonzero when the native call that reads the encrypted dongle ID failed; dongleReady is
        /// derived from it.
        /// </summary>
        public uint     errorCodeGetEncryptedPrivateDongleID;
        public short    errorCodeDecryptLicense;
        
        public LicenseData()
        {
            serial                          = string.Empty;
            privateDongleID                 = 0;
            applicationID                   = 0;
            classic                         = false;
            cave                            = false;
            rift                            = false;
            vive                            = false;
            publicDongleID                  = string.Empty;
            errorCodeGetEncryptedPrivateDongleID = 0;
            errorCodeDecryptLicense         = 0;
        }
        
        public string publicDongleID 
        { 
            get
            {
                return _publicDongleID;
            }
            set
            {
                _publicDongleID = value;
            }
        }
        
        /// <summary>
        /// Writes the persisted fields under the keys Load reads back: publicDongleID goes under
        /// "id", which the outer Save matches entries on, and privateDongleID under "serialNumber".
        /// </summary>
        public void Save(JSONNode node)
        {
            node["serial"]          = serial;
            node["id"]              = publicDongleID;
            node["serialNumber"].AsUint = privateDongleID;
            node["applicationID"].AsUint = applicationID;
            node["classic"].AsBool   = classic;
            node["cave"].AsBool     = cave;
            node["rift"].AsBool     = rift;
            node["vive"].AsBool     = vive;
        }
        
        /// <summary>
        /// Reads the keys written by Save and leaves both error codes as they were on this object.
        /// </summary>
        public void Load(JSONNode node)
        {
            serial                  = node["serial"].AsString;
            publicDongleID          = node["id"];
            privateDongleID         = node["serialNumber"].AsUint;
            applicationID           = node["applicationID"].AsUint;
            classic                 = node["classic"].AsBool;
            cave                    = node["cave"].AsBool;
            rift                    = node["rift"].AsBool;
            vive                    = node["vive"].AsBool;
        }
        
        /// <summary>
        /// Copies every field including both error codes; with overwriteSerial false the serial is
        /// kept, as LicenseValidate does before setting it through SetSerial so that userEvent is
        /// bumped.
        /// </summary>
        public void CopyFrom(LicenseData data, bool overwriteSerial = true)
        {
            if (overwriteSerial)
            {
                serial = data.serial;
            }
            publicDongleID                  = data.publicDongleID;
            privateDongleID                 = data.privateDongleID;
            applicationID                   = data.applicationID;
            classic                         = data.classic;
            cave                            = data.cave;
            rift                            = data.rift;
            vive                            = data.vive;
            errorCodeGetEncryptedPrivateDongleID = data.errorCodeGetEncryptedPrivateDongleID;
            errorCodeDecryptLicense         = data.errorCodeDecryptLicense;
        }
        
        /// <summary>
        /// Returns true at the first differing field, checking the same ten fields CopyFrom copies,
        /// so a field added to one belongs in the other too.
        /// </summary>
        public bool HasChange(LicenseData data)
        {
            if(serial != data.serial)
            {
                return true;
            }
            if(privateDongleID != data.privateDongleID)
            {
                return true;
            }
            if(applicationID != data.applicationID)
            {
                return true;
            }
            if(classic != data.classic)
            {
                return true;
            }
            if(cave != data.cave)
            {
                return true;
            }
            if(rift != data.rift)
            {
                return true;
            }
            if(vive != data.vive)
            {
                return true;
            }
            if(publicDongleID != data.publicDongleID)
            {
                return true;
            }
            if(errorCodeGetEncryptedPrivateDongleID != data.errorCodeGetEncryptedPrivateDongleID)
            {
                return true;
            }
            if(errorCodeDecryptLicense != data.errorCodeDecryptLicense)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// True when the native dongle-ID call reported no error; a fresh LicenseData counts as
        /// ready because its code starts at 0.
        /// </summary>
        public bool dongleReady
        { 
            get
            {
                return errorCodeGetEncryptedPrivateDongleID == 0;
            }
        }
        
        /// <summary>
        /// Builds a record from a serial through the native calls; with no dongle IDs given, the
        /// public ID is read from the attached dongle, and when both are given they are used as-is.
        /// Any exception, including the pairing check, is logged and the partly filled record
        /// returned, so callers always get a non-null object; a null serial yields an all-empty
        /// record.
        /// </summary>
        public static LicenseData Decrypt(uint productID, string serial, uint privateDongleID = 0, string publicDongleID = null)
        {
            LicenseData data    = new LicenseData();
            try
            { 
                if (serial != null)
                {
                    // Throws when exactly one of the two IDs is given, e.g. privateDongleID 5 with
                    // publicDongleID null; && binds tighter than ||, so each side is one such
                    // case.
                    if(privateDongleID > 0 && string.IsNullOrEmpty(publicDongleID) || privateDongleID == 0 && !string.IsNullOrEmpty(publicDongleID))
                    {
                        throw new Exception("Private AND public dongle ID MUST be given at the same time");
                    }

                    data.serial = serial;
                    if (string.IsNullOrEmpty(publicDongleID))
                    {
                        data.publicDongleID = Core.GetEncryptedPrivateDongleID(productID, out data.errorCodeGetEncryptedPrivateDongleID);
                    }
                    else
                    {
                        data.publicDongleID = publicDongleID;
                    }
                    // The decrypt error code goes straight into the result, and the packet fields
                    // below are read regardless of that code.
                    Core.LicensePacket packet   = Core.DecryptLicense(productID, serial, out data.errorCodeDecryptLicense, privateDongleID);

                    data.applicationID          = packet.applicationID;
                    data.privateDongleID        = packet.dongleID;
                    data.classic                = Core.IsSystemEnabled(packet, Core.SystemID.Classic);
                    data.cave                   = Core.IsSystemEnabled(packet, Core.SystemID.Cave);
                    data.rift                   = Core.IsSystemEnabled(packet, Core.SystemID.Rift);
                    data.vive                   = Core.IsSystemEnabled(packet, Core.SystemID.Vive);

                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return data;
        }
        
        /// <summary>
        /// Return a human readable string description for debug purpose only
        /// </summary>

        public override string ToString()
        {
            string text  = string.Format("{0} dongleID:[{1}:{2}](appID:{3}) ", serial, privateDongleID, publicDongleID, applicationID);

            text += string.Format("\n                  Error codes: {0} {1}", errorCodeGetEncryptedPrivateDongleID, errorCodeDecryptLicense);

            return text;
        }
        /// <summary>
        /// Obtained lazily from the registered ILogging implementation; it stays null, and is
        /// looked up again on each access, until one is registered.
        /// </summary>
        private static ILogger _logger = null;
        public static ILogger logger
        {
            get
            {
                if(_logger == null)
                {
                    var loggingInterface = Implementator.Get<ILogging>();
                    if(loggingInterface != null)
                    {
                        _logger = loggingInterface.Get("UnityLogger","LICENSE");
                    }
                }
                return _logger;
            }
        }
        
        /// <summary>
        /// Calls to this method are removed at compile time unless the DEBUG_LICENSE symbol is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_LICENSE")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
    }
}

namespace ZALRAZO.Unity.License
{
    /// <summary>
    /// Singleton base where T is the concrete subclass, so the static instance is separate for each
    /// subclass; subclasses supply the file path and Save/Load, which can call the protected
    /// overloads taking a version and node name.
    /// </summary>
    public abstract class License<T> : License where T : License
    {
        /// <summary>
        /// Hook that decides whether decrypted data without native errors is accepted; see
        /// ExternalLicenseDataCheck.
        /// </summary>
        public delegate LicenseCheck OnLicenceDataCheckDelegate(LicenseData data);
       
        private LicenseState _licenseState;
        /// <summary>
        /// Copied from Time.frameCount in Update on the main thread so the license thread can
        /// compare frames without calling the Unity API.
        /// </summary>
        protected int safeFrameCount;
        
        [NonSerialized]
        private static T _instance;

        [NonSerialized]
        private static GameObject instanceGameObject;
        
        protected Thread licenseThread;
        
        /// <summary>
        /// Raised from either thread when something the UI shows has changed; Update passes the
        /// data to the view and clears it.
        /// </summary>
        public bool         updateView = false;
        public Settings     settings = new Settings();
        
        /// <summary>
        /// The license currently shown and edited; its serial is what LicenseValidate tries after
        /// the stored ones.
        /// </summary>
        protected LicenseData editData = new LicenseData();
        /// <summary>
        /// Stored licenses from the file; LicenseValidate works on it under a lock and moves the
        /// first valid entry to index 0.
        /// </summary>
        protected List<LicenseData> datas = new List<LicenseData>();
        
        /// <summary>
        /// Held in a field so the delegate handed to native code stays referenced, and so OnDisable
        /// can unregister the same object.
        /// </summary>
        private DecryptModule.USB.ChangeEventCallback UsbChangeEventCallback;
        public event OnLicenceDataCheckDelegate OnLicenceDataCheck;
        public event EmptyStringEvent OnGetLicenceTarget;
        
        /// <summary>
        /// Only activation responses whose "version" equals this value are parsed by
        /// GetSerialFromJson.
        /// </summary>
        private const int ACTIVATION_JSON_VERSION = 1;
        
        public abstract string licenseFile    { get; }
        
        public abstract void Save();
        public abstract void Load();
             
        public string GetSerial()
        {
            return editData.serial;
        }
        
        /// <summary>
        /// Changes the edited serial and increments userEvent so the license thread validates
        /// again; overrideSerial forces this even for unchanged text. Returns whether it set
        /// anything, and also serves as the UI's OnValidate callback.
        /// </summary>
        public virtual bool SetSerial(string text, bool overrideSerial = false)
        {
            if (editData.serial != text || overrideSerial)
            {
                editData.serial = text;
                userEvent++;
                return true;
            }
            return false;
        }
        
        public bool classicSupported
        {
            get
            {
                return editData.classic;
            }
        }
        
        public bool caveSupported
        {
            get
            {
                return editData.cave;
            }
        }
        public bool riftSupported
        {
            get
            {
                return editData.rift;
            }
        }
        
        public bool viveSupported
        {
            get
            {
                return editData.vive;
            }
        }
        
        public bool dongleReady
        {
            get
            {
                return editData.dongleReady;
            }
        }
        
        /// <summary>
        /// Empty unless the dongle ID was read without error, so an ID from a failed read is never
        /// returned.
        /// </summary>
        public string dongleID
        {
            get
            {
                if (editData.dongleReady)
                {
                    return editData.publicDongleID;   
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The setter raises updateView only on an actual change of state.
        /// </summary>
        public LicenseState licenseState
        {
            get
            {
                return _licenseState;
            }
            protected set
            {
                if (_licenseState != value)
                {
                    _licenseState     = value;
                    updateView        = true;
                }
            }
        }
        
        /// <summary>
        /// Count of pending USB changes, starting at 1 so the first loop pass validates once; each
        /// set raises updateView and clamps values below 0 to 0.
        /// </summary>
        int _usbEvent = 1;
        public int usbEvent
        {
            get
            {
                return _usbEvent;
            }
            protected set
            {
                updateView          = true;
                _usbEvent           = value;
                if(_usbEvent < 0)
                {
                    _usbEvent       = 0;
                }
            }
        }
        
        /// <summary>
        /// Same scheme for user edits: SetSerial and the activation process exit increment it, and
        /// the initial 1 also forces a first check.
        /// </summary>
        int _userEvent = 1;
        public int userEvent
        {
            get
            {
                return _userEvent;
            }
            protected set
            {
                updateView          = true;
                _userEvent          = value;
                if(_userEvent < 0)
                {
                    _userEvent      = 0;
                }
            }
        }
        
        public static bool isInstantiated
        {
            get
            {
                return instance != null;
            }
        }

        public static T instance
        {
            get
            {
                return _instance;
            }
            protected set
            {
                _instance = value;
            }
        }
        
        /// <summary>
        /// Vendor subfolder of the machine-wide application data folder; CreateDirectory runs on
        /// every access and does nothing when the folder exists.
        /// </summary>
        public static string licenseFolder 
        {
            get
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                path        = Path.Combine(path, "ZALRAZO");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        
        /// <summary>
        /// Creates the singleton only when neither the instance nor its GameObject exists,
        /// otherwise returns false. The object stays inactive while the component is added, so the
        /// sender's callbacks are copied onto the new instance before its Awake, OnEnable and Start
        /// run on activation.
        /// </summary>
        protected static bool CreateInstance(string name, T sender)
        {
            if ((instance == null) && (instanceGameObject == null)) 
            {
                DecryptModule.Initialize();
            
                instanceGameObject                  = new GameObject(name);
                instanceGameObject.SetActive(false);
                instanceGameObject.transform.position = Vector3.zero;
                instance                            = instanceGameObject.AddComponent<T>();
                (instance as License<T>).OnLicenceDataCheck = (sender as License<T>).OnLicenceDataCheck;
                (instance as License<T>).OnGetLicenceTarget = (sender as License<T>).OnGetLicenceTarget;
                instanceGameObject.SetActive(true);
                return true;
            }
            return false;
        }

        protected static List<T> _instances = new List<T>();
        
        /// <summary>
        /// Initializes the native module and registers UsbChangeEvent for device changes; OnDisable
        /// unregisters it, so each enable/disable pair balances.
        /// </summary>
        protected virtual void OnEnable()
        {
            DecryptModule.Initialize();
            
            UsbChangeEventCallback              = new DecryptModule.USB.ChangeEventCallback(UsbChangeEvent);
            int id                              = DecryptModule.USB.RegisterChangeEvent(UsbChangeEventCallback);
            long ptr                            = Marshal.GetFunctionPointerForDelegate(UsbChangeEventCallback).ToInt64();
        }

        protected virtual void OnDisable()
        {
            if (UsbChangeEventCallback != null)
            {
                long ptr    = Marshal.GetFunctionPointerForDelegate(UsbChangeEventCallback).ToInt64();
                int unreg   = DecryptModule.USB.UnregisterChangeEvent(UsbChangeEventCallback);
                UsbChangeEventCallback = null;
            }
        }
        
        protected virtual void Awake()
        {
        }
        
        /// <summary>
        /// Only the singleton in play mode loads the stored licenses and starts the background
        /// loop; other copies of the component stay idle.
        /// </summary>
        protected virtual void Start()
        {
            if (PlayMode.application.isPlaying)
            {
                if (this == instance)
                {
                    Load();
                    
                    licenseThread                       = new Thread();
                    licenseThread.terminateWaitDelay    = 5;
                    licenseThread.Start(new System.Threading.ThreadStart(LicenseThreadUpdate), System.Threading.ThreadPriority.Lowest);
                }
            }
        }
        
        /// <summary>
        /// Stops the background thread through Dispose and frees the singleton slot only when this
        /// object holds it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (licenseThread != null)
            {
                licenseThread.Dispose();
                licenseThread = null;
            }

            if (instance == this)
            {
                instance = null;
            }
        }
        
        /// <summary>
        /// Called from native code on any device insert or removal; the arguments are ignored and
        /// only one more validation is queued.
        /// </summary>
        void UsbChangeEvent(bool bInserted, string ADevType, string ADriverName, string AFriendlyName)
        {
            usbEvent++;
        }
        
        /// <summary>
        /// Returns the "serial" of each child of the response's "licenses" object; unparseable
        /// input or another version yields an empty list, and callers use only the first entry.
        /// </summary>
        static List<string> GetSerialFromJson(string data)
        {
            List<string> serialFromJson = new List<string>();
            JSONNode node = JSONNode.Parse(data);
            if (node != null)
            {
                if (node["version"].AsInt == ACTIVATION_JSON_VERSION)
                {
                    JSONNode applicationNode    = node["licenses"].AsObject;
                    
                    foreach (JSONNode licenseNode in applicationNode.Childs)
                    {
                        serialFromJson.Add(licenseNode["serial"]);
                    }
                }
            }
            return serialFromJson;
        }

        /// <summary>
        /// Escapes a value for use inside double quotes under the usual Windows command-line rules:
        /// backslashes are doubled only before a quote or at the end, and each quote gets one more.
        /// Example: a, backslash, quote, b becomes a, three backslashes, quote, b, and a trailing
        /// single backslash becomes two.
        /// </summary>
        static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder escaped   = new StringBuilder();
            int backslashes         = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    escaped.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    escaped.Append('\\', backslashes);
                }
                escaped.Append(c);
                backslashes         = 0;
            }
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        
        /// <summary>
        /// Background loop: waits 5 s before its first pass, then about 200 ms between passes, and
        /// stops once requestTerminate is signalled, setting terminated on the way out even after
        /// an exception. Nothing is done while the editor is paused; an activation request is
        /// handled first, and validation runs only while no activation is in flight and a USB or
        /// user event is pending.
        /// </summary>
        void LicenseThreadUpdate()
        {
            try
            {
                licenseThread.requestTerminate.WaitOne(5000);
                while (licenseThread.requestTerminate.WaitOne(0) != true)
                {
                    if (!PlayMode.editor.isPaused)
                    {
                        // Execute is set by Update on F5 or when the UI is created; moving
                        // straight to Pending keeps the request from being started twice.
                        if(networkActivation == ActivationState.Execute)
                        {
                            licenseState        = LicenseState.DistantQuery;
                            networkActivation   = ActivationState.Pending;

                            string target = string.Empty;
                            if(OnGetLicenceTarget != null)
                            {
                                target      = OnGetLicenceTarget();
                            }
                            
                            // Describes the host in the request: Unity version, OS, machine name,
                            // working directory, command line and local IP address.
                            string userAgent = string.Format("Unity {0} ({1}) Machine {2} ({3}) ({4}) Local IP address {5}",
                            ZALRAZO.Unity.ThreadSafe.Application.unityVersion,
                            System.Environment.OSVersion.VersionString,
                            System.Environment.MachineName,
                            System.Environment.CurrentDirectory,
                            System.Environment.CommandLine,
                            ZALRAZO.Unity.ThreadSafe.Network.ipAddress
                            );

                            // When the external tool exists, activation runs as a separate process
                            // and finishes through the callbacks below; otherwise Network.Activate
                            // runs synchronously on this thread.
                            if (File.Exists(ZALRAZO.Unity.License.Environment.licenseExePath))
                            {
                                List<string> arguments = new List<string>();
                                // Each value is quoted and escaped so spaces or quotes in it
                                // cannot split or end the argument.
                                arguments.Add("--dongle=\"" + EscapeArgument(editData.publicDongleID) + "\" ");
                                arguments.Add("--application=\"" + settings.applicationID + "\" ");
                                arguments.Add("--target=\"" + EscapeArgument(target) + "\" ");
                                arguments.Add("--agent=\"" + EscapeArgument(userAgent) + "\" ");
    
                                ExternalProcess eProcess    = new ExternalProcess(false);

                                // An Info message carries the JSON response in values[0]: its
                                // first serial is kept and the state becomes Done for Update to
                                // consume, while an Error message sets None; messages arriving
                                // after the state left Pending are ignored.
                                eProcess.OnMessage          += (string messageID, Type type, string[] values) =>
                                {
                                    if (networkActivation == ActivationState.Pending)
                                    {
                                        if (type == Type.Info)
                                        {
                                            List<string>    result   = GetSerialFromJson(values[0]);
                                            if(result != null)
                                            {
                                                if(result.Count > 0)
                                                {
                                                    networkSerial = result[0];
                                                }
                                            }
                                            networkActivation  = ActivationState.Done;
                                            
                                        }
                                        if (type == Type.Error)
                                        {
                                            networkActivation  = ActivationState.None;
                                        }
                                    }
                                };
                                // An exit without a result returns the state to None so validation
                                // resumes; userEvent is bumped in every case to trigger a new
                                // check.
                                eProcess.OnExit             += () =>
                                {
                                    if (networkActivation == ActivationState.Pending)
                                    {
                                        networkActivation  = ActivationState.None;
                                    }
                                    userEvent++;
                                };

                                eProcess.Execute(ZALRAZO.Unity.License.Environment.licenseExePath, arguments, null);
                            }
                            else
                            {
                                Network.userAgent           = userAgent;
                                string result               = Network.Activate(editData.publicDongleID, settings.applicationID, target);
                                
                                List<string>    networkSerials   = GetSerialFromJson(result);
                                if(networkSerials != null)
                                {
                                    if(networkSerials.Count > 0)
                                    {
                                        networkSerial = networkSerials[0];
                                    }
                                }
                                networkActivation           = ActivationState.Done;
                            }
                        }

                        // Validation runs at most once per pass, after a further 200 ms wait.
                        if(networkActivation == ActivationState.None)
                        {
                            if (usbEvent > 0 || userEvent > 0)
                            {
                                licenseThread.requestTerminate.WaitOne(200);
                                LicenseValidate();
                            }
                        }
                    }
                    licenseThread.requestTerminate.WaitOne(200);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            licenseThread.terminated.Set();
        }
        
        /// <summary>
        /// Rejects data carrying any native error code; otherwise the registered callback decides,
        /// and with no callback the data is accepted.
        /// </summary>
        protected LicenseCheck ExternalLicenseDataCheck(LicenseData data)
        {
            LicenseCheck res    = LicenseCheck.Rejected;
            if (data.errorCodeGetEncryptedPrivateDongleID == 0 && data.errorCodeDecryptLicense == 0) 
            {
                if (OnLicenceDataCheck != null)
                {
                    res         = OnLicenceDataCheck(data);
                }
                else
                {
                    res         = LicenseCheck.Accepted;
                }
            }
            return res;
        }

        /// <summary>
        /// Decrypts with the serial alone, so the public dongle ID is read from the attached
        /// dongle. Passed needs the configured application ID and an accepted check; a Failed check
        /// maps to FailedExternalCheck, while any other result or another application ID gives
        /// Failed. internalData is always set.
        /// </summary>
        protected DecryptState DecryptSerial(string serial, out LicenseData internalData)
        {
            DecryptState state      = DecryptState.Failed;
            internalData            = LicenseData.Decrypt(settings.productID, serial);
            if (internalData.applicationID == settings.applicationID)
            {
                switch (ExternalLicenseDataCheck(internalData))
                {
                    case LicenseCheck.Accepted:
                        state       = DecryptState.Passed;
                        break;
                    case LicenseCheck.Failed:
                        state       = DecryptState.FailedExternalCheck;
                        break;
                    default:
                        state       = DecryptState.Failed;
                        break;
                }
            }
            
            return state;
        }
        
        /// <summary>
        /// Frame of the last validation; in play mode LicenseValidate runs at most once per frame
        /// of safeFrameCount, and the start value of -1 lets the first call through.
        /// </summary>
        int frameValidation = -1;
        /// <summary>
        /// Tries the stored licenses first, then the edited serial: Ok when one passes, MissingData
        /// when the edited serial fails only the external check, otherwise Invalid. A valid,
        /// changed result is copied into editData, a missing dongle clears the edited serial, and
        /// one pending event is consumed at the end.
        /// </summary>
        public virtual void LicenseValidate()
        {
            if (!PlayMode.application.isPlaying || safeFrameCount > frameValidation)
            {
                frameValidation = safeFrameCount;
                LicenseState newLicenseState    = LicenseState.Invalid;

                lock (datas)
                {
                    LicenseData internalData         = null;
                    // First we check if one of our stored data is valid
                    for (int i = 0; i < datas.Count; i++)
                    {
                        LicenseData data             = datas[i];
                        if (data.applicationID == settings.applicationID)
                        {
                            DecryptState state  = DecryptSerial(data.serial, out internalData);
                           
                            if (state == DecryptState.Passed)
                            {
                                newLicenseState = LicenseState.Ok;
                                
                                // Swapping the valid entry to the front makes it the first one
                                // tried on the next run.
                                if (i > 0)
                                {
                                    datas[i]    = datas[0];
                                    datas[0]    = data;
                                }
                                break;
                            }
                        }
                    }
                    

                    // Then if no data is valid, we check current edited data
                    if (newLicenseState != LicenseState.Ok)
                    {
                        string serial   = GetSerial();
                        DecryptState state       = DecryptSerial(serial, out internalData);
                        if (state == DecryptState.Passed)
                        {
                            newLicenseState = LicenseState.Ok;
                        }
                        else if (state == DecryptState.FailedExternalCheck)
                        {
                            newLicenseState = LicenseState.MissingData;
                        }
                        if(serial != null)
                        {
                            // We need to set publicDongleID here so that new activation requests on
                            // invalid licenses can be done
                            editData.publicDongleID        = internalData.publicDongleID;
                        }
                    }
                
                    // internalData holds the record decrypted last, either the passing stored one
                    // or the edited serial's result; forceUpdated, set when the UI validates
                    // input, makes it count as changed.
                    bool licenseHasChange   = editData.HasChange(internalData) || forceUpdated;

                    // Only an Ok license is copied into editData; SetSerial with override then
                    // bumps userEvent, which queues one more validation after the change.
                    if (internalData != null && internalData.dongleReady) 
                    {
                        if(licenseHasChange && newLicenseState == LicenseState.Ok)
                        {
                            editData.CopyFrom(internalData, false);
                            SetSerial(internalData.serial, true);
                        }
                    }
                    else
                    {
                        // Without a readable dongle the edited serial is cleared; SetSerial bumps
                        // userEvent only if it was not already empty.
                        SetSerial(string.Empty, false);
                    }
                        
                    if (licenseHasChange)
                    {
                        updateView                      = true;
                        forceUpdated                    = false;
                        // Error codes are copied even for rejected data, so the view refreshed
                        // through updateView receives the latest codes.
                        editData.errorCodeDecryptLicense       = internalData.errorCodeDecryptLicense;
                        editData.errorCodeGetEncryptedPrivateDongleID = internalData.errorCodeGetEncryptedPrivateDongleID;
                    }
                }
                licenseState    = newLicenseState;
                
                // Consumes one event per run, USB events first: with usbEvent 2 and userEvent 1 it
                // takes three runs to reach zero, and in play mode at most one run per frame.
                if (usbEvent > 0)
                {
                    usbEvent--;
                }
                else if (userEvent > 0)
                {
                    userEvent--;
                }
            }
        }

        /// <summary>
        /// Adds a copy of editData to datas unless an entry with the same public dongle ID exists,
        /// then calls the subclass Save; an existing entry is refreshed from editData by the
        /// protected Save when it writes.
        /// </summary>
        public void SaveCurrentEditData()
        {
            bool found = false;
            foreach(LicenseData data in datas)
            {
                if(data.publicDongleID == editData.publicDongleID)
                {
                    found = true;
                    break;
                }
            }
            
            if(!found)
            {
                LicenseData data       = new LicenseData();
                data.CopyFrom(editData);
                datas.Add(data);
            }
            Save(); 
        }

        /// <summary>
        /// Merges datas into the license file, keeping the parsed existing content so unrelated
        /// keys survive; a file with a newer version makes it log an error and write nothing.
        /// Entries under all/app/nodeName/licenses are matched on "id": the one matching editData
        /// is rewritten from editData and reloaded into its stored record, others from their stored
        /// record, and unmatched records are added.
        /// </summary>
        protected void Save(int version, string nodeName)
        {
            JSONNode node       = null;
            JSONNode appNode    = null;
            
            try
            {
                JSONNode mainNode   = new JSONClass();
                if (licenseFile != String.Empty && File.Exists(licenseFile))
                {
                    string rawData              = File.ReadAllText(licenseFile);
                    
                    JSONNode fileData           = JSONNode.Parse(rawData);
                    
                    if (fileData != null)
                    {
                        mainNode                = fileData;
                    }
                }
                
                if(mainNode["version"].AsInt > version)
                {
                    throw new Exception(string.Format("This application is too old (version = {0}), existing JSON data is more recent (version = {1})",version, mainNode["version"].AsInt));
                }

                mainNode["version"].AsInt       = version;
                // The timestamp fields and the author block are rewritten on every save.
                mainNode["date"]                = DateTime.Now.ToString("yyyy/MM/dd");
                mainNode["time"]                = DateTime.Now.ToString("HH:mm");
                mainNode["author"]["name"]      = "Jane Smith";
                mainNode["author"]["company"]   = "ZALRAZO";
                
                node                            = mainNode["all"].AsObject;
                appNode                         = node["app"].AsObject[nodeName].AsObject;
                 
                JSONArray licenses              = appNode["licenses"].AsArray;
                
                // Records each dongle ID already written so the following loop adds only records
                // that had no entry.
                List<string> processedIDs       = new List<string>();
      
                foreach (JSONNode _node in licenses)
                {
                    foreach (LicenseData data in datas)
                    {
                        if(_node["id"].AsString == data.publicDongleID)
                        {
                            if(data.publicDongleID == editData.publicDongleID)
                            {
                                editData.Save(_node);
                                data.Load(_node);
                            }
                            else
                            {
                                data.Save(_node);
                            }
                            processedIDs.Add(data.publicDongleID);
                            break;
                        }
                    }
                }
                
                foreach (LicenseData data in datas)
                {
                    if(!processedIDs.Contains(data.publicDongleID))
                    {
                        JSONNode _node          = licenses["license"].AsObject;
                        data.Save(_node);
                    }
                }

                if (licenseFile != String.Empty)
                {
                    File.WriteAllText(licenseFile, mainNode.ToString(JSONFormat.PrettyPrint));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Replaces datas with the license entries stored for nodeName. A missing file, unparseable
        /// JSON, or a version that is missing, 0 or above the supported one leaves datas untouched;
        /// exceptions are logged, and one thrown partway through the loop leaves datas partly
        /// filled.
        /// </summary>
        protected void Load(int version, string nodeName)
        {
            JSONNode node       = null;
            JSONNode appNode    = null;
            
            try
            {  
                if (!string.IsNullOrEmpty(licenseFile) && File.Exists(licenseFile))
                {
                    string rawData              = File.ReadAllText(licenseFile);

                    JSONNode mainNode           = JSONNode.Parse(rawData);

                    if (mainNode != null)
                    {
                        // GetInt(0) gives 0 when the key is missing, which the range check below
                        // rejects.
                        int fileVersion         = mainNode["version"].GetInt(0);
                        
                        if (fileVersion > 0 && fileVersion <= version)
                        {
                            node                            = mainNode["all"].AsObject;
                            appNode                         = node["app"].AsObject[nodeName].AsObject;
                            JSONArray licenses              = appNode["licenses"].AsArray;
                            if (fileVersion == 1)
                            {
                                licenses                    = appNode["licenses"].AsArray;
                            }
                            
                            datas.Clear();
                            
                            foreach (JSONNode _node in licenses)
                            {
                                LicenseData data       = new LicenseData();
                                data.Load(_node);
                                datas.Add(data);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Instantiates the pooled "UILicense" template under this object and wires it: validated
        /// text goes to SetSerial, a user validation forces an update, and each change of the text
        /// refreshes the checksum label. Returns false when no template is pooled.
        /// </summary>
        protected virtual bool CreateUI()
        {
            bool done                           = false;
            
            GameObject UILicenseTemplate        = Pool<GameObject>.Get("UILicense");
            if (UILicenseTemplate)
            {
                GameObject instance             = UILicenseTemplate.InstantiateTo(transform, UILicenseTemplate.name, true, true, true);
                
                licenseInput                    = instance.GetComponent<UILicense>();
                licenseInput.OnValidate         = SetSerial;
                licenseInput.OnUserInputValidated = OnUIUserInputValidated;

                // Shows the current edited serial in the new field.
                licenseInput.OnEndEdit(GetSerial());

                licenseInput.input.onValueChanged.AddListener(OnUIValueChanged);
            
                done                            = true;
            }
            return done;
        }
        
        protected virtual bool DestroyUI()
        {
            bool done                           = false;
            if (licenseInput != null)
            {
                licenseInput.HideAndDestroy();
                licenseInput                    = null;
                done                            = true;
            }
            return done;
        }
        
        private void OnUIUserInputValidated(bool isValidated)
        {
            forceUpdated    = true;
        }
        
        private void OnUIValueChanged(string text)
        {
            licenseInput.checksum.text      = GetChecksum(text);
        }
        
        /// <summary>
        /// CRC-16 of the text with hyphens removed and letters upper-cased, as four uppercase hex
        /// digits, so "ab-cd" and "ABCD" give the same value; ASCII encoding turns any non-ASCII
        /// character into '?'.
        /// </summary>
        public string GetChecksum(string str)
        {
            string noHyphen         = string.Empty;

            foreach (char c in str)
            {
                if (c != '-')
                {
                    noHyphen                = noHyphen + c;
                }
            }
            noHyphen                        = noHyphen.ToUpperInvariant();
            
            byte[] data                     = Encoding.ASCII.GetBytes(noHyphen);
            
            ushort checksum                 = Crc16.ComputeChecksum(data);

            string checksumString           = checksum.ToString("X4");
            
            return checksumString;
        }
        
        /// <summary>
        /// Set once CreateUI fails so Update stops trying to build the UI every frame.
        /// </summary>
        bool disableUI                      = false;
        protected UILicense  licenseInput;
        
        /// <summary>
        /// Activation steps shared by both threads: Update sets Execute, the license thread moves
        /// it to Pending, a response sets Done or None, and Update turns Done back into None.
        /// </summary>
        enum ActivationState
        {
            None,
            Execute,
            Pending,
            Done,
        }
        
        ActivationState networkActivation   = ActivationState.None;
        /// <summary>
        /// First serial from the last activation response; written by the license thread and read
        /// by Update once the state is Done.
        /// </summary>
        string  networkSerial;
        bool forceUpdated;
        
        /// <summary>
        /// Main-thread side: publishes the frame count, starts activation on F5 without modifiers
        /// while the UI is shown, puts an activation result into the field and refreshes the view
        /// when flagged. The UI is created while the state is Invalid, which also starts an
        /// activation, and once the state is Ok the edit data is saved and the UI removed.
        /// </summary>
        void Update()
        {
            if (PlayMode.application.isPlaying)
            {
                safeFrameCount              = UnityEngine.Time.frameCount;
                if(licenseInput != null)
                {
                    if (UnityEngine.Input.GetKeyDown(KeyCode.F5) && !InputHelper.AreModifierPressed())
                    {
                        networkActivation   = ActivationState.Execute;
                    }
                }
                
                if(licenseInput != null)
                {
                    if(networkActivation == ActivationState.Done)
                    {
                        // An empty activation result leaves the field unchanged, but the state is
                        // still reset to None.
                        if(!string.IsNullOrEmpty(networkSerial))
                        {
                            licenseInput.OnEndEdit(networkSerial);
                        }
                        networkActivation = ActivationState.None;
                    }
                
                    if (updateView)
                    {
                        licenseInput.UpdateView(licenseState, editData, settings.applicationID);
                        updateView = false;
                    }
                }
                
                if(licenseInput == null)
                {
                    if (licenseState == LicenseState.Invalid)
                    {
                        if(disableUI == false)
                        {
                            if(CreateUI())
                            {
                                networkActivation = ActivationState.Execute;
                            }
                            else
                            {
                                disableUI = true;
                            }
                        }
                    }
                }
                else if (licenseState == LicenseState.Ok)
                {
                    SaveCurrentEditData();
                    DestroyUI();
                }
            }
        }
    }

    /// <summary>
    /// Non-generic base so any license component can be referred to without its type argument;
    /// provides the static logging helpers with indent and thread prefix.
    /// </summary>
    public abstract class License : MonoBehaviour
    {
        private static int _indent = 0;
        protected static int indent
        {
            set
            {
                _indent = value;
            }

            get
            {
                return _indent;
            }
        }
        
        /// <summary>
        /// Four spaces per indent level, e.g. indent 2 gives eight spaces.
        /// </summary>
        private static string indentValue
        {
            get
            {
                string value    = string.Empty;
                for (int i = 0; i<indent; i++)
                {
                    value       += "    ";
                }
                return value;
            }
        }
        
        /// <summary>
        /// Messages logged off the main thread get "[THREAD] " in front of the indent.
        /// </summary>
        public static string prefix 
        {
            get
            {
                if (PlayMode.isMainThread)
                {
                    return string.Format(indentValue);
                }
                else
                {
                    return string.Format("[THREAD] "+indentValue);
                }
            }
        }
        
        private static ILogger _logger = null;
        public static ILogger logger
        {
            get
            {
                if(_logger == null)
                {
                    var loggingInterface = Implementator.Get<ILogging>();
                    if(loggingInterface != null)
                    {
                        _logger = loggingInterface.Get("UnityLogger","LICENSE");
                    }
                }
                return _logger;
            }
        }
        
        /// <summary>
        /// These three helpers are compiled out unless DEBUG_LICENSE is defined, and each puts
        /// prefix before the format string.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_LICENSE")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(prefix + format, paramList);
        }
        
        [System.Diagnostics.Conditional("DEBUG_LICENSE")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(prefix + format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_LICENSE")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(prefix + format, paramList);
        }
    }
}
