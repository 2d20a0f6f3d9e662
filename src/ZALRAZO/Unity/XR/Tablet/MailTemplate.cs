using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Validator;

    /// <summary>
    /// Template that shows one mail: title, sender, recipient, date and content.
    /// </summary>
    public class MailTemplate : DocTemplate
    {
        [Required]
        public TabletMailApplication tabletMailApplication;

        [Required]
        public Text titleText;
        [Required]
        public Text senderText;
        [Optional]
        public Text toText;
        [Optional]
        public Text dateText;
        [Required]
        public Text contentText;

        public MailData mailData { get; private set; }

        /// <summary>
        /// The mail application is not a document container: documents open through it with
        /// tabletMailApplication.OpenDocument.
        /// </summary>
        public override IDocumentContainerApplication targetApplication
        {
            get { return tabletMailApplication as IDocumentContainerApplication; }
        }

        /// <summary>
        /// Expects the MailData to show as its first argument; returns false otherwise.
        /// </summary>
        public override bool Refresh(params object[] arguments)
        {
            if (arguments == null || arguments.Length < 1 || !(arguments[0] is MailData))
                return false;

            mailData = (MailData)arguments[0];

            titleText.text = mailData.title;
            senderText.text = MailData.GetFormattedMail(mailData.sender ?? string.Empty);
            if (toText != null)
                toText.text = mailData.to;
            if (dateText != null)
                dateText.text = mailData.date.ToString("d MMM yyyy HH:mm", CultureInfo.CreateSpecificCulture("fr-FR"));
            contentText.text = mailData.content;

            return true;
        }
    }
}
