/*
 * Turns handheld controller input into movement of the XR user, either by stick locomotion for
 * each hand or by aiming a per-hand Teleporter and releasing the pad. Update runs only while
 * unlocked and picks the path from navigationType: disabled and BothHands feed both hands through
 * UpdateTranslation, while Teleportation feeds both through UpdateTeleportation with that hand's
 * teleporter and lock flag from NavigationBase. Teleports go through user.TeleportTo with the
 * callback from GetOnTeleported, which locks navigation for the duration of the jump. Navigation
 * type, snap-turn permission and forward source persist in a JSON node named after the concrete
 * class.
 */
using System;

using ZALRAZO.Unity.UI;

using ZALRAZO.Utils.JSON;

using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public abstract
    class HeadsetNavigation : NavigationBase
    {
        IUserTeleportation            teleporterTarget          = null;

        [Header( "Classic Navigation Settings" )]
        public float                    _translateSpeed     = 2f;
        public float                    _rotateSpeed        = 40f;

        /// <summary>
        /// Chooses whose facing defines forward: the moving hand or the headset.
        /// </summary>
        public Navigation.ForwardDirection  forwardDirection = Navigation.ForwardDirection.ControllerInput;

        public override
        float                       translateSpeed
        {
            get
            {
                float   speed = _translateSpeed;

                // Left Shift doubles only a positive speed; zero or negative speeds pass through
                // unchanged.
                if ( Input.GetKey( KeyCode.LeftShift ) && speed > 0f)
                {
                    speed *= 2;
                }

                return speed;
            }
        }

        public override 
        float rotateSpeed
        {
            get
            {
                return _rotateSpeed;
            }
        }

        public override
        void                        Start()
        {
            base.Start();
        }

        protected override
        void                        Update()
        {
            base.Update();

            if ( !locked )
            {
                // In the stick modes the teleporters stay idle, and in Teleportation the sticks do
                // not move the user.
                switch ( navigationType )
                {
                    case Navigation.Type.disabled :
                    case Navigation.Type.BothHands :
                        // The right hand runs first, then the left. Each call overwrites
                        // _horizontal and _vertical, so after Update the public axes hold the left
                        // hand's values.
                        UpdateTranslation( user.input.right, Side.Right );
                        UpdateTranslation( user.input.left,  Side.Left );
                        break;

                    case Navigation.Type.Teleportation :
                        UpdateTeleportation( Side.Right, rightTeleporter, ref rightTeleporterLocked );
                        UpdateTeleportation( Side.Left,  leftTeleporter, ref leftTeleporterLocked );
                        break;
                }
            }
        }

        private
        void                        UpdateTranslation( IControllerInput controllerInput, Side side )
        {
            // Stored in the base fields so that the horizontal and vertical properties used below
            // read this hand's axes.
            _horizontal = controllerInput.axisHorizontal;
            _vertical = controllerInput.axisVertical;

            bool        flyMode = false;

            GameObject  forwardDirectionGO = null;

            switch ( forwardDirection )
            {
                case Navigation.ForwardDirection.ControllerInput:
                    forwardDirectionGO = user.GetHand( side );
                    break;

                case Navigation.ForwardDirection.HMD:
                    forwardDirectionGO = user.head;
                    break;
            }

            // Falls back to the rig itself when the hand or head object is missing.
            if ( forwardDirectionGO == null )
                forwardDirectionGO = gameObject;

            Vector3     forwardVector = forwardDirectionGO.transform.forward;

            switch ( navigationType )
            {
                case Navigation.Type.disabled:
                    // In disabled mode the forward vector is flattened so the sticks never climb
                    // or sink; BothHands keeps the pitch, so the user moves where they point.
                    forwardVector.y = 0.0f;
                    break;

                case Navigation.Type.Teleportation:
                    break;

                case Navigation.Type.BothHands:
                    break;
            }

            // With vertical 1, a 0.02 s frame and speed 2, the step amount is 0.04 per frame,
            // doubled while Shift is held.
            user.Translate( forwardVector, vertical * Time.deltaTime * translateSpeed );

            if ( flyMode )
            {
                Vector3     rightDirection = forwardDirectionGO.transform.right;
                rightDirection.y = 0.0f;

                user.Translate( rightDirection, horizontal * Time.deltaTime * translateSpeed );
            }
            else
            {
                // Horizontal input turns the user about world up; for example, 1 × 0.02 s × 40
                // gives 0.8 per frame.
                user.Rotate( Vector3.up, Time.deltaTime * horizontal * rotateSpeed );
            }
        }

        private
        void                        UpdateTeleportation( Side side, Teleporter teleporter, ref bool teleporterLocked )
        {
            IControllerInput    controllerInput = user.input.Get( side );
            IUserDevice         device = user.GetDevice( side );

            float               horizontalAxis = controllerInput.axisHorizontal;
            float               verticalAxis   = controllerInput.axisVertical;

            // A pad double-press performs a snap turn, applied as a teleport onto the current foot
            // position with a rotation.
            if ( rotationAllowed && controllerInput.buttonDouble.Contains( ButtonID.CONTROLLERPAD ) )
            {
                Vector3     rotationDegree = Vector3.zero;

                // A mostly sideways push (beyond 0.5, with vertical under 0.25) turns 90 degrees
                // that way; axes (0.8, 0.1) give +90 and (-0.8, 0.1) give -90.
                if ( Mathf.Abs( horizontalAxis ) > 0.5f && Mathf.Abs( verticalAxis ) < 0.25f )
                {
                    if ( horizontalAxis > 0 )
                        rotationDegree = new Vector3( 0, 90, 0 );
                    else
                        rotationDegree = new Vector3( 0, -90, 0 );
                }
                else if ( Mathf.Abs( horizontalAxis ) < 0.25f && verticalAxis < 0.5f)
                {
                    // Otherwise, with horizontal under 0.25 and vertical under 0.5, the user turns
                    // around by 180 degrees.
                    rotationDegree = new Vector3( 0, 180, 0 );
                }

                if ( rotationDegree != Vector3.zero )
                {
                    // The per-hand lock allows one turn per double-press; the first frame without
                    // a double-press clears it in the else branch.
                    if ( !locked && !teleporterLocked )
                    {
                        NotifyManager.SendMessage( this, "user_teleport_call", user.footPosition, side );
                        user.TeleportTo( user.footPosition, teleportDuration, GetOnTeleported( teleporter ), Teleport.Type.straightLine, rotationDegree, false );
                        teleporterLocked = true;
                        // Hides this hand's pointer for the duration of the turn.
                        teleporter.active = false;
                    }
                }
            }
            else
            {
                teleporterLocked = false;

                // Holding the pad shows the pointer only when the hand touches no interactive
                // target, or when one of those targets is an active pass-through.
                if ( !teleporter.active && controllerInput.buttonPressed.Contains( ButtonID.CONTROLLERPAD ) )
                {
                    teleporter.active = DoesTeleporterCanBeActive( device.activeTargets );
                }

                if ( controllerInput.buttonUp.Contains( ButtonID.CONTROLLERPAD ) && teleporter.active )
                {
                    // On release, a valid hit teleports the user to the target, while a miss or a
                    // disallowed spot just hides the pointer.
                    if ( teleporter.hit && teleporter.allowed )
                    {
                        NotifyManager.SendMessage( this, "user_teleport_call", teleporter.targetPosition, side );
                        user.TeleportTo( teleporter.targetPosition, teleportDuration, GetOnTeleported( teleporter ), Teleport.Type.straightLine, null, true );
                    }
                    else
                    {
                        teleporter.active = false;
                    }
                }
            }
        }

        private
        string                      jsonNodeName
        {
            get
            {
                // Uses the runtime class name, so each subclass such as RiftNavigation keeps its
                // own node.
                return GetType().Name;
            }
        }

        private const
        int                         JSON_VERSION = 3;

        public override
        void                        WriteSettings( JSONNode settingsNode, JSONNode appNode )
        {
            try
            {
                var      node = appNode[jsonNodeName].AsObject;

                if ( node["version"].AsInt > JSON_VERSION )
                    throw new JSON.VersionException( JSON_VERSION, node["version"].AsInt );

                node["version"].AsInt = JSON_VERSION;

                // Modify this version section when version will be increment.
                    {
                        // Enums are stored by name and parsed back by name in ReadSettings.
                        node["navigationType"]          = navigationType.ToString();
                        node["rotationAllowed"].AsBool  = rotationAllowed;
                        node["forwardDirection"]        = forwardDirection.ToString();
                    }
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
            }
        }

        public override
        void                        ReadSettings( JSONNode settingsNode, JSONNode appNode )
        {
            try
            {
                var         node = appNode[jsonNodeName].AsObject;
        
                int         version = node["version"].GetInt(0);

                if ( version > 0 && version <= JSON_VERSION )
                {
                    switch ( version )
                    {
                        case 1 :
                        case 2 :
                        case 3 :
                            {
                                // An unknown name makes Enum.Parse throw; the catch logs it, and
                                // the later fields keep their current values.
                                navigationType = (Navigation.Type)Enum.Parse( typeof( Navigation.Type ), node["navigationType"] );

                                // Snap-turn permission is stored from version 2 on and forward
                                // direction only in version 3, so older nodes leave those fields
                                // as they are.
                                if ( version >= 2 && version <= 3 )
                                    rotationAllowed = node["rotationAllowed"].AsBool;

                                if ( version == 3 )
                                    forwardDirection = (Navigation.ForwardDirection)Enum.Parse( typeof( Navigation.ForwardDirection ), node["forwardDirection"] );

                                break;
                            }
                    }
                }
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
            }
        }
    }
}
