/*
 * Tracks which user device holds each interactive target, per wanted type and controller input,
 * through a three-level map: target, then type, then input, then device. ValidateInteraction
 * creates missing levels on demand and clears entries whose device was destroyed, then applies
 * pointer rules. ENTER claims a free slot, OVER succeeds only for the holding device, and EXIT
 * releases the slot only for that device. A device must list the wanted type in targetTypes for
 * any of these to pass. ValidateDevice checks an existing claim without creating entries, and
 * ResetMapping drops every claim.
 */
using System.Collections.Generic;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR
{
	public static class Target	
	{
		/// <summary>
		/// Keyed by controller input; a null value means no device holds that slot.
		/// </summary>
		class ControllerDeviceTuple : Dictionary<IControllerInput, IUserDevice>
		{
			public ControllerDeviceTuple() : base()
			{
			}
			
			public void CheckIsDestroyed(IControllerInput controllerInput)
			{
				// A destroyed holder is reset to null so a later ENTER can claim the slot.
				if( ContainsKey(controllerInput) && IGameObjectHelper.IsDestroyed(this[controllerInput]) )
				{
					this[controllerInput] = null;
				}
			}
			
			public bool ValidateInteraction(PointerEvent pointer, System.Type wantedType, IUserDevice userDevice)
			{
				bool valid = false;
				
				// The indexer throws for a missing input; the callers add the key before reaching
				// here.
				IUserDevice currentWidgetDevice = this[userDevice.input]; // map<target, controller>[controller]
				
				if( userDevice.targetTypes.Contains(wantedType) )
				{
					switch( pointer )
					{
						case PointerEvent.ENTER:
						if( currentWidgetDevice == null )
						{
							this[userDevice.input] = userDevice;
							valid = true;
						}
						break;
						case PointerEvent.OVER:
						valid = ValidateDevice(userDevice, currentWidgetDevice);
						break;
						case PointerEvent.EXIT:
						if( currentWidgetDevice != null )
						{
							if( currentWidgetDevice == userDevice )
							{
								// EXIT removes the key instead of storing null; the next
								// ValidateInteraction adds it back with null.
								Remove(userDevice.input);
								valid = true;
							}
						}
						break;
					}
				}
				
				return valid;
			}
			
			public bool ValidateDevice(IUserDevice userDevice, IUserDevice interactWith)
			{
				bool valid = false;
				
				if( !IGameObjectHelper.IsDestroyed(userDevice) &&
				    !IGameObjectHelper.IsDestroyed(interactWith) )
				{
					// Valid only when both devices are alive and are the same instance.
					valid = (userDevice == interactWith);
				}
				
				return valid;
			}
		}
		
		class TypeDeviceTuple : Dictionary<System.Type, ControllerDeviceTuple>
		{
			public TypeDeviceTuple() : base()
			{
			}
			
			public bool ValidateInteraction(PointerEvent pointer, IUserDevice userDevice, System.Type wantedType)
			{
				bool valid = false;

				ControllerDeviceTuple _cdt = null;
				// A missing type or input returns false rather than creating an entry.
				if( TryGetValue(wantedType, out _cdt) && _cdt.ContainsKey(userDevice.input) )
				{
					valid = _cdt.ValidateInteraction(pointer, wantedType, userDevice);
				}

				return valid;
			}
			
			public bool ValidateDevice(System.Type wantedType, IUserDevice userDevice)
			{
				bool valid = false;
				
				ControllerDeviceTuple _cdt = null;
				if( TryGetValue(wantedType, out _cdt) )
				{
					if( _cdt.ContainsKey(userDevice.input) )
					{
						valid = _cdt.ValidateDevice(userDevice, _cdt[userDevice.input]);
					}
				}
				
				return valid;
			}
		}

		/// <summary>
		/// Static and shared by every target and user; the initial capacity is 50.
		/// </summary>
		private static Dictionary<ITargetInteractive, TypeDeviceTuple> mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
		
		public static void ResetMapping()
		{
            mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
		}
		
		public static bool ValidateInteraction(PointerEvent pointer, ITargetInteractive target, System.Type wantedType, IUserDevice userDevice)
		{
			bool valid = false;
			
			TypeDeviceTuple t_dt;
			ControllerDeviceTuple cd_t;
			
			// Example: the first ENTER from device D on target T for type W creates T's entry and
			// W's entry with D.input mapped to null; the ENTER rule then stores D and returns
			// true. A later ENTER from another device on the same input finds D and returns false.
			if( !mapping.TryGetValue(target, out t_dt) )
			{
				t_dt = new TypeDeviceTuple();
				mapping.Add(target, t_dt);
			}
			
			if( t_dt.TryGetValue(wantedType, out cd_t) )
			{
				if( cd_t.ContainsKey(userDevice.input) )
				{
					cd_t.CheckIsDestroyed(userDevice.input);
				}
				else
				{
					cd_t.Add(userDevice.input, null);
				}
			}
			else
			{
				cd_t = new ControllerDeviceTuple();
				cd_t.Add(userDevice.input, null);
				t_dt.Add(wantedType, cd_t);
			}
			
			valid = t_dt.ValidateInteraction(pointer, userDevice, wantedType);
			
			return valid;
		}
		
		/// <summary>
		/// Unknown targets return false, and nothing is added.
		/// </summary>
		public static bool ValidateDevice(ITargetInteractive target, System.Type wantedType, IUserDevice device)
		{
			bool valid = false;
			
			if( mapping.ContainsKey(target) )
			{
				valid = mapping[target].ValidateDevice(wantedType, device);
			}
			
			return valid;
		}
		
		private static ILogger _logger = null;
		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging service = ZALRAZO.Utils.Implementator.Get<ILogging>();
					if (service != null)
						_logger = service.Get("UnityLogger", "TARGET");
				}
				return _logger;
			}
		}

		[System.Diagnostics.Conditional("DEBUG_TARGET")]
		public static void Log( string format, params object[] paramList )
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_TARGET")]
		public static void LogWarning( string format, params object[] paramList )
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_TARGET")]
		public static void LogError( string format, params object[] paramList )
		{
			logger.Error(format, paramList);
		}
	}
}
