/*
 * Tests for the settings-screen accounts. Each test starts from a settings canvas whose users
 * manager is switched on and stepped one frame so its components have started. The first test
 * reads the users file from the company folder and checks the first account's stored login against
 * its hash. It then drives the login form in front of a settings window and logs out. The second
 * test covers the "keep session" toggle. The third fills the account-creation form and checks its
 * error texts, the new user, its folder and the file's user count.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.Activity.Users;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J16: the accounts of the settings screens (activityUsers.json in the company's folder, the
	/// default "admin"/"root" account, salted hashes), the login in front of a settings window,
	/// and the creation of an account with its activities folder.
	/// </summary>
	public class UsersTests : ActivityTest
	{
		readonly UISettingsCanvas canvas;
		readonly ActivityUsersManager users;

		public UsersTests()
		{
			canvas = SettingsCanvas();
			users = canvas.GetComponent<ActivityUsersManager>();
			Manager(canvas).gameObject.SetActive(true);
			PlayerLoop.Step();
		}

		static void Type(Component form, string field, string text)
		{
			// The field is emptied before typing, so a retyped field holds only the new text and
			// not the old text with the new appended.
			InputField input = Get<InputField>(form, field);
			input.text = string.Empty;
			UIInput.Type(input, text);
		}

		static void Enter()
		{
			// Return is pressed and released over two frames, so the form sees the key go down
			// once.
			InputState.SetKey(KeyCode.Return, true);
			PlayerLoop.Step();
			InputState.SetKey(KeyCode.Return, false);
			PlayerLoop.Step();
		}

		[Fact]
		public void J16_TheLoginOpensTheSettingsWindowOnlyWithTheRightPasswordAndLogoutClosesTheSession()
		{
			JSONNode file = JSONNode.Parse(File.ReadAllText(Path.Combine(company, ActivityUsersManager.FILE_NAME)));
			// The stored login is a hash. CompareStringToHash returns normally when the string
			// matches it and throws UnauthorizedAccessException when it does not.
			string hash = file["users"][0]["login"];
			Assert.NotEqual("admin", hash);
			ActivityUsersManager.CompareStringToHash("admin", hash);
			Assert.Throws<System.UnauthorizedAccessException>(() => ActivityUsersManager.CompareStringToHash("zalrazo", hash));
			UILogin login = Get<UILogin>(canvas, "_login");
			UIWindow settings = UI("Settings", null, typeof(UIWindow)).GetComponent<UIWindow>();
			settings.Hide();

			login.Show(settings);
			// The login has spaces around it, yet the later attempt with "root" succeeds, so those
			// spaces do not stop the match.
			Type(login, "_login", " admin ");
			Type(login, "_password", "admin");
			Enter();

			// With the wrong password the login window stays open, the settings window stays
			// hidden and no user is set.
			Assert.True(login.GetComponent<UIWindow>().visible);
			Assert.False(settings.visible);
			Assert.Null(ActivityUsersManager.currentUser);

			// Only the password is retyped; the login field still holds " admin ".
			Type(login, "_password", "root");
			Enter();

			Assert.False(login.GetComponent<UIWindow>().visible);
			Assert.True(settings.visible);
			Assert.Equal("Default Administrator", ActivityUsersManager.currentUser.formattedName);
			Assert.Equal("Default Administrator", Get<Text>(users, "_currentUserText").text);
			Assert.False(Get<GameObject>(users, "_loginBtn").activeSelf);

			users.OnClickLogout();

			Assert.Null(ActivityUsersManager.currentUser);
			Assert.True(Get<GameObject>(users, "_loginBtn").activeSelf);
			Assert.False(Get<GameObject>(users, "_logoutLayout").activeSelf);
		}

		[Fact]
		public void J16_KeepSessionTickedOnAFailedLoginDoesNotSkipTheNextLogin()
		{
			UILogin login = Get<UILogin>(canvas, "_login");
			UIWindow settings = UI("Settings", null, typeof(UIWindow)).GetComponent<UIWindow>();
			settings.Hide();
			login.Show(settings);
			Type(login, "_login", "admin");
			Type(login, "_password", "root");
			Enter();
			// The first session opens with the right password; settings is hidden again so the
			// next Show can be checked.
			settings.Hide();

			// With the administrator still signed in, someone ticks "keep session" and gives a wrong password.
			login.Show(settings);
			// A pointer-down on the slider button ticks "keep session".
			Get<UISliderButton>(login, "_keepSessionActive").OnPointerDown(null);
			Type(login, "_login", "admin");
			Type(login, "_password", "wrong");
			Enter();
			Assert.False(settings.visible);
			login.GetComponent<UIWindow>().Hide();

			// Even after the failed, ticked attempt, showing settings still asks for a login
			// instead of opening at once.
			login.Show(settings);

			Assert.False(settings.visible);
			Assert.True(login.GetComponent<UIWindow>().visible);
		}

		[Fact]
		public void J16_AnAccountIsCreatedWithItsFolderUnlessAFieldIsWrongOrTheLoginOrFolderIsTaken()
		{
			UIActivityUserAccountCreation form = Get<UIActivityUserAccountCreation>(users, "_accountCreationUI");
			Text error = Get<Text>(form, "_wrongInfoText");
			// Every call reopens the form and retypes all six fields before pressing OK, so no
			// value carries over between attempts.
			void Fill(string login, string password, string confirm, string first, string last, string email)
			{
				form.Show();
				Type(form, "_login", login);
				Type(form, "_psswd", password);
				Type(form, "_psswdConfirm", confirm);
				Type(form, "_firstName", first);
				Type(form, "_lastName", last);
				Type(form, "_email", email);
				form.OnClickOK();
			}

			// A confirmation that differs from the password gives "Erreur 05"; so does an email
			// with no dot after the "@", and no user is set.
			Fill("ana", "secret", "secrte", "Ana", "Bo", "ana@site.fr");
			Assert.Contains("Erreur 05", error.text);
			Fill("ana", "secret", "secret", "Ana", "Bo", "ana@site");
			Assert.Contains("Erreur 05", error.text);
			Assert.Null(ActivityUsersManager.currentUser);

			// The password differs from its confirmation only by spaces, and the account is still
			// created and becomes the current user.
			Fill("ana", " secret ", "secret", "Ana", "Bo", "ana@site.fr");

			Assert.Equal("Ana Bo", ActivityUsersManager.currentUser.formattedName);
			Assert.False(form.GetComponent<UIWindow>().visible);
			Assert.True(Directory.Exists(Path.Combine(activities, "Ana_Bo")));
			// Two users: the default administrator and "ana".
			Assert.Equal(2, JSONNode.Parse(File.ReadAllText(Path.Combine(company, ActivityUsersManager.FILE_NAME)))["users"].count);
			Assert.NotNull(Call(users, "ContainsUser", "ana"));

			// The error text is cleared so each following Contains checks only the new message.
			error.text = string.Empty;
			// The login "admin" is taken and gives "Erreur 10". A new login with the same names
			// maps to the existing "Ana_Bo" folder and gives "Erreur 15". The file still holds two
			// users.
			Fill("admin", "x", "x", "Léa", "Roy", "lea@site.fr");
			Assert.Contains("Erreur 10", error.text);
			Fill("ana2", "x", "x", "Ana", "Bo", "ana2@site.fr");
			Assert.Contains("Erreur 15", error.text);
			Assert.Equal(2, JSONNode.Parse(File.ReadAllText(Path.Combine(company, ActivityUsersManager.FILE_NAME)))["users"].count);
		}
	}
}
