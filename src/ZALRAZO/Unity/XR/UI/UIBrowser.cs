/*
 * Base for list-style folder browsers shown in a scroll view. Setting path normalizes it, updates
 * the breadcrumb label and calls the virtual UpdateContent, which empties the content container
 * and makes sure the folder exists before subclasses add their entries. The root property limits
 * navigation: InternalPrevious will not climb above it, and CreateNewFolder works only while the
 * browser is at it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

namespace ZALRAZO.Unity.XR.UI
{
	public abstract class UIBrowser : MonoBehaviour
	{
		protected ScrollRect scrollRect;

		public RectTransform content;
		public Text displayPath;

		private string _path;
		private string _root;

		public string path
		{
			get
			{
				return (_path);
			}
			set
			{
				// _path is stored first because both the label and UpdateContent read it.
				_path = value.Replace("/", @"\");
				displayPath.text = FormatPathWithRoot(_path);
				UpdateContent();
			}
		}

		public string root
		{
			get
			{
				return (_root);
			}
			set
			{
				_root = value.Replace("/", @"\");
			}
		}

		private string _currentFilepath = string.Empty;
		public string currentFilepath
		{
			get
			{
				return (_currentFilepath);
			}
			protected set
			{
				_currentFilepath = value;
			}
		}

		protected virtual void Awake()
		{
			// The scroll rect must be found before ClearContent, which writes to it.
			scrollRect = GetComponentInChildren<ScrollRect>();

			ClearContent();
		}

		protected virtual void ClearContent()
		{
			// Place vertical scroll bar at top
			scrollRect.verticalNormalizedPosition = 1;

			while (content.childCount > 0)
			{
				var t = content.GetChild(0);
				// Destroy only takes effect at the end of the frame, so without detaching first
				// childCount would never drop and this loop would not end.
				t.SetParent(null);
				Destroy(t.gameObject);
			}
		}

		protected virtual void UpdateContent()
		{
			ClearContent();

			if (!Directory.Exists(_path))
			{
				// A missing folder is created so subclasses always have a directory to enumerate.
				Directory.CreateDirectory(_path);
			}
		}

		protected bool SamePath(string path1, string path2)
		{
			// Both sides are made absolute, so relative and absolute spellings of one folder
			// compare equal.
			path1 = Path.GetFullPath(path1);
			path2 = Path.GetFullPath(path2);

			return string.Equals(path1, path2, StringComparison.InvariantCultureIgnoreCase);
		}

		protected string FormatPathWithRoot(string text)
		{
			text = text.Replace("/", @"\");

			// For root C:\Data and text C:/Data/Users/Bob, the part after the root is \Users\Bob,
			// which is shown as Users  >  Bob; text without the root is split whole.
			int pos = text.IndexOf(_root);

            if (pos != -1)
            {
                text = text.Substring(pos + _root.Length);
            }
				
            string[] parts = text.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
            text = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    text += "  >  ";
                }
                text += parts[i];
            }

			return (text);
		}
			
		public void Previous()
		{
			InternalPrevious();
		}
			
		protected virtual bool InternalPrevious()
		{
			bool retVal = false;

			// Setting path below re-lists the parent, and the return value reports whether a move
			// happened.
			if ((path != null) && (Directory.GetParent(path)).Exists)
			{
				if (!SamePath(_root, path))
				{
					path = (Directory.GetParent(path)).FullName;
					retVal = true;
				}
			}

			return (retVal);
		}

		public virtual bool CreateNewFolder(string name)
		{
			bool retVal = false;

			if (path != null)
			{
				// New folders can be made only while the browser is at the root.
				if (Directory.Exists(path) && SamePath(root, path))
				{
					Directory.CreateDirectory(Path.Combine(path, name));
					UpdateContent();
					retVal = true;
				}
			}
				
			return (retVal);
		}
	}
}
