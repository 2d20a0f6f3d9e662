/*
 * Holds one user's account record as plain strings and moves it to and from a JSON tree. ReadUser
 * builds an instance from a node that holds the fields directly. WriteToNode writes the same
 * fields under the "user" key of the node it is given.
 */
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity
{
    public class ActivityUser
    {
        public string login;
        public string psswd;
        public string firstName;
        public string lastName;
        public string lastConnection;
        public string accountCreation;
        public string email;

        public string currentActivityFolder;

        /// <summary>
        /// Replaces spaces with underscores in each name, then joins them with an underscore before
        /// RemoveSpecialCharacters runs; for example, "Jean Luc" and "Roy" become "Jean_Luc_Roy". A
        /// null name fails at Replace.
        /// </summary>
        public string folderName
        {
            get => SnappingFunctions.RemoveSpecialCharacters(string.Format("{0}_{1}", firstName.Replace(' ', '_'), lastName.Replace(' ', '_')));
        }

        public string formattedName
        {
            get => string.Format("{0} {1}", firstName, lastName);
        }

        public static ActivityUser ReadUser(JSONNode parentNode)
        {
            var user = new ActivityUser
            {
                login = parentNode["login"],
                psswd = parentNode["psswd"],
                firstName = parentNode["firstName"],
                lastName = parentNode["lastName"],
                lastConnection = parentNode["lastConnection"],
                accountCreation = parentNode["accountCreation"],
                email = parentNode["email"]
            };
            return user;
        }

        /// <summary>
        /// Unlike ReadUser, this takes the parent node and writes into its "user" child, read as an
        /// object.
        /// </summary>
        public void WriteToNode(JSONNode parentNode)
        {
            var user = parentNode["user"].AsObject;
            user["login"] = login;
            user["psswd"] = psswd;
            user["firstName"] = firstName;
            user["lastName"] = lastName;
            user["lastConnection"] = lastConnection;
            user["accountCreation"] = accountCreation;
            user["email"] = email;
        }
    }
}
