using UnityEngine;
using ZALRAZO;
using ZALRAZO.Unity.XR.Tracking;

namespace ZALRAZO.Unity.XR.Tracking
{
	/// <summary>
	/// A generic tracking component to be included in objects that need to be dynamically moved around. The
	/// 	component will accept the tracking data and relocate it accordingly. The scaling and further enhancements
	///     may be performed using the symmetric \ref TrackingFilter component.
	/// </summary>
    [AddComponentMenu("ZALRAZO/XR/Tracking")]
    public class Tracking : MonoBehaviour
    {

		private string _address;

		/// <summary>
		/// The tracker address.
		/// </summary>
		public string address = "Tracker@localhost";						// Default tracker address

		/// <summary>
		/// Adjust the position received from the tracker.
		/// </summary>
		public Vector3 positionFactor = new Vector3(-1.0f, 1.0f, 1.0f);		// Adjustment factor for tracker data

		/// <summary>
		/// Adjust the rotation received from the tracker.
		/// </summary>
		public Quaternion rotationFactor = new Quaternion(1.0f, -1.0f, -1.0f, 1.0f);				// Adjustment rotation for tracker data

		/// <summary>
		/// Offset object.
		/// </summary>
		public Transform offset;

		// Callback for tracking data
		TrackingCallback trackingCallback;									// Callback for tracking data

		// Logging callback for 3rd party module
		private static LogCallback logCallback;

		#region MonoBehaviours

		/// <summary>
		/// Each enable reconnects and each disable disconnects, so toggling the component
		/// re-registers its callback.
		/// </summary>
		void OnEnable()
		{
			Connect();
		}

		void OnDisable()
		{
			Disconnect();
		}

		void Update()
		{
			Tracker.Update();
		}
		#endregion

		#region private methods

		void Connect()
		{
	        Debug.LogFormat("Connect {0}", new object[]{ address });

			// Create callback and assign it to tracking module
			trackingCallback = (Tracker.Position p, Tracker.Rotation r) => {

				// Update position based on tracking data
				transform.localPosition = new Vector3(p.x * positionFactor.x, p.y * positionFactor.y, p.z * positionFactor.z);
				// Each quaternion component is scaled independently; the default factors flip the
				// signs of y and z.
				transform.localRotation = new Quaternion(r.x * rotationFactor.x, r.y * rotationFactor.y, r.z * rotationFactor.z, r.w * rotationFactor.w);
				return 0;
			};

			Tracker.Connect(address, this.trackingCallback);	

			// The connected address is kept so disconnect uses it even if the public address is
			// changed afterwards.
			_address = address;
		}

		void Disconnect()
		{
			Debug.LogFormat("Disconnect {0}", new object[]{ _address });

			Tracker.Disconnect(_address);
		}

		#endregion
	}
}
