// Stand-in for Final IK (RootMotion.FinalIK): the IK components and solvers the avatars drive; they hold their
// targets and weights, and solve nothing (the bones stay as animated).
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public enum FullBodyBipedChain
	{
		LeftArm,
		RightArm
	}

	[Serializable]
	public class IKEffector
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public float positionWeight;
		public float rotationWeight;
	}

	[Serializable]
	public class IKMappingLimb
	{
		public float weight = 1f;
	}

	[Serializable]
	public class IKSolverFullBodyBiped
	{
		public IKEffector bodyEffector = new IKEffector();
		public IKEffector leftHandEffector = new IKEffector();
		public IKEffector rightHandEffector = new IKEffector();

		IKMappingLimb[] limbMappings = { new IKMappingLimb(), new IKMappingLimb() };

		public IKMappingLimb GetLimbMapping(FullBodyBipedChain chain) => limbMappings[(int)chain];
	}

	public class FullBodyBipedIK : MonoBehaviour
	{
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}

	public class FBBIKHeadEffector : MonoBehaviour
	{
		public float positionWeight = 1f;
		public float rotationWeight = 1f;
	}

	[Serializable]
	public class IKSolverVR
	{
		[Serializable]
		public class Spine
		{
			public Transform headTarget;
			public float positionWeight = 1f;
			public float rotationWeight = 1f;
			public float pelvisPositionWeight;
			public float pelvisRotationWeight;
		}

		[Serializable]
		public class Arm
		{
			public Transform target;
			public float positionWeight = 1f;
			public float rotationWeight = 1f;
		}

		[Serializable]
		public class Leg
		{
			public Transform target;
			public float positionWeight;
			public float rotationWeight;
		}

		public Spine spine = new Spine();
		public Arm leftArm = new Arm();
		public Arm rightArm = new Arm();
		public Leg leftLeg = new Leg();
		public Leg rightLeg = new Leg();

		/// <summary>Would put the solved pose back to the start; there is no solved pose here.</summary>
		public void Reset()
		{
		}
	}

	public class VRIK : MonoBehaviour
	{
		public IKSolverVR solver = new IKSolverVR();

		/// <summary>Would solve the IK now; there is no solving here.</summary>
		public void UpdateSolverExternal()
		{
		}
	}

	public static class VRIKCalibrator
	{
		[Serializable]
		public class Settings
		{
		}

		/// <summary>Points the solver at the given trackers with full weight; a missing tracker leaves its limb untargeted.</summary>
		public static void Calibrate(VRIK ik, Settings settings, Transform headTracker, Transform bodyTracker = null, Transform leftHandTracker = null, Transform rightHandTracker = null, Transform leftFootTracker = null, Transform rightFootTracker = null)
		{
			IKSolverVR solver = ik.solver;
			solver.spine.headTarget = headTracker;
			solver.spine.positionWeight = solver.spine.rotationWeight = headTracker != null ? 1f : 0f;
			solver.spine.pelvisPositionWeight = solver.spine.pelvisRotationWeight = bodyTracker != null ? 1f : 0f;
			solver.leftArm.target = leftHandTracker;
			solver.leftArm.positionWeight = solver.leftArm.rotationWeight = leftHandTracker != null ? 1f : 0f;
			solver.rightArm.target = rightHandTracker;
			solver.rightArm.positionWeight = solver.rightArm.rotationWeight = rightHandTracker != null ? 1f : 0f;
			solver.leftLeg.target = leftFootTracker;
			solver.leftLeg.positionWeight = solver.leftLeg.rotationWeight = leftFootTracker != null ? 1f : 0f;
			solver.rightLeg.target = rightFootTracker;
			solver.rightLeg.positionWeight = solver.rightLeg.rotationWeight = rightFootTracker != null ? 1f : 0f;
		}
	}
}
