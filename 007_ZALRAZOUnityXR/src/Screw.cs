using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Maths;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/Screw [ITargetScrewdriver]")]
	public class Screw : MonoBehaviour, ITargetScrewdriver
	{
		#region Public Enumerations

		public enum State { screwed, unscrewed }

		#endregion

		#region Public Fields

		/// <summary>
		/// The local direction along which the screw is offset as it turns.
		/// </summary>
		public Vector3 localOffsetDirection = Vector3.forward;
		/// <summary>
		/// The distance moved per full turn.
		/// </summary>
		public float oneTurnOffset;

		#endregion

		[SerializeField]
		private bool _active = true;

		public bool active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
			}
		}

		/// <summary>
		/// Reports interest only for screwdriver devices that pass validation.
		/// </summary>
		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice)
		{
			bool result = false;
			result |= Target.ValidateDevice(this, typeof(ITargetScrewdriver), userDevice);
			return result;
		}

		public void OnInteract(IUserDevice userDevice)
		{
			
		}
	}

}
