/*
 * Tutorial text that carries two kinds of markup: {name} placeholders, which UpdateArguments
 * fills, and <input=...> tags naming controller buttons. Refresh places sprites, turns each input
 * tag into the sprite tag for the rig set by UpdateUserType, and collects the named buttons into
 * inputs.
 */
using ZALRAZO.Unity.XR;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    [System.Serializable]
    public class RichText
    {
        private static Regex _r = new Regex(__REGEX);
        private static Regex _inputRegex = new Regex(__INPUT_REGEX);

        private const string __REGEX = "{(?<val>.*?)}";
        private const string __INPUT_REGEX = "<input=(?<val>.*?)>";
        
        [SerializeField][TextArea(1, 5)] private string _baseText;
        private string _originalText;
        private string _controllerSpriteTag = " <sprite name=classic>";

        public string text { get { return _baseText; } }

        public List<ButtonID> inputs { get; private set; }

        public RichText(string baseText, IUser user = null)
        {
            _baseText = baseText;
        }

        /// <summary>
        /// The default is the classic sprite. A user of none of the four types keeps the current
        /// tag.
        /// </summary>
        public void UpdateUserType(IUser user)
        {
            if (user is CaveUser)
            {
                _controllerSpriteTag = " <sprite name=cave>";
            }
            if (user is ViveUser)
            {
                _controllerSpriteTag = " <sprite name=vive>";
            }
            if (user is RiftUser)
            {
                _controllerSpriteTag = " <sprite name=rift>";
            }
            if (user is ClassicUser)
            {
                _controllerSpriteTag = " <sprite name=classic>";
            }
        }

        public void UpdateBaseText(string newBaseText)
        {
            _baseText = newBaseText;
            Refresh();
        }

        /// <summary>
        /// Example: Press &lt;input=Trigger,Grip&gt; to grab gives the inputs Trigger and Grip and
        /// the text Press  &lt;sprite name=classic&gt; to grab, with two spaces because the tag
        /// starts with one. Names go through Enum.Parse, so each must be a ButtonID name, and a
        /// button named in several tags is listed once. The stored text is overwritten only when
        /// the trimmed result's length differs.
        /// </summary>
        public void Refresh()
        {
            if (_originalText == null)
            {
                _originalText = _baseText;
            }

            string text = _baseText;
            UpdateArguments(null);

            text = TextToSpriteManager.instance.PlaceSpritesInString(text);

            MatchCollection result = _inputRegex.Matches(text);
            inputs = new List<ButtonID>();

            for (int i = 0; i < result.Count; i++)
            {
                string val = result[i].Groups["val"].Value.Trim();
                string[] buttonIDs = val.Split(new[] { ',' });

                for (int j = 0; j < buttonIDs.Length; j++)
                {
                    ButtonID buttonID = (ButtonID)Enum.Parse(typeof(ButtonID), buttonIDs[j]);

                    if (!inputs.Contains(buttonID))
                    {
                        inputs.Add(buttonID);
                    }
                }

                text = text.Replace(result[i].Value, _controllerSpriteTag);
            }

            text = text.Trim();
            if (_baseText.Length != text.Length)
            {
                _baseText = text;
            }
        }

        /// <summary>
        /// Replaces each {name} whose name occurs in the text with its value's ToString; for
        /// example, {count} left with ArgumentTuple(count, 3) becomes 3 left. The placeholder is
        /// gone afterwards, so a later call cannot change that value. The first call with arguments
        /// keeps the text as it was before any replacement.
        /// </summary>
        public void UpdateArguments(ArgumentTuple[] arguments)
        {
            MatchCollection matches = _r.Matches(_baseText);
            List<string> matchesNames = new List<string>(matches.Count);

            for (int i = 0; i < matches.Count; ++i)
            {
                matchesNames.Add(matches[i].Groups["val"].Value);
            }

            if (arguments != null)
            {
                if (_originalText == null)
                {
                    _originalText = _baseText;
                }

                for (int i = 0; i < arguments.Length; i++)
                {
                    if (matchesNames.Contains(arguments[i].name))
                    {
                        _baseText = _baseText.Replace(arguments[i].fullName, arguments[i].value.ToString());
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class ArgumentTuple
    {
        public string name { get; private set; }
        public string fullName { get; private set; }
        public object value;

        /// <summary>
        /// fullName is the key in braces, the exact placeholder UpdateArguments searches for.
        /// </summary>
        public ArgumentTuple(string key, object value)
        {
            this.name = key;
            this.fullName = "{" + key + "}";
            this.value = value;
        }
    }
}
