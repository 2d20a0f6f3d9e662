/*
 * A tablet document wrapping one MailData. It reports type "mail" with no default action and
 * fetches the MailTemplate on first need. Each attach refreshes that template with the document's
 * mail. ForceOpen goes through the template's mail application, so Load or AttatchTemplate must
 * have fetched the template first.
 */
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class MailDocument : Document
    {
        [SerializeField]
        private string          _documentName = "Mail";

        private MailTemplate    _template;
        public MailData         mailData;

        public override string documentName
        {
            get
            {
                return _documentName;
            }
        }

        public override string type
        {
            get
            {
                return "mail";
            }
        }

        public override Document.DocumentAction baseAction
        {
            get
            {
                return DocumentAction.none;
            }
        }

        public override string templateName
        {
            get
            {
                return "MailTemplate";
            }
        }

        public override Document.DocumentAction AttatchTemplate()
        {
            if (_template == null)
            {
                _template = DocumentsTemplates.GetTemplateOfType<MailTemplate>();
            }

            // Refreshed on every attach, even when the template was already fetched.
            _template.Refresh(mailData);

            return baseAction;
        }

        public override void Load(object activity)
        {
            if(_template == null)
            {
                _template = DocumentsTemplates.GetTemplateOfType<MailTemplate>();
            }
        }

        public override void ForceOpen()
        {
            _template.tabletMailApplication.OpenDocument(this);
        }
    }
}
