using System.Reflection;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.Stereo
{
	/// <summary>
	/// Attach this to an object that will contain stereoscopic rendering of a whole set of objects.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Stereo/Stereo Rendering")]
	public class StereoRendering : MonoBehaviour
	{

		public enum Type
		{
			Front,
			Back,
			Right,
			Left,
			Top,
			Bottom,
			Cap
		}

		#region Public variables

		/// <summary>
		/// Type of layer
		/// </summary>
		public StereoRendering.Type type;

		/// <summary>
		/// Should the camera stereo be inverted
		/// </summary>
		public bool invert;

		/// <summary>
		/// Generate objects for stereo rendering
		/// </summary>
		public bool stereo = true;

		#endregion

		[SerializeField]
		public Rect _rect;

		#region Private variables

		/// <summary>
		/// Owner of current configuration.
		/// </summary>
		MultiFacer _owner;

		/// <summary>
		/// Screen holding camera textures
		/// </summary>
		ProjectionScreen _screen;

		/// <summary>
		/// Camera instance (copy of prefab)
		/// </summary>
		Camera _camera;

		Transform _rightReference;

		Transform _leftReference;

		#endregion

		#region Public properties
		public Rect rect {
			get { return _rect; }
			set{
				_rect = value;
				UpdateRect();
			}
		}

		/// <summary>
		/// Gets the screen.
		/// </summary>
		/// <value>The screen.</value>
		public ProjectionScreen screen
		{
			get { return _screen; }
		}

		/// <summary>
		/// Gets the camera.
		/// </summary>
		/// <value>The camera.</value>
		public Camera camera
		{
			get { return _camera; }
		}

		public Transform rightReference { get { return _rightReference; } }

		public Transform leftReference { get { return _leftReference; } }

		#endregion

		#region Mono

		void Awake()
		{

		}

		// Use this for initialization
		void Start()
		{

			// Only renderings not already initialized by their owner do their own setup with the
			// default name and a 1 by 1 screen.
			if (_owner == null) {
				_owner = GetComponentInParent<MultiFacer>();
				this.Initialize(_owner, "StereoRendering", 1f, 1f);
			}
		}


		/// <summary>
		/// Initialize with owner and a screens name.
		/// Screen will be named after "name" parameter.
		/// Reference objects will be named as $"Right@{camera name}" and $"Left@{camera name}".
		/// </summary>
		/// <param name="sender">Owner to attach current configuration to.</param>
		/// <param name="name">Name of the screen.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public void Initialize(MultiFacer sender, string name, float width, float height)
		{

			_owner = sender;
			transform.parent = _owner.cameraRig.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;

			// The quad's collider is disabled so the screen does not take part in physics or
			// raycasts.
			var s = GameObject.CreatePrimitive(PrimitiveType.Quad);
			s.name = name;
			s.GetComponent<MeshCollider>().enabled = false;
			s.GetComponent<MeshRenderer>().material = sender.material;
			_screen = s.AddComponent<ProjectionScreen>();
			// The screen is initialized before width and height are set, as its setters use its
			// transform and material.
			_screen.Initialize(sender);
			_screen.width = width;
			_screen.height = height;
			_screen.pivot = TransformPivot.Create(_screen.transform);

			// The camera is created after the screen, since CreateCamera hands the screen to the
			// off-axis projection.
			_camera = CreateCamera("Camera");

			// Both eye references start at the camera origin; UpdateEyeSeparation moves them each
			// frame.
			_rightReference = new GameObject().transform;
			_rightReference.parent = _camera.transform;
			_rightReference.localPosition = Vector3.zero;
			_rightReference.localRotation = Quaternion.identity;
			_rightReference.name = $"{"Right"}@{_camera.name}";

			_leftReference = new GameObject().transform;
			_leftReference.parent = _camera.transform;
			_leftReference.localPosition = Vector3.zero;
			_leftReference.localRotation = Quaternion.identity;
			_leftReference.name = $"{"Left"}@{_camera.name}";
		}

		void Update()
		{
			UpdateEyeSeparation();
		}

		#endregion

		#region Private methods


		Camera CreateCamera(string name)
		{

			// Get & duplicate prefab
			var prefab = _owner.prefabs.transform.Find("Camera").gameObject;
			var obj = GameObject.Instantiate(prefab);

			// Set object position
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.name = $"{name}@{transform.name}";
			obj.SetActive(true);

			// Add relevant components
			var offAxisProjection = obj.AddComponent<OffAxisProjection>();
			offAxisProjection.screen = _screen;
			offAxisProjection.rendering = this;

			return obj.GetComponent<Camera>();
		}

		/// <summary>
		/// Updates the eye separation reference map, by translating left & right anchor.
		/// </summary>
		void UpdateEyeSeparation()
		{
			// Both references are reset to the rig position each frame, so translations do not add
			// up over frames.
			rightReference.position = _owner.cameraRig.transform.position;
			leftReference.position = _owner.cameraRig.transform.position;


			if (stereo) {

				float separation = _owner.eyeSeparation;

				// Invert translations, for opposite eye separations
				if (invert) {
					separation = -separation;
				}

				// Perform translations
				Vector3 d = _owner.cameraRig.transform.right;
				// Each eye moves half the separation along the rig's right axis, e.g. separation
				// 0.064 puts the eyes 0.032 to each side; invert swaps them.
				rightReference.Translate(d * separation / 2f, Space.World);
				leftReference.Translate(d * -separation / 2f, Space.World);
			}

		}

		/// <summary>
		/// The rect is only applied once a camera exists; a rect set earlier is not copied over
		/// later.
		/// </summary>
		void UpdateRect()
		{
			if (_camera) {
				_camera.rect = rect;
			}
		}

		void OnValidate()
		{
			if(PlayMode.application.isPlaying && this.gameObject.activeInHierarchy)
			{
				var me = this;
				var type = me.GetType();
				foreach(PropertyInfo prop in type.GetProperties())
				{
					FieldInfo field = type.GetField("_" + prop.Name);
					if(field != null && prop.GetValue(me,null) != field.GetValue(me))
					{
						prop.SetValue(me, field.GetValue(me), null);
					}
				}
			}
		}
		#endregion
	}

}
