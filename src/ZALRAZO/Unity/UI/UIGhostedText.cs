using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// A text that appears word by word, like someone typing it. Rich-text tags cost no time.
    /// <see cref="OnTextDisplayed"/> is called once the whole text is shown.
    /// </summary>
    public class UIGhostedText : MonoBehaviour
    {
        public TextMeshProUGUI_Wrapper textMesh;
        public LayoutElement layoutElement;

        [Tooltip("Delay per word of DisplayText, in seconds.")]
        public float wordDelay = 0.05f;

        [Tooltip("Multiplies the delay per word: below 1 the text appears faster.")]
        public float speedFactor = 1f;

        public EmptyEvent OnTextDisplayed;

        private string _text = string.Empty;
        private List<string> _tokens;
        private int _shownWords;
        private int _wordCount;
        private float _delay;
        private float _waitTime;
        private float _progress;
        private bool _displaying;

        /// <summary>
        /// The whole text. Setting it stops any display in progress and shows it at once.
        /// </summary>
        public string text
        {
            get { return _text; }
            set
            {
                _displaying = false;
                _text = value ?? string.Empty;
                SetMeshText(_text);
            }
        }

        public void DisplayText(string text)
        {
            DisplayTextOverTime(text, wordDelay);
        }

        /// <summary>
        /// Shows <paramref name="text"/> one word every <paramref name="delayPerWord"/> seconds
        /// (times <see cref="speedFactor"/>), starting after <paramref name="startDelay"/> seconds.
        /// </summary>
        public void DisplayTextOverTime(string text, float delayPerWord, float startDelay = 0f)
        {
            _text = text ?? string.Empty;
            _tokens = Split(_text, out _wordCount);
            _shownWords = 0;
            _delay = delayPerWord;
            _waitTime = startDelay;
            _progress = 0f;
            _displaying = true;
            SetMeshText(string.Empty);
            if (_wordCount == 0 || (_delay <= 0f && _waitTime <= 0f))
                Finish();
        }

        /// <summary>
        /// Stops the display in progress where it is, without calling OnTextDisplayed.
        /// </summary>
        public void StopDisplayText()
        {
            _displaying = false;
        }

        private void Update()
        {
            if (!_displaying)
                return;

            float deltaTime = Time.deltaTime;
            if (_waitTime > 0f)
            {
                _waitTime -= deltaTime;
                if (_waitTime > 0f)
                    return;
                deltaTime = -_waitTime;
            }

            float delay = _delay * speedFactor;
            _progress += (delay > 0f) ? deltaTime / delay : _wordCount;
            int words = Mathf.Min(_wordCount, Mathf.FloorToInt(_progress));
            if (words != _shownWords)
            {
                _shownWords = words;
                SetMeshText(Build(_shownWords));
            }
            if (_shownWords >= _wordCount)
                Finish();
        }

        private void Finish()
        {
            _displaying = false;
            SetMeshText(_text);
            EmptyEvent handler = OnTextDisplayed;
            if (handler != null)
                handler();
        }

        private void SetMeshText(string value)
        {
            if (textMesh != null)
                textMesh.text = value;
        }

        /// <summary>
        /// The text up to its <paramref name="words"/>-th word, tags and spaces included.
        /// </summary>
        private string Build(int words)
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (string token in _tokens)
            {
                bool isWord = token.Length > 0 && token[0] != '<' && !char.IsWhiteSpace(token[0]);
                if (isWord)
                {
                    if (count == words)
                        break;
                    count++;
                }
                sb.Append(token);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Cuts the text into tags ("&lt;...&gt;"), runs of white space and words.
        /// </summary>
        private static List<string> Split(string text, out int wordCount)
        {
            List<string> tokens = new List<string>();
            wordCount = 0;
            int i = 0;
            while (i < text.Length)
            {
                int start = i;
                if (text[i] == '<' && text.IndexOf('>', i) > i)
                {
                    i = text.IndexOf('>', i) + 1;
                }
                else if (char.IsWhiteSpace(text[i]))
                {
                    while (i < text.Length && char.IsWhiteSpace(text[i]))
                        i++;
                }
                else
                {
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '<')
                        i++;
                    wordCount++;
                }
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }
    }
}
