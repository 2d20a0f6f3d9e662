/*
 * Highlights GameObjects in one of two ways, chosen by useExperimentalOutline: handing their
 * renderers to shader switches with an emissive colour, or adding and toggling an Outline
 * component. Public On, OnOutline and Off keep a list of highlight states used as a per-object
 * stack, so removing the newest request can bring back the one below it. Blinks run as coroutines,
 * each tied by id to a record in a sorted list, and BlinkStop ends one just by removing its
 * record. Awake registers and initialises the shader switches and loads saved outline data. Two
 * enum-to-colour tables supply separate palettes for the shader and outline paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Highlight
{
    public class Highlighter : MonoBehaviour
    {
        /// <summary>
        /// Selects the rendering path. True attaches Outline components and uses the outline
        /// palette. False swaps shaders through ShaderSwitch and uses the surface palette.
        /// </summary>
        public bool useExperimentalOutline = false;

        /// <summary>
        /// Filled lazily by the logger property.
        /// </summary>
        private static ZALRAZO.Utils.Log.ILogger _logger = null;

        /// <summary>
        /// Shader pairs registered in Awake, each initialised there before use.
        /// </summary>
        List<ShaderSwitch> shaderSwitchs = new List<ShaderSwitch>();
        /// <summary>
        /// Every highlight request, newest last. An object may appear several times, and the latest
        /// entry for it is the one shown.
        /// </summary>
        List<HighlightState> highlightStack = new List<HighlightState>();
        /// <summary>
        /// Active blinks keyed by the id BlinkStart returns. Removing an entry is what ends its
        /// coroutine.
        /// </summary>
        SortedList<int, BlinkRecord> blinkList = new SortedList<int, BlinkRecord>();
        /// <summary>
        /// Saved outline data keyed by the hash of each entry's guid. Stays null when no save file
        /// exists.
        /// </summary>
        public Dictionary<int, OutlineData> outlineData = null;

        /// <summary>
        /// Outline data is loaded first, then every switch gets Init, so the switches are prepared
        /// before SwitchOn or SwitchOff use them.
        /// </summary>
        private void Awake()
        {
            LoadAllOutlineData();

            // Each entry names a source shader followed by two Highlight shader names. The legacy,
            // particle and MatCap entries pass an empty third name.
            shaderSwitchs.Add(new ShaderSwitch("Standard", "Highlight/DiffuseOutline", "Highlight/StandardAlpha"));
            shaderSwitchs.Add(new ShaderSwitch("Standard (Specular setup)", "Highlight/DiffuseOutline", "Highlight/StandardAlpha"));
            shaderSwitchs.Add(new ShaderSwitch("Standard 2-Sided", "Highlight/DiffuseOutline", "Highlight/StandardAlpha"));
            shaderSwitchs.Add(new ShaderSwitch("Standard (Specular setup) 2-Sided", "Highlight/DiffuseOutline", "Highlight/StandardAlpha"));
            shaderSwitchs.Add(new ShaderSwitch("Legacy Shaders/Diffuse", "Highlight/DiffuseOutline", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("Legacy Shaders/Transparent/Diffuse", "Highlight/Transparent", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("Legacy Shaders/Reflective/Diffuse", "Highlight/DiffuseOutline", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("Legacy Shaders/Bumped Diffuse", "Highlight/DiffuseOutline", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("Legacy Shaders/Specular", "Highlight/DiffuseOutline", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("Particles/Additive", "Highlight/DiffuseOutline", string.Empty));
            shaderSwitchs.Add(new ShaderSwitch("MatCap/Vertex/Plain Additive Z", "MatCap/Vertex/Plain Additive", string.Empty));

            foreach (var item in shaderSwitchs)
            {
                item.Init();
            }
        }

        /// <summary>
        /// Maps the enum to the softer surface palette used for emissive shader highlights. Every
        /// colour keeps alpha 1 except Clear, which is fully transparent black. An enum value
        /// without a case returns opaque black, because new Color() is all zero and only alpha is
        /// set.
        /// </summary>
        public static UnityEngine.Color HighlightColorToUnityColor(Color color)
        {
            var unityColor = new UnityEngine.Color();
            unityColor.a = 1.0f;
            switch (color)
            {
                case Color.Clear:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.0f;
                    unityColor.b = 0.0f;
                    unityColor.a = 0.0f;
                    break;
                case Color.Red:
                    unityColor.r = 0.9f;
                    unityColor.g = 0.2f;
                    unityColor.b = 0.2f;
                    break;
                case Color.Orange:
                    unityColor.r = 0.50f;
                    unityColor.g = 0.25f;
                    unityColor.b = 0.00f;
                    break;
                case Color.Yellow:
                    unityColor.r = 0.70588235f;
                    unityColor.g = 0.70588235f;
                    unityColor.b = 0.15294118f;
                    break;
                case Color.Green:
                    unityColor.r = 0.2f;
                    unityColor.g = 0.75f;
                    unityColor.b = 0.2f;
                    break;
                case Color.Blue:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.4f;
                    unityColor.b = 0.74f;
                    break;
                case Color.Pink:
                    unityColor.r = 1.0f;
                    unityColor.g = 0.0f;
                    unityColor.b = 0.27450980392156865f;
                    break;
                case Color.Violet:
                    unityColor.r = 0.78431372549019607f;
                    unityColor.g = 0f;
                    unityColor.b = 1f;
                    break;
                case Color.Deepred:
                    unityColor.r = 0.29411764705882354f;
                    unityColor.g = 0f;
                    unityColor.b = 0f;
                    break;
                case Color.Deeporange:
                    unityColor.r = 0.29411764705882354f;
                    unityColor.g = 0.11764705882352941f;
                    unityColor.b = 0f;
                    break;
                case Color.Deepyellow:
                    unityColor.r = 0.29411764705882354f;
                    unityColor.g = 0.27450980392156865f;
                    unityColor.b = 0f;
                    break;
                case Color.Deepgreen:
                    unityColor.r = 0f;
                    unityColor.g = 0.29411764705882354f;
                    unityColor.b = 0f;
                    break;
                case Color.Deepblue:
                    unityColor.r = 0f;
                    unityColor.g = 0.29411764705882354f;
                    unityColor.b = 0.29411764705882354f;
                    break;
                case Color.Deepindigo:
                    unityColor.r = 0f;
                    unityColor.g = 0f;
                    unityColor.b = 0.29411764705882354f;
                    break;
                case Color.Deepviolet:
                    unityColor.r = 0.27450980392156865f;
                    unityColor.g = 0f;
                    unityColor.b = 0.29411764705882354f;
                    break;
                case Color.Deeppink:
                    unityColor.r = 0.29411764705882354f;
                    unityColor.g = 0f;
                    unityColor.b = 0.078431372549019607f;
                    break;
                case Color.White:
                    unityColor = UnityEngine.Color.white;
                    break;
                case Color.cyan:
                    unityColor = UnityEngine.Color.cyan;
                    break;
                case Color.magenta:
                    unityColor = UnityEngine.Color.magenta;
                    break;
                case Color.deepSkyBlue:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.74901961f;
                    unityColor.b = 1.0f;
                    break;
            }
            return unityColor;
        }

        /// <summary>
        /// Same mapping for the outline path, with saturated colours such as pure red or yellow. As
        /// in the surface palette, unmatched values come back as opaque black.
        /// </summary>
        public static UnityEngine.Color HighlightColorToOutlineColor(Color color)
        {
            var unityColor = new UnityEngine.Color();
            unityColor.a = 1.0f;
            switch (color)
            {
                case Color.Clear:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.0f;
                    unityColor.b = 0.0f;
                    unityColor.a = 0.0f;
                    break;
                case Color.Red:
                    unityColor.r = 1.0f;
                    unityColor.g = 0.0f;
                    unityColor.b = 0.00f;
                    break;
                case Color.Orange:
                    unityColor.r = 1.0f;
                    unityColor.g = 0.55f;
                    unityColor.b = 0.00f;
                    break;
                case Color.Yellow:
                    unityColor.r = 1.0f;
                    unityColor.g = 1.0f;
                    unityColor.b = 0.0f;
                    break;
                case Color.Green:
                    unityColor.r = 0.0f;
                    unityColor.g = 1.0f;
                    unityColor.b = 0.0f;
                    break;
                case Color.Blue:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.0f;
                    unityColor.b = 1.0f;
                    break;
                case Color.Pink:
                    unityColor.r = 1.0f;
                    unityColor.g = 0.56f;
                    unityColor.b = 1.0f;
                    break;
                case Color.Violet:
                    unityColor.r = 0.62f;
                    unityColor.g = 0f;
                    unityColor.b = 1f;
                    break;
                case Color.Deepred:
                    unityColor.r = 1f;
                    unityColor.g = 0.47058823529411764f;
                    unityColor.b = 0.47058823529411764f;
                    break;
                case Color.Deeporange:
                    unityColor.r = 1f;
                    unityColor.g = 0.55f;
                    unityColor.b = 0.47058823529411764f;
                    break;
                case Color.Deepyellow:
                    unityColor.r = 1f;
                    unityColor.g = 1f;
                    unityColor.b = 0.47058823529411764f;
                    break;
                case Color.Deepgreen:
                    unityColor.r = 0.47058823529411764f;
                    unityColor.g = 1f;
                    unityColor.b = 0.47058823529411764f;
                    break;
                case Color.Deepblue:
                    unityColor.r = 0.47058823529411764f;
                    unityColor.g = 0.8235294f;
                    unityColor.b = 1f;
                    break;
                case Color.Deepindigo:
                    unityColor.r = 0.47058823529411764f;
                    unityColor.g = 0.47058823529411764f;
                    unityColor.b = 1f;
                    break;
                case Color.Deepviolet:
                    unityColor.r = 0.27450980392156865f;
                    unityColor.g = 0f;
                    unityColor.b = 0.29411764705882354f;
                    break;
                case Color.Deeppink:
                    unityColor.r = 0.29411764705882354f;
                    unityColor.g = 0f;
                    unityColor.b = 0.078431372549019607f;
                    break;
                case Color.White:
                    unityColor = UnityEngine.Color.white;
                    break;
                case Color.cyan:
                    unityColor = UnityEngine.Color.cyan;
                    break;
                case Color.magenta:
                    unityColor = UnityEngine.Color.magenta;
                    break;
                case Color.deepSkyBlue:
                    unityColor.r = 0.0f;
                    unityColor.g = 0.74901961f;
                    unityColor.b = 1.0f;
                    break;
            }
            return unityColor;
        }

        /// <summary>
        /// Picks the palette that matches the active rendering path, then defers to the
        /// UnityEngine.Color overload, which does the stack bookkeeping.
        /// </summary>
        public void On(GameObject go, Color color, bool includeChildren = true, bool animated = true)
        {
            UnityEngine.Color unityColor;
            if (useExperimentalOutline)
                unityColor = HighlightColorToOutlineColor(color);
            else
                unityColor = HighlightColorToUnityColor(color);
            On(go, unityColor, includeChildren, animated);
        }

        /// <summary>
        /// Hands the object's own Renderer, with the _EmissiveColor property name, to each
        /// registered ShaderSwitch in turn. Children are reached by InternalOn's recursion, not
        /// here.
        /// </summary>
        void SwitchOn(GameObject go, UnityEngine.Color color, bool animated = true)
        {
            foreach (var item in shaderSwitchs)
            {
                item.SwitchOn(go.GetComponent<Renderer>(), "_EmissiveColor", color, animated);
            }
        }

        /// <summary>
        /// Reuses an existing Outline when present. On a new component, colour, mode, width and
        /// includeChildren are set before Init is called. An existing one only gets the new values
        /// and is re-activated.
        /// </summary>
        void SwitchOn_Outline(GameObject go, UnityEngine.Color color, Outline.Mode mode, float outlineWidth, bool includeChildren)
        {
            Outline outline = go.GetComponent<Outline>();
            bool firstCreation = false;
            if (outline == null)
            {
                outline = go.AddComponent<Outline>();
                firstCreation = true;
            }

            outline.includeChildren = includeChildren;
            outline.OutlineColor = color;
            outline.OutlineMode = mode;
            outline.OutlineWidth = outlineWidth;
            if (firstCreation)
                outline.Init();
            else
                outline.active = true;
        }

        /// <summary>
        /// Mirrors SwitchOn: each ShaderSwitch receives the object's own Renderer to switch off.
        /// </summary>
        void SwitchOff(GameObject go)
        {
            foreach (var item in shaderSwitchs)
            {
                item.SwitchOff(go.GetComponent<Renderer>());
            }
        }

        /// <summary>
        /// Only deactivates the Outline. The component stays on the object, so the next
        /// SwitchOn_Outline reuses it instead of calling Init again.
        /// </summary>
        void SwitchOff_Outline(GameObject go)
        {
            Outline outline = go.GetComponent<Outline>();
            if (outline != null)
            {
                outline.active = false;
            }
        }

        /// <summary>
        /// Walks the hierarchy depth first, and each child gets a state copied from its parent, so
        /// colour and flags carry down. A child on the UI layer stops there, and its own children
        /// are not visited.
        /// </summary>
        void InternalOn(HighlightState state)
        {
            if (state == null)
                return;

            if (state.go.layer == 5) //UI
                return;

            SwitchOn(state.go, state.color, state.animated);

            if (state.includeChildren)
            {
                foreach (Transform tr in state.go.transform)
                {
                    InternalOn(new HighlightState(tr.gameObject, state));
                }
            }
        }

        /// <summary>
        /// No recursion here, because includeChildren is handed to the Outline component instead.
        /// mode and outlineWidth are not stored in HighlightState, so blink passes use the defaults
        /// OutlineAll and 10.
        /// </summary>
        void InternalOn_Outline(HighlightState state, Outline.Mode mode = Outline.Mode.OutlineAll, float outlineWidth = 10.0f)
        {
            if (state == null)
                return;

            if (state.go.layer == 5) //UI
                return;

            SwitchOn_Outline(state.go, state.color, mode, outlineWidth, state.includeChildren);
        }

        /// <summary>
        /// Always recurses into every child, whatever includeChildren says, so switching off clears
        /// the whole subtree below a non-UI object.
        /// </summary>
        void InternalOff(HighlightState state)
        {
            if (state == null)
                return;

            if (state.go.layer == 5) //UI
                return;

            SwitchOff(state.go);
            foreach (Transform tr in state.go.transform)
            {
                InternalOff(new HighlightState(tr.gameObject, state));
            }
        }

        /// <summary>
        /// Two null tests are needed. ReferenceEquals catches a real null reference, while Unity's
        /// overloaded == also catches a GameObject that was destroyed but is still referenced, for
        /// example from a stack entry.
        /// </summary>
        void InternalOff_Outline(HighlightState state)
        {
            if (state == null)
                return;

            if (ReferenceEquals(state.go, null))
                return;

            if (state.go == null)
                return;

            if (state.go.layer == 5) //UI
                return;

            SwitchOff_Outline(state.go);
        }

        /// <summary>
        /// Turns off what the newest entry for go shows but leaves that entry in the stack, then
        /// pushes and applies the new one. Example: On red then On blue leaves two entries, and a
        /// later Off drops blue and, on the shader path, shows red again.
        /// </summary>
        public void On(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true)
        {
            var highlight = highlightStack.FindLast((HighlightState hd) => hd.go == go);
            if (highlight != null)
            {
                if (useExperimentalOutline)
                    InternalOff_Outline(highlight);
                else
                    InternalOff(highlight);
            }

            HighlightState newState = new HighlightState(go, color, includeChildren, animated);
            highlightStack.Add(newState);

            if (useExperimentalOutline)
                InternalOn_Outline(newState);
            else
                InternalOn(newState);
        }

        /// <summary>
        /// Always takes the outline path, whatever useExperimentalOutline says. The new state keeps
        /// the HighlightState defaults, with includeChildren and animated both true.
        /// </summary>
        public void OnOutline(GameObject go, UnityEngine.Color color, Outline.Mode mode = Outline.Mode.OutlineAll, float outlineWidth = 10.0f)
        {
            var highlight = highlightStack.FindLast((HighlightState hd) => hd.go == go);
            if (highlight != null)
            {
                InternalOff_Outline(highlight);
            }

            HighlightState newState = new HighlightState(go, color);
            highlightStack.Add(newState);

            InternalOn_Outline(newState, mode, outlineWidth);
        }

        /// <summary>
        /// Removes only the newest entry for go, clears the object using a default state, then
        /// reapplies the next remaining entry if there is one. Calling it for an object with no
        /// entry still switches the object off.
        /// </summary>
        public void Off(GameObject go)
        {
            var remove = highlightStack.FindLast((HighlightState hd) => hd.go == go);
            if (remove != null)
            {
                highlightStack.Remove(remove);
                remove = null;
            }

            if (useExperimentalOutline)
                InternalOff_Outline(new HighlightState(go));
            else
                InternalOff(new HighlightState(go));

            var appear = highlightStack.FindLast((HighlightState hd) => hd.go == go);
            if (appear != null)
            {
                // Reapplication happens only on the shader path. With outlines, an earlier entry
                // stays in the stack but is not shown again here.
                if (!useExperimentalOutline)
                    InternalOn(appear);
            }
        }

        /// <summary>
        /// Converts with the palette of the active path and returns the same blink id as the colour
        /// overload.
        /// </summary>
        public int BlinkStart(GameObject go, Color color, float waitTime = 0.5f, float maxTime = 0, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            UnityEngine.Color unityColor;
            if (useExperimentalOutline)
                unityColor = HighlightColorToOutlineColor(color);
            else
                unityColor = HighlightColorToUnityColor(color);
            return BlinkStart(go, unityColor, waitTime, maxTime, OnComplete, includeChildren);
        }

        /// <summary>
        /// Ids come from a static counter incremented before use, so the first id is 1 and the
        /// counter is shared by all Highlighter instances. The record is added with its timings
        /// before StartCoroutine, because Unity runs the coroutine up to its first yield inside
        /// that call and it looks the id up at once. A maxTime of 0 blinks until BlinkStop. Blink
        /// states have animated set to false.
        /// </summary>
        public int BlinkStart(GameObject go, UnityEngine.Color color, float waitTime = 0.5f, float maxTime = 0, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            BlinkRecord.counter++;
            HighlightState newState = new HighlightState(go, color, includeChildren, false);
            BlinkRecord blink = new BlinkRecord();
            blinkList.Add(BlinkRecord.counter, blink);
            blink.waitTime = waitTime;
            blink.maxTime = maxTime;
            blink.coroutine = StartCoroutine(InternalBlink(newState, BlinkRecord.counter));

            blink.OnComplete = OnComplete;

            return BlinkRecord.counter;
        }

        /// <summary>
        /// Only removes the record and reports whether it existed. The coroutine is not stopped
        /// here: it notices the missing id when it next wakes, up to waitTime later, then runs its
        /// cleanup and OnComplete.
        /// </summary>
        public bool BlinkStop(int id)
        {
            bool answer = false;

            BlinkRecord blink = null;
            if (blinkList.TryGetValue(id, out blink))
            {
                blinkList.Remove(id);
                answer = true;
            }

            return answer;
        }

        /// <summary>
        /// Per-blink timing and toggle state, shared between BlinkStart, BlinkStop and the
        /// coroutine.
        /// </summary>
        class BlinkRecord
        {
            public static int counter;
            public Coroutine coroutine;
            /// <summary>
            /// True while the highlight is shown, so the coroutine knows which way to toggle and
            /// whether cleanup must switch it off.
            /// </summary>
            public bool value;
            public int pass;

            protected float _startTime;
            public float startTime { get { return _startTime; } }
            /// <summary>
            /// Start time is captured once here, and elapsedTime subtracts it from the current
            /// timeSinceLevelLoad.
            /// </summary>
            public BlinkRecord()
            {
                _startTime = Time.timeSinceLevelLoad;
            }

            public float elapsedTime
            {
                get { return Time.timeSinceLevelLoad - startTime; }
            }

            public float waitTime = 0.5f;
            public float maxTime = 0f;

            public EmptyEvent OnComplete;
        }

        /// <summary>
        /// Toggles the highlight every waitTime seconds while the id is in blinkList. Example with
        /// waitTime 0.5 and maxTime 2: roughly on at 0, off at 0.5, on at 1 and off at 1.5. At 2
        /// the elapsed check ends the blink with the highlight already off.
        /// </summary>
        IEnumerator InternalBlink(HighlightState state, int id)
        {
            BlinkRecord getBlink = null;
            // Holds the last record found, so the cleanup after the loop still has it once the
            // entry has been removed from blinkList.
            BlinkRecord blink = null;
            while (true)
            {
                if (blinkList.TryGetValue(id, out getBlink))
                {
                    blink = getBlink;

                    // A maxTime of 0 or less disables the time limit. When the limit is reached,
                    // the record is removed here just as BlinkStop would remove it.
                    if (blink.maxTime > 0 && blink.elapsedTime >= blink.maxTime)
                    {
                        BlinkStop(id);
                        break;
                    }

                    blink.pass++;
                    if (!blink.value)
                    {
                        if (useExperimentalOutline)
                            InternalOn_Outline(state);
                        else
                            InternalOn(state);
                        blink.value = true;
                    }
                    else
                    {
                        if (useExperimentalOutline)
                            InternalOff_Outline(state);
                        else
                            InternalOff(state);
                        blink.value = false;
                    }

                    // waitTime is read from the record on every pass, so a changed value takes
                    // effect at the next wait.
                    yield return new WaitForSeconds(blink.waitTime);
                }
                else
                {
                    break;
                }
            }

            // blink is null only when the id was already missing on the first pass. In that case
            // nothing is turned off and OnComplete is not called.
            if (blink != null)
            {
                // Leaves the object unhighlighted, whichever phase the blink stopped in.
                if (blink.value)
                {
                    if (useExperimentalOutline)
                        InternalOff_Outline(state);
                    else
                        InternalOff(state);
                }
                blink.coroutine = null;
                if (blink.OnComplete != null)
                {
                    // Runs after the coroutine reference has been cleared, so OnComplete sees a
                    // finished blink.
                    blink.OnComplete();
                }
                blink = null;
            }
        }

        /// <summary>
        /// Plain int equality, with the value itself as its hash, used for the outlineData
        /// dictionary.
        /// </summary>
        class IntComparer : IEqualityComparer<int>
        {
            public bool Equals(int x, int y)
            {
                return x == y;
            }

            public int GetHashCode(int obj)
            {
                return obj;
            }
        }

        /// <summary>
        /// Resolved lazily from the registered ILogging service. While none is registered it stays
        /// null, and the lookup is retried on each access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "HIGHLIGHT");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Conditional on DEBUG_HIGHLIGHT: without that symbol the compiler drops every call to
        /// these methods, including evaluation of their arguments.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        /// <summary>
        /// Reads outline.dat from Outline's save folder, and a missing file returns early with
        /// outlineData left null. Only IOException is caught, so a repeated guid hash makes Add
        /// throw an ArgumentException that this handler does not catch.
        /// </summary>
        void LoadAllOutlineData()
        {
            try
            {
                var path = System.IO.Path.Combine(Outline.GetSaveFolder(), "outline.dat");
                if (!System.IO.File.Exists(path))
                    return;
                
                var all = BaseFile.DeserializeBase(path) as OutlineDataFile;

                // Capacity is preset to the entry count, and keys are compared with IntComparer.
                outlineData = new Dictionary<int, OutlineData>(all.data.Count, new IntComparer());
                for (int i = 0; i < all.data.Count; ++i)
                {
                    outlineData.Add(all.data[i].guid.GetHashCode(), all.data[i]);
                }
            }
            catch(System.IO.IOException e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// One highlight request: target object, colour and flags. Child states built during
        /// recursion copy their parent's settings.
        /// </summary>
        class HighlightState
        {
            public GameObject go;
            public UnityEngine.Color color = UnityEngine.Color.clear;
            public bool includeChildren = true;
            public bool animated = true;

            private HighlightState()
            {
            }

            /// <summary>
            /// Without a source state the defaults apply: a clear colour, with includeChildren and
            /// animated both true. Off builds its clearing state this way.
            /// </summary>
            public HighlightState(GameObject go, HighlightState state = null) : this()
            {
                this.go = go;
                if (state != null)
                {
                    color = state.color;
                    includeChildren = state.includeChildren;
                    animated = state.animated;
                }
            }

            public HighlightState(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true) : this()
            {
                this.go = go;
                this.color = color;
                this.includeChildren = includeChildren;
                this.animated = animated;
            }
        }
    }
}
