/*
 * Keeps static registries of electrical nodes, control nodes and wires keyed by their iD strings,
 * and turns a pair of potentials into the text a measuring tool shows. Nodes and wires register
 * themselves; an empty iD is replaced with a generated one before the uniqueness check, and an
 * entry whose iD is already listed is not added. The lists are handed out as live objects, so
 * ElectricalNode edits them directly. Logging uses a logger fetched lazily from Implementator, and
 * the Log methods are compiled away unless DEBUG_ELECTRICAL_SYSTEM is defined.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR.ElectricalSystem
{ 
    public static class ElectricalSystemManager
    {
        #region Fields
        /// <summary>
        /// Kept in registration order; lookups by iD return the first match.
        /// </summary>
        private static List<ElectricalNode> _nodes    = new List<ElectricalNode>(); 
        /// <summary>
        /// Subset of nodes flagged as control nodes; it can gain or lose members at runtime through
        /// ElectricalNode.controlNode.
        /// </summary>
        private static List<ElectricalNode> _controlNodes = new List<ElectricalNode>(); 
        private static List<ElectricalWire> _wires    = new List<ElectricalWire>(); 
        /// <summary>
        /// Stays null until logger is first read, and stays null afterwards if no ILogging was
        /// found then.
        /// </summary>
        private static ILogger _logger = null;

        /// <summary>
        /// One counter shared by nodes and wires: registering an unnamed node and then an unnamed
        /// wire gives NodeDefaultID#0 and WireDefaultID#1.
        /// </summary>
        private static int _defaultIDCounter = 0; 
        #endregion

        #region Methods
        /// <summary>
        /// Compute the electric potential between 2 input potentials.
        /// </summary>
        public static string ComputePotentials(Potential p1, Potential p2)
        {
            // The table below is filled only above its diagonal. Below it, the arguments are
            // swapped and the function calls itself once, so each pair gives the same result in
            // either order. "ERR" remains only for a value outside the eight listed potentials.
            string val = "ERR"; 
            switch (p1)
            {
                // None against anything else reads "FLOAT", and None against None reads "0".
                case Potential.None:
                    switch (p2)
                    {
                        case Potential.None:
                            val = "0";
                            break;
                        case Potential.Ground:
                            val = "FLOAT";
                            break;
                        case Potential.Neutral:
                            val = "FLOAT";
                            break;
                        case Potential.Line1:
                            val = "FLOAT";
                            break;
                        case Potential.Line2:
                            val = "FLOAT";
                            break;
                        case Potential.Line3:
                            val = "FLOAT";
                            break;
                        case Potential.Ground24V:
                            val = "FLOAT";
                            break;
                        case Potential.Positive24V:
                            val = "FLOAT";
                            break;
                    }
                    break;
                // Ground gives "0" against Ground or Neutral and "230" against any line, e.g.
                // (Ground, Line3) is "230".
                case Potential.Ground:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = "0";
                            break;
                        case Potential.Neutral:
                            val = "0";
                            break;
                        case Potential.Line1:
                            val = "230";
                            break;
                        case Potential.Line2:
                            val = "230";
                            break;
                        case Potential.Line3:
                            val = "230";
                            break;
                        // Any pairing of a mains potential with Ground24V or Positive24V shows
                        // "---" rather than a number.
                        case Potential.Ground24V:
                            val = "---";
                            break;
                        case Potential.Positive24V:
                            val = "---";
                            break;
                    }
                    break;
                // (Line2, Neutral) swaps to (Neutral, Line2) and lands in this row as "230".
                case Potential.Neutral:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = "0";
                            break;
                        case Potential.Line1:
                            val = "230";
                            break;
                        case Potential.Line2:
                            val = "230";
                            break;
                        case Potential.Line3:
                            val = "230";
                            break;
                        case Potential.Ground24V:
                            val = "---";
                            break;
                        case Potential.Positive24V:
                            val = "---";
                            break;
                    }
                    break;
                case Potential.Line1:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line1:
                            val = "0";
                            break;
                        // Two different lines give "400", and a line against itself gives "0".
                        case Potential.Line2:
                            val = "400";
                            break;
                        case Potential.Line3:
                            val = "400";
                            break;
                        case Potential.Ground24V:
                            val = "---";
                            break;
                        case Potential.Positive24V:
                            val = "---";
                            break;
                    }
                    break;
                case Potential.Line2:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line1:
                            // Swapped to (Line1, Line2), which gives "400".
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line2:
                            val = "0";
                            break;
                        case Potential.Line3:
                            val = "400";
                            break;
                        case Potential.Ground24V:
                            val = "---";
                            break;
                        case Potential.Positive24V:
                            val = "---";
                            break;
                    }
                    break;
                case Potential.Line3:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line1:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line2:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line3:
                            val = "0";
                            break;
                        case Potential.Ground24V:
                            val = "---";
                            break;
                        case Potential.Positive24V:
                            val = "---";
                            break;
                    }
                    break;
                case Potential.Ground24V:
                    switch (p2)
                    {
                        case Potential.None:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line1:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line2:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line3:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground24V:
                            val = "0";
                            break;
                        // Only the pair Ground24V and Positive24V yields "24"; the reverse order
                        // is swapped to reach this case.
                        case Potential.Positive24V:
                            val = "24";
                            break;
                    }
                    break;
                case Potential.Positive24V:
                    switch (p2)
                    {
                        case Potential.None:
                            // (Positive24V, None) becomes (None, Positive24V), which is "FLOAT".
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Neutral:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line1:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line2:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Line3:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Ground24V:
                            val = ComputePotentials(p2, p1);
                            break;
                        case Potential.Positive24V:
                            val = "0";
                            break;
                    }
                    break;
            }

            return val;
        }

        public static void RegisterNode(ElectricalNode node)
        {
            // The generated iD is written onto the node itself, so later GetNode calls can find it
            // by that name.
            if (node.iD == string.Empty)
            {
                node.iD = "NodeDefaultID#" + _defaultIDCounter;
                _defaultIDCounter++; 
            }

            // Find returns the first node with this iD or null. Unity's bool conversion treats a
            // destroyed node as false, so a destroyed node with the same iD doesn't block
            // registration, while a live duplicate is not added.
            if (_nodes.Find(x => x.iD == node.iD))
            {
                // Error -> node ID is not unique !
            }
            else
                _nodes.Add(node);
        }

        public static void RegisterControlNode(ElectricalNode node)
        {
            // Uniqueness is checked against control nodes only, and iD is not filled in here;
            // ElectricalNode.Start calls RegisterNode first, which replaces an empty iD before
            // this check.
            if (_controlNodes.Find(x => x.iD == node.iD))
            {
                // Error -> node ID is not unique !
            }
            else
                _controlNodes.Add(node);
        }

        public static void RegisterWire(ElectricalWire wire)
        {
            // Using the counter shared with nodes keeps the number in each generated name unique
            // across both kinds.
            if (wire.iD == string.Empty)
            {
                wire.iD = "WireDefaultID#" + _defaultIDCounter;
                _defaultIDCounter++; 
            }

            if (_wires.Find(x => x.iD == wire.iD))
            {
                // Error -> wire ID is not unique !
            }
            else
                _wires.Add(wire);
        }

        public static ILogger logger {
            get
            {
                // When no ILogging implementation is available, null is returned and the lookup
                // runs again on the next read.
                if (ReferenceEquals(null, _logger))
                {
                    var logging = Implementator.Get<ILogging>();
                    if (!ReferenceEquals(null, logging))
                        _logger = logging.Get("UnityLogger", "ELECTRICAL_SYSTEM");
                }
                return _logger;
            }
        }
        
        /// <summary>
        /// With DEBUG_ELECTRICAL_SYSTEM undefined, calls to this method and the evaluation of their
        /// arguments are removed at compile time, so those calls don't touch logger.
        /// </summary>
        [Conditional("DEBUG_ELECTRICAL_SYSTEM")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        
        [Conditional("DEBUG_ELECTRICAL_SYSTEM")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        
        [Conditional("DEBUG_ELECTRICAL_SYSTEM")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion

        #region Getter / Setter
        public static ElectricalNode GetNode(string ID)
        {
            // Returns the first node with that iD, or null when none matches.
            return _nodes.Find(x => x.iD == ID);
        }

        /// <summary>
        /// The live lists are returned, not copies; callers can add or remove entries without going
        /// through the Register methods.
        /// </summary>
        public static List<ElectricalNode> nodes { get { return _nodes; } }
        public static List<ElectricalNode> controlNodes { get { return _controlNodes; } }
        public static List<ElectricalWire> wires { get { return _wires; } }
        #endregion
    }
}
