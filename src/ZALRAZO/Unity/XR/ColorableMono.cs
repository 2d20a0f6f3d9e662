using System.Collections.Generic;
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Snapping/ColorableMono [IColorable]")]
	public class ColorableMono : MonoBehaviour, IColorable, ITargetDefault
	{
		public bool isProxy { get { return false; } }

		public bool colorableActive
		{
			get { return _colorableActive; }
			set { _colorableActive = value; }
		}

		public List<MonoColorStruct> currentColors { get; set; }
		public Transform defaultProxyObject;

		/// <summary>
		/// Resolved once at start. With no defaultProxyObject, or neither component on it,
		/// OnPointer returns false and OnInteract does nothing.
		/// </summary>
		private void Start()
		{
			if (defaultProxyObject != null)
			{
				_movingTarget = defaultProxyObject.GetComponent<ITargetMoveObject>();
				if (_movingTarget == null)
					_defaultTarget = defaultProxyObject.GetComponent<ITargetDefault>();
			}
		}

		#region ColorPickerAPI
		public void InitColors()
		{
			// The cache is built only on the first call, so later calls keep the colors captured
			// then.
			if (cachedColorData == null)
				cachedColorData = ColorPickerCache.SetupCache(this);
		}

		public Dictionary<int, List<ColorPickerCache>> cachedColorData { get; private set; }

		/// <summary>
		/// Requires InitColors first: until then cachedColorData is null and the foreach throws.
		/// </summary>
		public void ResetColors()
		{
			foreach (var data in cachedColorData)
			{
				for (int i = 0; i < data.Value.Count; i++)
				{
					// Each cached material gets back the color stored beside it in the cache
					// entry.
					data.Value[i].material.color = data.Value[i].color;
				}
			}
		}
		#endregion

		[UnityEngine.SerializeField]
		private bool _colorableActive = true;

		#region _ITargetDefault
		/// <summary>
		/// active and colorableActive share _colorableActive, so clearing either one clears both.
		/// </summary>
		public bool active
		{
			get
			{
				return _colorableActive;
			}
			set
			{
				_colorableActive = value;
			}
		}

		/// <summary>
		/// Only Enter and Exit change the highlight, and only when the forwarded target reports
		/// success. Stay is passed through untouched.
		/// </summary>
		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool success = false;

			if (_movingTarget != null)
			{
				success = _movingTarget.OnPointer(pointer, userDevice);
				if (success)
				{
					if (pointer == PointerEvent.Enter)
						OnInteractionEnter(userDevice, _movingTarget);
					else if (pointer == PointerEvent.Exit)
						OnInteractionExit(userDevice, _movingTarget);
				}
			}
			else if (_defaultTarget != null)
			{
				success = _defaultTarget.OnPointer(pointer, userDevice);
				if (success)
				{
					if (pointer == PointerEvent.Enter)
						OnInteractionEnter(userDevice, _defaultTarget);
					else if (pointer == PointerEvent.Exit)
						OnInteractionExit(userDevice, _defaultTarget);
				}
			}
			return success;
		}

		private void OnInteractionEnter(IUserDevice userDevice, ITargetInteractive target)
		{
			NotifyManager.highlight.On(target.gameObject, userDevice.highlightColor, true, true);
		}

		private void OnInteractionExit(IUserDevice userDevice, ITargetInteractive target)
		{
			NotifyManager.highlight.Off(target.gameObject);
		}
			
		public virtual void OnInteract(IUserDevice userDevice)
		{
			if (_movingTarget != null)
			{
				// The move branch validates against ITargetDefault, as MovingObject.OnInteract does
				// before it takes the object.
				if (Target.ValidateDevice(_movingTarget, typeof(ITargetDefault), userDevice))
				{
					_movingTarget.OnInteract(userDevice);
				}
			}
			else if (_defaultTarget != null)
			{
				// Both branches check the device against ITargetDefault before forwarding the
				// interaction.
				if (Target.ValidateDevice(_defaultTarget, typeof(ITargetDefault), userDevice))
				{
					_defaultTarget.OnInteract(userDevice);
				}
			}
		}
		#endregion

		private ITargetMoveObject _movingTarget;
		private ITargetDefault _defaultTarget;

		#region IGameObject
		Transform IGameObject.transform { get { return transform; } }
		GameObject IGameObject.gameObject { get { return gameObject; } }
		bool IGameObject.enabled {get{return this.enabled;}set{this.enabled=value;}}
		#endregion
	}
}
