using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J7: the protective equipment the user puts on (a tool stored or worn: "added", taken off:
	/// "removed") changes the avatar and is reported when the user leaves the changing room.
	/// </summary>
	public class EquipmentTests : ActivityTest
	{
		static Renderer Part(Transform avatar, string name)
		{
			GameObject go = Child(name, avatar, typeof(MeshFilter), typeof(MeshRenderer));
			return go.GetComponent<Renderer>();
		}

		static Tool NewTool(string name, string message, Vector3 position, Tool.Type type)
		{
			GameObject go = new GameObject(name, typeof(BoxCollider));
			go.transform.position = position;
			go.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
			go.AddComponent<ReplayBehaviour>()._replayId = "_tool_" + name;
			Tool tool = go.AddComponent<Tool>();
			tool.type = type;
			tool.message = message;
			return tool;
		}

		[Fact]
		public void J7_TheEquipmentPutOnChangesTheAvatarAndIsReportedOnLeavingTheChangingRoom()
		{
			Pool();
			// The rig of a scene with equipment carries the user's inventory.
			((MonoBehaviour)user).gameObject.AddComponent<Inventory>();
			AreaManager plant = Areas("Usine",
				"Vestiaires", new Vector3(0, 1, 2), new Vector3(6, 2, 2),
				"Atelier", new Vector3(0, 1, 6), new Vector3(6, 2, 2));
			World.Box("Toolbox", new Vector3(1, 0.5f, 2.5f), new Vector3(0.5f, 0.5f, 0.5f)).AddComponent<Toolbox>();
			Tool shoes = NewTool("Chaussures", "Chaussures de sécurité", new Vector3(0.3f, 1.3f, 3), Tool.Type.Device);
			Tool spareShoes = NewTool("Chaussures2", "Chaussures de sécurité", new Vector3(3, 1, 3), Tool.Type.Device);
			Tool gloves = NewTool("Gants", "Gants", new Vector3(-3, 1, 3), Tool.Type.Equipement);

			GameObject avatars = new GameObject("Avatar");
			avatars.SetActive(false);
			Equipment equipment = avatars.AddComponent<Equipment>();
			equipment.genderRandom = false;
			equipment.gender = Equipment.Gender.male;
			equipment.avatarMale = Child("Male", avatars.transform);
			equipment.avatarFemale = Child("Female", avatars.transform);
			Renderer feet = Part(equipment.avatarMale.transform, "Shoes");
			Part(equipment.avatarMale.transform, "Bottoms");
			Part(equipment.avatarMale.transform, "Tops");
			equipment.maleShoesCasual = Material();
			equipment.maleShoesEquiped = Material();
			equipment.maleBottomCasual = equipment.maleBottomEquiped = equipment.maleTopCasual = equipment.maleTopEquiped = Material();
			BasicEquipmentData data = avatars.AddComponent<BasicEquipmentData>();
			data.equipment = equipment;
			avatars.SetActive(true);

			ActivityManager manager = Manager(SettingsCanvas());
			manager.mainAreas = new[] { plant };
			manager.equipmentsData = data;
			manager.gameObject.SetActive(true);
			PlayerLoop.Step();
			Assert.Same(equipment.maleShoesCasual, feet.sharedMaterial);
			manager.LoadActivity(-1);
			MoveTo(new Vector3(0, 0, 2));

			// The shoes go into their box (the box sends "added" with the tool); the gloves are
			// worn (the user's inventory sends "added" with their object).
			Aim(shoes.transform.position);
			Click();
			user.inventory.Add(gloves.gameObject);

			Assert.Contains("added", messages);
			Assert.Same(equipment.maleShoesEquiped, feet.sharedMaterial);
			Assert.False(spareShoes.active);
			Assert.Equal(Result.Success, equipment.GetResult("Chaussures de sécurité"));
			Assert.Equal(Result.Success, equipment.GetResult("Gants"));

			MoveTo(new Vector3(0, 0, 6));

			Item[] items = data.GetEquipmentTask().items.ToArray();
			Assert.Equal(new[] { "Chaussures de sécurité", "Tenue de travail", "Gants" }, items.Take(3).Select(i => i.name).ToArray());
			Assert.Equal(new[] { Result.Success, Result.Fail, Result.Success }, items.Take(3).Select(i => i.result).ToArray());
			Assert.StartsWith("Temps passé à s'équiper: ", items[3].name);

			// Taken off ("removed"), the gloves no longer count.
			user.inventory.Remove(gloves.gameObject);
			Assert.Equal(Result.Fail, equipment.GetResult("Gants"));
		}
	}
}
