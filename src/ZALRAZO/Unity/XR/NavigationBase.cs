/*
 * Shared base for headset navigation. It finds the IUser on its GameObject, builds one pooled
 * Teleporter under each hand, and exposes the movement axes, navigation type and lock flag that
 * subclasses read in Update. TeleporterActiveStateChange shows or hides the matching hand's ray as
 * teleporters toggle, and the callback from GetOnTeleported locks navigation from Begin to End of
 * each teleport while forwarding each stage to the target being teleported to. Subclasses supply
 * the speeds and JSON persistence; the static logging helpers are compiled away unless
 * DEBUG_NAVIGATION is defined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;

using ZALRAZO.Unity.XR;

using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils.JSON;

using UnityEngine;

using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
    public abstract
    class NavigationBase : MonoBehaviour, IUserNavigation
    {
        [SerializeField]
        protected Navigation.Type   _navigationType = Navigation.Type.disabled;

        /// <summary>
        /// Written by subclasses each frame and read through horizontal and vertical.
        /// </summary>
        protected float             _horizontal     = 0f;
        protected float             _vertical       = 0f;
        protected IUser             _user           = null;
        protected bool              _locked         = false;

        [Header( "Teleportation Navigation Settings" )]
        protected Teleporter        rightTeleporter = null;
        /// <summary>
        /// Per-hand snap-turn lock, passed by reference into the subclass teleport logic.
        /// </summary>
        protected bool              rightTeleporterLocked = false;
        protected Teleporter        leftTeleporter = null;
        protected bool              leftTeleporterLocked = false;

        /// <summary>
        /// Lets a pad double-press snap-turn the user in teleportation mode.
        /// </summary>
        public bool                 rotationAllowed = false;

        private bool                editRayVisibility = false;
        private IUserTeleportation  teleporterTarget;

        public abstract float       translateSpeed      { get; }
        public abstract float       rotateSpeed         { get; }

        /// <summary>
        /// Duration passed to each TeleportTo call.
        /// </summary>
        [Range( 0.1f, 10f )]
        public
        float                       teleportDuration    = 0.2f;

        public
        Navigation.Type             navigationType
        {
            get
            {
                return _navigationType;
            }

            set
            {
                _navigationType = value;
            }
        }

        public
        float                       horizontal
        {
            get
            {
                return _horizontal;
            }
        }

        public
        float                       vertical
        {
            get
            {
                return _vertical;
            }
        }

        public
        IUser                       user
        {
            get
            {
                return _user;
            }
        }

        public
        virtual 
        bool                        locked
        {
            get
            {
                return _locked;
            }

            set
            {
                _locked = value;
            }
        }

        public virtual
        void                        Start()
        {
            // Must run before CreateTeleporter, which parents each teleporter under the user's
            // hand.
            _user = GetComponent<IUser>();

            rightTeleporter = CreateTeleporter( Side.Right );
            rightTeleporter.OnActiveStateChange += TeleporterActiveStateChange;

            leftTeleporter = CreateTeleporter( Side.Left );
            leftTeleporter.OnActiveStateChange += TeleporterActiveStateChange;
        }

        private
        Teleporter                  CreateTeleporter( Side side )
        {
            // Returns null when the pool is unavailable or has no "Teleporter" entry.
            Teleporter  teleporter = null;

            if ( Resources.pool )
            {
                GameObject  teleporterGO = Pool<GameObject>.Get( "Teleporter" );

                if ( teleporterGO )
                {
                    // For example, a pooled object named "Teleporter" yields "Teleporter.Right".
                    string  name = string.Format( "{0}.{1}", teleporterGO.name, side.ToString() );

                    GameObject  go = teleporterGO.InstantiateTo( _user.GetHand( side ).transform, name, true, true, true );

                    teleporter = go.GetComponent<Teleporter>();
                }
            }

            return teleporter;
        }

        private
        void                        TeleporterActiveStateChange( object sender, bool activeState )
        {
            Side?   side = null;

            // Senders that are neither teleporter are ignored.
            if ( sender == (object)rightTeleporter )
                side = Side.Right;
            else if ( sender == (object)leftTeleporter )
                side = Side.Left;

            if ( side != null )
            {
                // On activation, remembers whether the hand's ray was visible. If it was, the ray
                // is hidden while the teleporter is active and shown again when it deactivates.
                if ( activeState )
                    editRayVisibility = user.GetRayVisible( side.Value );

                if ( editRayVisibility )
                    user.SetRayVisible( side.Value, !activeState );
            }
        }

        protected
        Teleport.OnTeleportDelegate    GetOnTeleported( Teleporter teleporter )
        {
            // Each call creates a fresh closure bound to the teleporter that started the move.
            Teleport.OnTeleportDelegate teleportDelegate = ( e ) =>
            {
                switch ( e )
                {
                    case Teleport.State.Begin:
                        // The target is captured at Begin, reused for Stop and End, and then
                        // cleared.
                        teleporterTarget = teleporter.target;

                        if ( teleporterTarget != null )
                        {
                            teleporterTarget.ManageTeleportation( e, user, teleporter.targetPosition );
                        }

                        // Locks input for the whole jump; subclasses check locked before reading
                        // input.
                        locked = true;
                        break;

                    case Teleport.State.Stop:
                        // Deactivates both pointers, not only the one that was used.
                        rightTeleporter.active = false;
                        leftTeleporter.active = false;

                        if ( teleporterTarget != null )
                        {
                            teleporterTarget.ManageTeleportation( e, user, teleporter.targetPosition );
                        }

                        break;

                    case Teleport.State.End:
                        locked = false;

                        if ( teleporterTarget != null )
                        {
                            teleporterTarget.ManageTeleportation( e, user, teleporter.targetPosition );

                            teleporterTarget = null;
                        }

                        break;
                }
            };

            return teleportDelegate;
        }

        protected
        bool                         DoesTeleporterCanBeActive( List<ITargetInteractive> activeTargets )
        {
            bool        result = false;

            // With no targets under the hand, teleporting is allowed; otherwise a single active
            // pass-through target is enough.
            if ( activeTargets.Count == 0 )
                result = true;
            else
            {
                foreach ( ITargetInteractive target in activeTargets )
                {
                    Teleporter.IPassThrough     passTroughTeleporter = target.gameObject.GetComponent<Teleporter.IPassThrough>();

                    if ( passTroughTeleporter != null && passTroughTeleporter.active )
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        protected virtual
        void                        Update()
        {
        }

        public
        abstract void               WriteSettings( JSONNode settingsNode, JSONNode appNode );
        public
        abstract void               ReadSettings( JSONNode settingsNode, JSONNode appNode );

        private static ILogger      _logger = null;

        public static
        ILogger                     logger
        {
            get
            {
                // Created lazily; it stays null and is retried on the next access if no ILogging
                // implementation is registered.
                if ( _logger == null )
                {
                    var     loggerFactory = Implementator.Get<ILogging>();

                    if ( loggerFactory != null )
                        _logger = loggerFactory.Get( "UnityLogger", "NAVIGATION" );
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods are removed at compile time unless DEBUG_NAVIGATION is defined.
        /// </summary>
        [Conditional( "DEBUG_NAVIGATION" )]
        public static
        void                        Log( string format, params object[] paramList )
        {
            logger.Info( format, paramList );
        }

        [Conditional( "DEBUG_NAVIGATION" )]
        public static
        void                        LogWarning( string format, params object[] paramList )
        {
            logger.Warn( format, paramList );
        }

        [Conditional( "DEBUG_NAVIGATION" )]
        public static
        void                        LogError( string format, params object[] paramList )
        {
            logger.Error( format, paramList );
        }
    }
}
