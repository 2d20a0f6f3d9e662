/*
 * Runs the application's XR scene frame by frame and checks how Avatar and AvatarVRIK pose their
 * IK solvers after the active user, and how InitViveUserPosition places a rig. Each test starts
 * the scene for one XRUser or calls Loop.Fresh. It then builds the component on a new object,
 * setting its fields before the object is activated. Finally it steps the player loop and reads
 * back solver weights, effector and proxy positions, animator parameters or transforms. The static
 * user property asks NotifyManager on every read, so it tracks a change of active user.
 */
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.StandIn;
using Valve.VR;
using Xunit;
using ZALRAZO.Host;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using Avatar = ZALRAZO.Unity.XR.Avatar;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 013's avatars follow the active user of the XR scene (built by the host, as the
	/// application's scene holds it), and the Vive alignment.
	/// </summary>
	public class AvatarTests
	{
		/// <summary>
		/// The application started for that user as the XR tests start it, two frames run.
		/// </summary>
		static Scene Start(XRUser user)
		{
			Scene scene = ZALRAZO.Tests.XR.World.Start(user);
			PlayerLoop.Step(2);
			return scene;
		}

		static IUser user
		{
			// Not cached: each read returns NotifyManager's current active user, so after the
			// scene switches rigs it gives the new one.
			get { return NotifyManager.instance.activeUser; }
		}

		static Avatar NewAvatar(bool applyBand)
		{
			GameObject go = Loop.Asleep("Avatar");
			go.AddComponent<FullBodyBipedIK>();
			go.AddComponent<Animator>();
			Avatar avatar = go.AddComponent<Avatar>();
			avatar.applyBand = applyBand;
			// Activation comes last, so the FullBodyBipedIK and Animator already exist and
			// applyBand is set when the Avatar's own startup runs.
			go.SetActive(true);
			return avatar;
		}

		[Fact]
		public void TheAvatarStandsUnderTheActiveUsersBodyFacesItsWayAndAnimatesItsWalk()
		{
			Start(XRUser.Classic);
			Avatar avatar = NewAvatar(false);
			Transform body = user.body.transform;
			PlayerLoop.Step(30);

			// The avatar's root is expected at the body lowered by the user's height: a body at y
			// 1.8 with height 1.8 puts the avatar at y 0.
			Assert.True(Loop.Near(body.position - new Vector3(0, user.height, 0), avatar.transform.position));
			Assert.True(Vector3.Angle(body.forward, avatar.transform.forward) < 0.1f);
			Assert.Equal(1f, avatar.IK.solver.bodyEffector.positionWeight);
			// A Classic user weights the right hand between 0.8 and 0.9, while the Vive test below
			// expects a full 1.
			Assert.InRange(avatar.IK.solver.rightHandEffector.positionWeight, 0.8f, 0.9f);

			// The vertical axis walks the user forward; twenty frames pass before the measurement
			// so the walk is under way.
			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(20);
			// Speed is one frame's displacement projected on the user's forward, divided by
			// Time.deltaTime, giving units per second.
			Vector3 before = user.transform.position;
			PlayerLoop.Step();
			float speed = Vector3.Dot(user.transform.position - before, user.transform.forward) / Time.deltaTime;

			Assert.True(speed > 0.5f);
			// The animator's Forward parameter must equal that measured speed to two decimals,
			// with Right and Up at 0.
			Assert.Equal(speed, Loop.Parameter<float>(avatar.GetComponent<Animator>(), "Forward"), 2);
			Assert.Equal(0f, Loop.Parameter<float>(avatar.GetComponent<Animator>(), "Right"), 2);
			Assert.Equal(0f, Loop.Parameter<float>(avatar.GetComponent<Animator>(), "Up"), 2);
			Assert.True(Loop.Near(body.position - new Vector3(0, user.height, 0), avatar.transform.position));
		}

		[Fact]
		public void AViveHandOutOfReachOrUntrackedLetsGoOfItsArm()
		{
			Start(XRUser.Vive);
			// Assert.IsType returns the user cast to ViveUser, which gives access to its hands,
			// head and left controller.
			ViveUser vive = Assert.IsType<ViveUser>(user);
			Avatar avatar = NewAvatar(false);
			PlayerLoop.Step();
			IKSolverFullBodyBiped solver = avatar.IK.solver;
			Assert.Equal(1f, solver.rightHandEffector.positionWeight);
			Assert.Equal(1f, solver.leftHandEffector.positionWeight);
			Assert.Equal(vive.rightHand.transform.position, solver.rightHandEffector.position);

			// Puts the right hand 1.2 units sideways from the head, which the test expects to be
			// out of reach, and switches off the left controller's tracked object.
			vive.rightHand.transform.position = vive.head.transform.position + new Vector3(1.2f, 0, 0);
			vive.left.trackedController.SetActive(false);
			PlayerLoop.Step();

			// Each released arm drops its hand effector weight to 0 while its limb mapping keeps
			// 0.25; the body effector stays at 1.
			Assert.Equal(0f, solver.rightHandEffector.positionWeight);
			Assert.Equal(0f, solver.leftHandEffector.rotationWeight);
			Assert.Equal(0.25f, solver.GetLimbMapping(FullBodyBipedChain.RightArm).weight);
			Assert.Equal(0.25f, solver.GetLimbMapping(FullBodyBipedChain.LeftArm).weight);
			Assert.Equal(1f, solver.bodyEffector.positionWeight);
		}

		[Fact]
		public void AFrozenHeadTrackingReleasesTheWholeBody()
		{
			Start(XRUser.Vive);
			Avatar avatar = NewAvatar(true);
			// Shrinks the head and hand bands to 0.001–0.005, the same scale as the 0.001 per
			// frame movement applied below.
			foreach (BoolOverload band in new[] { avatar.bandDistHead, avatar.bandDistLeftHand, avatar.bandDistRightHand })
			{
				band.min = 0.001f;
				band.max = 0.005f;
			}
			Transform head = user.head.transform, right = user.rightHand.transform, left = user.leftHand.transform;
			for (int i = 0; i < 40; i++)
			{
				// Tracked parts are never quite still.
				foreach (Transform part in new[] { head, right, left })
					part.position += new Vector3(0.001f, 0, 0);
				PlayerLoop.Step();
			}
			Assert.Equal(1f, avatar.IK.solver.bodyEffector.positionWeight);
			Assert.Equal(1f, avatar.IK.solver.rightHandEffector.positionWeight);

			// Forty frames with no movement at all are expected to drop the body and both hand
			// weights to 0.
			PlayerLoop.Step(40);

			Assert.Equal(0f, avatar.IK.solver.bodyEffector.positionWeight);
			Assert.Equal(0f, avatar.IK.solver.rightHandEffector.positionWeight);
			Assert.Equal(0f, avatar.IK.solver.leftHandEffector.positionWeight);
		}

		static AvatarVRIK NewVRIKAvatar(bool enableNr)
		{
			GameObject go = Loop.Asleep("Avatar");
			go.AddComponent<VRIK>();
			AvatarVRIK avatar = go.AddComponent<AvatarVRIK>();
			// The Bottom, Neck and HeadTop children are created under the avatar object and handed
			// in as its reference transforms before activation.
			avatar.referenceBottom = Loop.Child(go, "Bottom").transform;
			avatar.referenceHead = Loop.Child(go, "Neck").transform;
			avatar.referenceHeadTop = Loop.Child(go, "HeadTop").transform;
			avatar.enableNr = enableNr;
			go.SetActive(true);
			return avatar;
		}

		[Fact]
		public void TheVRIKAvatarsProxiesFollowTheActiveUsersHeadAndHands()
		{
			Scene scene = Start(XRUser.Classic);
			AvatarVRIK avatar = NewVRIKAvatar(false);
			PlayerLoop.Step(2);
			IUser classic = user;
			// The proxies are on a separate object found by the name VRIK@Avatar; the solver's
			// head and arm targets must be its children, and the left leg gets no target.
			Transform proxies = GameObject.Find("VRIK@Avatar").transform;
			VRIK ik = avatar.GetComponent<VRIK>();

			Assert.Same(classic, avatar.human);
			Assert.Same(proxies.Find("Head"), ik.solver.spine.headTarget);
			Assert.Same(proxies.Find("RightHand"), ik.solver.rightArm.target);
			Assert.Same(proxies.Find("LeftHand"), ik.solver.leftArm.target);
			Assert.Null(ik.solver.leftLeg.target);
			Assert.Equal(classic.head.transform.position, proxies.Find("Head").position);
			Assert.Equal(classic.head.transform.rotation, proxies.Find("Head").rotation);
			Assert.Equal(classic.rightHand.transform.position, proxies.Find("RightHand").position);
			Assert.Equal(classic.leftHand.transform.position, proxies.Find("LeftHand").position);
			Assert.True(Loop.Near(classic.transform.position - new Vector3(0, classic.height, 0), avatar.transform.position));
			Assert.Equal(1f, ik.solver.rightArm.positionWeight);

			// Switching the scene's active rig must retarget avatar.human to the ViveUser within
			// two frames and move the Head proxy onto the new head.
			scene.classic.SetActive(false);
			scene.vive.SetActive(true);
			PlayerLoop.Step(2);

			Assert.IsType<ViveUser>(avatar.human);
			Assert.Equal(avatar.human.head.transform.position, proxies.Find("Head").position);
		}

		[Fact]
		public void AVRIKArmIsWeightedOnlyWhileItsHandMovesWithinReach()
		{
			Start(XRUser.Classic);
			AvatarVRIK avatar = NewVRIKAvatar(true);
			// Narrows both hands' noise reduction to 0.001–0.005 so the 0.001 per frame drift of
			// the right hand counts as movement; the left hand never moves and must end
			// unweighted.
			foreach (TransformNoiseReduction nr in new[] { avatar.nrRightHand, avatar.nrLeftHand })
			{
				nr.distanceOverload.min = 0.001f;
				nr.distanceOverload.max = 0.005f;
			}
			Transform right = user.rightHand.transform;
			VRIK ik = avatar.GetComponent<VRIK>();
			for (int i = 0; i < 40; i++)
			{
				right.position += new Vector3(0.001f, 0, 0);
				PlayerLoop.Step();
			}

			Assert.Equal(1f, ik.solver.rightArm.positionWeight);
			Assert.Equal(0f, ik.solver.leftArm.positionWeight);

			// At 0.05 per frame the hand travels 2 units over forty frames, taking it out of
			// reach, so the right arm's rotation weight must fall to 0.
			for (int i = 0; i < 40; i++)
			{
				right.position += new Vector3(0.05f, 0, 0);
				PlayerLoop.Step();
			}
			Assert.Equal(0f, ik.solver.rightArm.rotationWeight);
		}

		[Fact]
		public void TheViveRigIsAlignedOnceOnTheFirstValidHeadsetFrame()
		{
			Loop.Fresh();
			// Root sits at (2, 0, 3) turned 90° about y; the head starts at local (0.5, 1.7, 0.5),
			// pitched 10° and turned 30°, in a rig at the origin.
			Transform root = new GameObject("Root").transform;
			root.position = new Vector3(2, 0, 3);
			root.rotation = Quaternion.Euler(0, 90, 0);
			Transform rig = new GameObject("Vive").transform;
			Transform head = new GameObject("Head", typeof(SteamVR_TrackedObject)).transform;
			head.SetParent(rig, false);
			head.localPosition = new Vector3(0.5f, 1.7f, 0.5f);
			head.localRotation = Quaternion.Euler(10, 30, 0);
			InitViveUserPosition init = Loop.Asleep("Init").AddComponent<InitViveUserPosition>();
			init.root = root;
			init.head = head;
			init.viveUser = rig;
			init.hmd = head.GetComponent<SteamVR_TrackedObject>();
			init.gameObject.SetActive(true);
			// While the headset is not yet valid, three frames must leave the rig where it is.
			PlayerLoop.Step(3);
			Assert.Equal(Vector3.zero, rig.position);

			// One valid frame moves the rig so the head is over root at x 2, z 3, keeps its 1.7
			// height, and turns its yaw from 30° to root's 90° while keeping the 10° pitch.
			init.hmd.isValid = true;
			PlayerLoop.Step();

			Assert.Equal(2f, head.position.x, 3);
			Assert.Equal(1.7f, head.position.y, 3);
			Assert.Equal(3f, head.position.z, 3);
			Assert.Equal(90f, head.eulerAngles.y, 2);
			Assert.Equal(10f, head.eulerAngles.x, 2);

			// Moving root afterwards changes nothing, so the alignment is done only once.
			root.position = new Vector3(-5, 0, 0);
			PlayerLoop.Step(3);
			Assert.Equal(2f, head.position.x, 3);
		}
	}
}
