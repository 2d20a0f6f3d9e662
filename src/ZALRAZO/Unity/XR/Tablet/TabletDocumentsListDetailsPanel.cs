/*
 * Displays a document inside a scrollable tablet panel. OpenDocument shows the panel and asks the
 * static DocumentsTemplates to display the document's template. If no template can be shown, the
 * panel hides itself again. Otherwise the ScrollRect is pointed at that template and each scroll
 * bar is switched on or off as the template asks. Hide detaches content from the ScrollRect and
 * calls HideAll on the templates before the base hide.
 */
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletDocumentsListDetailsPanel : UIPanel
    {
        [SerializeField, Validator.Required]
        private DocumentsTemplates _templates;
        [SerializeField, Validator.Required]
        private UITabletScrollBar _verticalScrollBar;
        [SerializeField, Validator.Required]
        private UITabletScrollBar _horizontalScrollBar;
        [SerializeField, Validator.Required]
        private ScrollRect _scrollRect;

        public override void Init(IApplication parentApplication)
        {
            // Once initDone is set, later Init calls do nothing, so templates are not initialised
            // twice.
            if (!_data.initDone)
            {
                base.Init(parentApplication);

                _templates.Init();

                // The panel starts inactive, and the Show call in OpenDocument makes it visible.
                gameObject.SetActive(false);
            }
        }

        public void OpenDocument(IDocument document)
        {            
            // The panel is shown first; when ShowTemplate returns false it is hidden again at
            // once, which also clears the ScrollRect.
            Show();

            if (!DocumentsTemplates.ShowTemplate(document.templateName))
            {
                Hide();
            }
            else
            {
                var template = DocumentsTemplates.GetTemplate(document.templateName);

                template.gameObject.SetActive(true);
                
                document.AttatchTemplate();

                // The ScrollRect scrolls the template's own transform; the as-cast gives null if
                // that transform is not a RectTransform.
                _scrollRect.content = template.transform as RectTransform;
                
                _verticalScrollBar.gameObject.SetActive(template.useVerticalScrollBar);

                _scrollRect.vertical = template.useVerticalScrollBar;

                _scrollRect.horizontal = template.useHorizontalScrollBar;
                
                // An unused bar is unassigned as well as deactivated, so the ScrollRect does not
                // drive a hidden scrollbar.
                if (template.useVerticalScrollBar)
                {
                    _scrollRect.verticalScrollbar = _verticalScrollBar.scrollbar;
                }
                else
                {
                    _scrollRect.verticalScrollbar = null;
                }

                _horizontalScrollBar.gameObject.SetActive(template.useHorizontalScrollBar);

                if (template.useHorizontalScrollBar)
                {
                    _scrollRect.horizontalScrollbar = _horizontalScrollBar.scrollbar;
                }
                else
                {
                    _scrollRect.horizontalScrollbar = null;
                }
            }           
        }

        public override bool Hide(bool useEvent = true)
        {
            // Content and the vertical scrollbar are detached before the templates are hidden.
            _scrollRect.content = null;
            
            _scrollRect.verticalScrollbar = null;

            _templates.HideAll();

            return base.Hide(useEvent);
        }
    }
}
