/*
 * Walks a screwdriver through a full cycle on a plate with two screws. Clicking on one screw
 * unscrews every screw on the plate and locks the user while they move. Clicking on another screws
 * them all back, and clicking over nothing lets the screwdriver go. The user stays locked until
 * the screws stop moving, so the test steps many frames before checking positions.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D5: the screwdriver in the user's hand unscrews and screws back the screws of a plate.
	/// </summary>
	public class ScrewdriverTests
	{
		[Fact]
		public void TheScrewdriverUnscrewsEveryScrewOfThePlateThenScrewsThemBackAndIsLetGoOverNothing()
		{
			World.New();
			Rig rig = Rig.Create();
			var plate = new GameObject("Plate");
			plate.transform.position = new Vector3(0, 1.2f, 1);
			Screw[] screws = new Screw[2];
			for (int i = 0; i < 2; i++)
			{
				// The screws sit 10 cm to either side of the plate's centre, so touching either
				// one acts on both through the plate.
				screws[i] = World.Box("Screw" + i, new Vector3(i == 0 ? 0.1f : -0.1f, 0, 0), plate.transform).AddComponent<Screw>();
				screws[i].transform.localScale = Vector3.one * 0.2f;
				screws[i].oneTurnOffset = 0.008f;
			}
			var screwdriver = new GameObject("Screwdriver").AddComponent<DeviceScrewdriver>();
			rig.user.Grab(Side.Right, screwdriver.gameObject);
			PlayerLoop.Step(15);

			rig.Touch(Side.Right, screws[0].GetComponent<Collider>());
			rig.Press(Side.Right, ButtonID.Button1);
			Assert.True(rig.user.locked);
			Assert.All(screws, s => Assert.Equal(Screw.State.unscrewed, s.state));
			// A second click during the unscrewing leaves the screwdriver in the hand.
			rig.Press(Side.Right, ButtonID.Button1);
			Assert.Same(screwdriver, rig.user.rightDevice);
			PlayerLoop.Step(320);
			Assert.False(rig.user.locked);
			// Unscrewed screws end 0.006 out along local z, and screwing them back returns them to
			// 0.
			Assert.All(screws, s => Assert.Equal(0.006f, s.transform.localPosition.z, 4));
			Assert.Same(rig.Hand(Side.Right), screwdriver.transform.parent);
			Assert.True(screwdriver.transform.localPosition.magnitude < 1e-4f);

			rig.Touch(Side.Right, screws[1].GetComponent<Collider>());
			rig.Press(Side.Right, ButtonID.Button1);
			Assert.All(screws, s => Assert.Equal(Screw.State.screwed, s.state));
			PlayerLoop.Step(200);
			Assert.False(rig.user.locked);
			Assert.All(screws, s => Assert.Equal(0f, s.transform.localPosition.z, 4));

			// Pointing at empty space above the plate and clicking releases the screwdriver: the
			// hand gets its default device back and a release message is sent.
			rig.PointAt(Side.Right, new Vector3(0, 5, 1));
			rig.Press(Side.Right, ButtonID.Button1);
			Assert.Same(rig.right, rig.user.rightDevice);
			Assert.Contains("release", World.messages);
		}
	}
}
