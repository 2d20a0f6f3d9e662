using System.Reflection;
using UnityEngine;

using ZALRAZO.Unity;



namespace ZALRAZO.Unity.XR.Stereo
{

	/// <summary>
	/// A projection screen.
	/// To get params of the screen use
	/// (1) Screen size: <see cref="width"/>, <see cref="height"/>
	/// (2) Coordinates: <see cref="bottomLeft"/>, <see cref="bottomRight"/>, <see cref="topLeft"/> and <see cref="topRight"/>
	/// (3) Rect: <see cref="rect"/> and <see cref="owner"/>. It is a relative view from center of the world.
	///
	/// Rendering on the screen can be done with help of above data). 
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Stereo/Projection Screen")]
	public class ProjectionScreen : MonoBehaviour
	{

		/// <summary>
		/// Fields with a leading underscore are matched by name to the properties of the same name
		/// in OnValidate, so a rename breaks the inspector sync.
		/// </summary>
		[SerializeField]
		public TransformPivot pivot;

		[SerializeField]
		public float _width;									// Width of the screen

		[SerializeField]
		public float _height;									// Height of the screen

		MultiFacer _owner;										// Owner
		Rect _rect = new Rect();								// Screen view from center of the world

		Material _mat;

		[System.NonSerialized]
		bool applicationRunning = false;

		/// <summary>
		/// Width of the screen.
		/// </summary>
		public float width
		{
			get { return _width; }
			set {
				
				// Width drives the transform's x scale and the texture tiling together, so one
				// unit of width repeats the texture once.
				_width = value;

				var localScale = transform.localScale;
				localScale.x = _width;

				transform.localScale = localScale;
				// The material is obtained in Awake; setting width before Awake has run fails
				// here.
				_mat.mainTextureScale = new Vector2(_width, _mat.mainTextureScale.y);

				RecalcRec();
			}
		}

		/// <summary>
		/// Height of the screen.
		/// </summary>
		public float height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;

				var localScale = transform.localScale;
				localScale.y = _height;

				transform.localScale = localScale;
				_mat.mainTextureScale = new Vector2(_mat.mainTextureScale.x, _height);


				RecalcRec();
			}
		}

		/// <summary>
		/// Rect (of relative view) of the screen.
		/// </summary>
		public Rect rect { get { return _rect; } }

		/// <summary>
		/// Top left corner of the screen.
		/// </summary>
		public Vector3 topLeft
		{
			get
			{
				// Dividing by the local scale cancels the scale that TransformPoint applies back,
				// so the corner lies at half the width and height from the centre; with width
				// equal to scale x this is the point (-0.5, 0.5) in local space.
				var coordinate = new Vector3(-width / transform.localScale.x / 2f, height / transform.localScale.y / 2f);
				coordinate = transform.TransformPoint(coordinate);
			
				return coordinate;
			}
		}

		/// <summary>
		/// Top right corner of the screen.
		/// </summary>
		public Vector3 topRight
		{
			get
			{
				var coordinate = new Vector3(width / transform.localScale.x / 2f, height / transform.localScale.y / 2f);
				coordinate = transform.TransformPoint(coordinate);

				return coordinate;
			}
		}

		/// <summary>
		/// Bottom left corner of the screen.
		/// </summary>
		public Vector3 bottomLeft
		{
			get
			{
				var coordinate = new Vector3(-width / transform.localScale.x / 2f, -height / transform.localScale.y / 2f);
				coordinate = transform.TransformPoint(coordinate);

				return coordinate;
			}
		}

		/// <summary>
		/// Bottom right corner of the screen.
		/// </summary>
		public Vector3 bottomRight
		{
			get
			{
				var coordinate = new Vector3(width / transform.localScale.x / 2f, -height / transform.localScale.y / 2f);
				coordinate = transform.TransformPoint(coordinate);

				return coordinate;
			}
		}

		void OnDrawGizmos()
		{

			// Draw debuging points for corners
			var color = Color.red;
			color.a = 0.8f;
			var radius = 0.05f;

			Gizmos.color = color;
			Gizmos.DrawSphere(topLeft, radius);
			Gizmos.DrawSphere(topRight, radius);
			Gizmos.DrawSphere(bottomLeft, radius);
			Gizmos.DrawSphere(bottomRight, radius);

			// Draw debuging lines
			color = Color.blue;

			Gizmos.color = color;
			Gizmos.DrawLine(topLeft, topRight);
			Gizmos.DrawLine(bottomLeft, bottomRight);
			Gizmos.DrawLine(bottomLeft, topLeft);
			Gizmos.DrawLine(bottomRight, topRight);
		}

		void RecalcRec()
		{
			// The rect is centred on the origin, e.g. width 4 and height 2 give x in [-2, 2] and y
			// in [-1, 1].
			_rect.xMin = -width / 2f;
			_rect.xMax = width / 2f;
			_rect.yMin = -height / 2f;
			_rect.yMax = height / 2f;
		}

		/// <summary>
		/// Gets the owner of the screen.
		/// </summary>
		public MultiFacer owner { get { return _owner; } }

		#region Mono

		void Awake()
		{
			_mat = GetComponent<Renderer>().material;
		}

		/// <summary>
		/// Initialize the specified with owner.
		/// </summary>
		/// <param name="sender">Owner.</param>
		public void Initialize(MultiFacer sender)
		{
			_owner = sender;

			// The screen is parented to the owner's screen rig and placed at its origin without
			// rotation.
			transform.parent = _owner.projectionScreenRig.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		void Start()
		{
			// Only screens not already initialized by their owner look up a parent owner; a screen
			// without one fails in Initialize.
			if (_owner == null) {
				_owner = GetComponentInParent<MultiFacer>();
				this.Initialize(_owner);
			}
		}

		void Update()
		{
		}

		void OnEnable() {
			// The flag makes OnValidate act only once the component has been enabled, so inspector
			// edits before that do not reach the properties.
			applicationRunning = true;
			OnValidate();

		}

		void OnValidate()
		{
			if(this.applicationRunning && this.gameObject.activeInHierarchy)
			{
				var me = this;
				var type = me.GetType();
				// Each property with a matching underscore field is set from that field, so
				// inspector edits go through the setters and update scale, texture and rect.
				foreach(PropertyInfo prop in type.GetProperties())
				{
					FieldInfo field = type.GetField("_" + prop.Name);
					// Values are compared as boxed objects, so the comparison is by reference and
					// the setter runs for value types even when unchanged.
					if(field != null && prop.GetValue(me,null) != field.GetValue(me))
					{
						prop.SetValue(me, field.GetValue(me), null);
					}
				}
			}
		}
		#endregion

		#region Public methods


		public void Show()
		{
			GetComponent<MeshRenderer>().enabled = true;
		}

		public void Hide()
		{
			GetComponent<MeshRenderer>().enabled = false;
		}

		#endregion

	}
}
