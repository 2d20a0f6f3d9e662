using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Holds the document templates (DocTemplate children) of a documents panel. The templates of
    /// every initialised holder are registered in one shared list, so a document finds its
    /// template by name or type without knowing which panel holds it.
    /// </summary>
    public class DocumentsTemplates : MonoBehaviour
    {
        private static readonly List<DocTemplate> _registered = new List<DocTemplate>();

        private DocTemplate[] _templates = new DocTemplate[0];

        /// <summary>
        /// Registers the templates found under this object, inactive ones included, and hides them.
        /// </summary>
        public void Init()
        {
            _registered.RemoveAll(t => t == null);

            _templates = GetComponentsInChildren<DocTemplate>(true);
            for (int i = 0; i < _templates.Length; i++)
            {
                if (!_registered.Contains(_templates[i]))
                    _registered.Add(_templates[i]);
            }

            HideAll();
        }

        public void HideAll()
        {
            for (int i = 0; i < _templates.Length; i++)
            {
                if (_templates[i] != null)
                    _templates[i].HideTemplate();
            }
        }

        /// <summary>
        /// Shows the template of that name and hides the other templates of its holder. Returns
        /// false when no registered template has that name.
        /// </summary>
        public static bool ShowTemplate(string templateName)
        {
            DocTemplate template = GetTemplate(templateName);
            if (template == null)
                return false;

            DocumentsTemplates holder = template.GetComponentInParent<DocumentsTemplates>(true);
            if (holder != null)
                holder.HideAll();

            template.gameObject.SetActive(true);
            return true;
        }

        /// <summary>
        /// The registered template whose templateName (or, failing that, class name) is the given
        /// name; null when there is none.
        /// </summary>
        public static DocTemplate GetTemplate(string templateName)
        {
            _registered.RemoveAll(t => t == null);

            for (int i = 0; i < _registered.Count; i++)
                if (_registered[i].templateName == templateName)
                    return _registered[i];

            for (int i = 0; i < _registered.Count; i++)
                if (_registered[i].GetType().Name == templateName)
                    return _registered[i];

            return null;
        }

        /// <summary>
        /// The first registered template of type T; null when there is none.
        /// </summary>
        public static T GetTemplateOfType<T>() where T : DocTemplate
        {
            _registered.RemoveAll(t => t == null);

            for (int i = 0; i < _registered.Count; i++)
                if (_registered[i] is T)
                    return (T)_registered[i];

            return null;
        }
    }
}
