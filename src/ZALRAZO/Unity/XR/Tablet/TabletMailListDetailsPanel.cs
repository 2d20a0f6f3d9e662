/*
 * Opens a mail document in a scroll panel. It shows itself and asks DocumentsTemplates to show the
 * document's template, hiding again if that fails. Otherwise it lets the document attach to the
 * template and sets the ScrollRect content to the MailTemplate. Init runs once and leaves the
 * panel inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletMailListDetailsPanel : UIPanel
    {
        [SerializeField, Validator.Required]
        private DocumentsTemplates _templates;
        [SerializeField, Validator.Required]
        private ScrollRect _scrollRect;

        public override void Init(IApplication parentApplication)
        {
            if (!_data.initDone)
            {
                base.Init(parentApplication);

                _templates.Init();

                gameObject.SetActive(false);
            }
        }

        public void OpenDocument(IDocument document)
        {
            Show();

            if (!DocumentsTemplates.ShowTemplate(document.templateName))
            {
                Hide();
            }
            else
            {
                document.AttatchTemplate();

                // The scrolled content is the MailTemplate found by type, not the template looked
                // up by the document's name.
                var template = DocumentsTemplates.GetTemplateOfType<MailTemplate>();

                _scrollRect.content = template.transform as RectTransform;
            }               
        }
    }
}
