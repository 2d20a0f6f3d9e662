/*
 * Keeps the list of activity users in a JSON file under the company data path and tracks who is
 * logged in. Awake enforces a single instance and writes a file holding one default administrator
 * when none exists. Init reparents the account-creation UI and loads every user into an array,
 * creating each user's activity folder if it is missing. Logins and passwords are stored as salted
 * PBKDF2 hashes in Base64, so lookups recompute a hash per stored entry instead of comparing
 * strings. Assigning currentUser also toggles the login button, the logout layout and the name
 * label.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using DG.Tweening;
using System.Security.Cryptography;
using System.Text;

namespace ZALRAZO.Unity.Activity.Users
{
    public class ActivityUsersManager : MonoBehaviour
    {
        public const string FILE_NAME = "activityUsers.json";

        public const string COMMON_FOLDER = "Common";

        /// <summary>
        /// Normalized path of the "Common" folder directly under the activities path.
        /// </summary>
        public static string commonFolder => PathEx.Normalize(Path.Combine(XREnvironment.activitiesPath, COMMON_FOLDER));

        private static ActivityUser _currentUser = null;

        /// <summary>
        /// Builds the default administrator record; because HashInput draws a fresh salt, each call
        /// stores different login and password strings for the same inputs.
        /// </summary>
        internal static ActivityUser CreateZALRAZOUser()
        {
            ActivityUser zalrazoUser = new ActivityUser
            {
                accountCreation = ParseDateTime(DateTime.Now),
                lastConnection = ParseDateTime(DateTime.Now),
                email = "email",
                firstName = "Default",
                lastName = "Administrator",
                login = HashInput("admin"),
                psswd = HashInput("root")
            };

            return zalrazoUser;
        }

        /// <summary>
        /// The user who is currently logged in, or null when nobody is.
        /// </summary>
        public static ActivityUser currentUser
        {
            get
            {
                return _currentUser;
            }
            // The UI refresh runs on every assignment, even when the value is unchanged. Null
            // shows only the login button; any user shows the logout layout and a "First Last"
            // label. The setter goes through instance, so the scene manager's serialized
            // references must be assigned.
            private set
            {
                if (_currentUser != value)
                {
                    _currentUser = value;
                }

                if (_currentUser == null)
                {
                    instance._loginBtn.SetActive(true);
                    instance._logoutLayout.SetActive(false);
                    instance._currentUserText.gameObject.SetActive(false);
                }
                else
                {
                    instance._loginBtn.SetActive(false);
                    instance._logoutLayout.SetActive(true);
                    instance._currentUserText.gameObject.SetActive(true);
                    instance._currentUserText.text = $"{value.firstName} {value.lastName}";
                }
            }
        }

        private static ActivityUsersManager _instance;

        public static ActivityUsersManager instance
        {
            get
            {
                // With no registered instance, a new GameObject carrying a fresh component is
                // created and returned.
                if (_instance == null)
                {
                    _instance = new GameObject("ActivityUsers", typeof(ActivityUsersManager)).GetComponent<ActivityUsersManager>();
                }

                return _instance;
            }
        }



        [SerializeField, Validator.Required]
        private Text _currentUserText;

        [SerializeField, Validator.Required]
        private GameObject _loginBtn;

        [SerializeField, Validator.Required]
        private GameObject _logoutLayout;

        [SerializeField, Validator.Required]
        private UIActivityUserAccountCreation _accountCreationUI;

        /// <summary>
        /// Users as last read from the file, rebuilt wholesale by LoadAllActiveFolders; their login
        /// fields hold hashes, not plaintext.
        /// </summary>
        private ActivityUser[] _activeUsers;

        private void Awake()
        {
            //Singleton unicity
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            CreateDefaultUsersFile();
        }

        /// <summary>
        /// Force to recreate user file
        /// </summary>
        [ContextMenu("Create new users.json file")]
        private void CreateNewUsersFile()
        {
            string filePath = Path.Combine(XREnvironment.companyDataPath, FILE_NAME);
            if (File.Exists(filePath)) File.Delete(filePath);
            CreateDefaultUsersFile();
        }

        /// <summary>
        /// Create new file in company Data folder with the default user inside
        /// </summary>
        private void CreateDefaultUsersFile()
        {
            string filePath = Path.Combine(XREnvironment.companyDataPath, FILE_NAME);

            if (!File.Exists(filePath))
            {
                ActivityUser zalrazoUser = CreateZALRAZOUser();

                JSONNode mainNode = new JSONClass();
                JSONNode usersNode = mainNode["users"].AsArray;
                zalrazoUser.WriteToNode(usersNode);

                File.WriteAllText(filePath, mainNode.ToString(JSONFormat.PrettyPrint));
            }
        }

        /// <summary>
        /// Parents the creation UI under uiParent with identity local position, rotation and scale,
        /// then reloads users from disk.
        /// </summary>
        public void Init(Transform uiParent)
        {
            _accountCreationUI.transform.SetParent(uiParent);
            _accountCreationUI.transform.localPosition = Vector3.zero;
            _accountCreationUI.transform.localScale = Vector3.one;
            _accountCreationUI.transform.localRotation = Quaternion.identity;

            LoadAllActiveFolders();
            // A logged-in user is re-pointed to the freshly loaded record whose stored login hash
            // is the same string; the last match wins. If none matches, currentUser is not
            // reassigned and the UI is not refreshed.
            if (currentUser != null)
            {
                for (int i = 0; i < _activeUsers.Length; i++)
                {
                    if (_activeUsers[i].login == _currentUser.login)
                    {
                        currentUser = _activeUsers[i];
                    }
                }
            }
            else
            {
                // Assigning null still runs the setter, which puts the UI in its logged-out state.
                currentUser = null;
            }
        }

        internal void SetActiveUser(ActivityUser user)
        {
            currentUser = user;
        }

        /// <summary>
        /// Matches the stored hash string exactly, not a plaintext login, and the first match wins.
        /// If nothing matches, currentUser stays unchanged.
        /// </summary>
        internal void SetActiveUser(string hashedLogin)
        {
            for (int i = 0; i < _activeUsers.Length; i++)
            {
                if (_activeUsers[i].login == hashedLogin)
                {
                    currentUser = _activeUsers[i];
                    break;
                }
            }
        }

        /// <summary>
        /// Ensures the file exists, appends the user to its "users" array, rewrites the file, then
        /// reloads. The reload puts the new user into _activeUsers and creates their activity
        /// folder.
        /// </summary>
        internal void AddNewUser(ActivityUser user)
        {
            CreateDefaultUsersFile();

            string filePath = Path.Combine(XREnvironment.companyDataPath, FILE_NAME);
            string usersFileContent = File.ReadAllText(filePath);
            JSONNode node = JSONNode.Parse(usersFileContent);

            if (node != null)
            {
                user.WriteToNode(node["users"].AsArray);
            }
            File.WriteAllText(filePath, node.ToString(JSONFormat.PrettyPrint));

            LoadAllActiveFolders();
        }

        /// <summary>
        /// Check if there is an account with this login existing <br></br>
        /// Returns null if this login hasn't been used before
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        internal ActivityUser ContainsUser(string login)
        {
            ActivityUser user = null;

            if (_activeUsers == null || _activeUsers.Length == 0)
            {
                LoadAllActiveFolders();
            }

            for (int i = _activeUsers.Length - 1; i > -1; i--)
            {
                try
                {
                    CompareStringToHash(login, _activeUsers[i].login);
                    user = _activeUsers[i];
                }
                catch (UnauthorizedAccessException) { }
            }

            return user;
        }

        /// <summary>
        /// Load all folders that can be used as Activity storage
        /// </summary>
        internal void LoadAllActiveFolders()
        {
            string filePath = Path.Combine(XREnvironment.companyDataPath, FILE_NAME);
            string usersFileContent = File.ReadAllText(filePath);
            JSONNode node = JSONNode.Parse(usersFileContent);

            string folderPath = XREnvironment.activitiesPath;

            if (node != null)
            {
                JSONNode list = node["users"].AsArray;
                _activeUsers = new ActivityUser[list.count];

                for (int i = 0; i < list.count; i++)
                {
                    _activeUsers[i] = ActivityUser.ReadUser(list[i].AsObject);
                    // Each user's folder is their folderName resolved under the activities path;
                    // the folder and its files are created on first load.
                    _activeUsers[i].currentActivityFolder = PathEx.Normalize(Path.Combine(folderPath, _activeUsers[i].folderName));

                    if (!Directory.Exists(_activeUsers[i].currentActivityFolder))
                    {
                        ActivityManager.CreateActivityFolderFiles(_activeUsers[i].currentActivityFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Hash input with a random salt and return a Base64 string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string HashInput(string input)
        {
            byte[] salt;
            new RNGCryptoServiceProvider().GetBytes(salt = new byte[16]);
            var pbkdf2 = new Rfc2898DeriveBytes(input, salt, 10000);
            byte[] hash = new byte[36];

            Array.Copy(salt, 0, hash, 0, 16);
            Array.Copy(pbkdf2.GetBytes(20), 0, hash, 16, 20);

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Returns a formated string of time
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ParseDateTime(DateTime dt)
        {
            return dt.ToString("F", CultureInfo.GetCultureInfo("fr-FR"));
        }

        /// <summary>
        /// Check if input string is the same as the initial one who generated the hash
        /// </summary>
        /// <param name="input"></param>
        /// <param name="hash"></param>
        public static void CompareStringToHash(string input, string hash)
        {
            byte[] hashToCompare = Convert.FromBase64String(hash);
            byte[] salt = new byte[16];
            Array.Copy(hashToCompare, 0, salt, 0, 16);
            var pbkdf2 = new Rfc2898DeriveBytes(input, salt, 10000);
            byte[] hash2 = pbkdf2.GetBytes(20);
            // Compares stored bytes 16 to 35 with the 20 derived bytes and stops at the first
            // difference.
            for (int i = 0; i < 20; i++)
            {
                if (hashToCompare[i + 16] != hash2[i])
                {
                    throw new UnauthorizedAccessException();
                }
            }
        }

        /// <summary>
        /// Clearing the user switches the UI back to the login button through the setter.
        /// </summary>
        public void OnClickLogout()
        {
            currentUser = null;
        }
    }
}
