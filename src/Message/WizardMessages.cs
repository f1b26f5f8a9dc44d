namespace VelroLor.Edm.Message
{
    /// <summary>
    /// A request from a page to the wizard: move, refresh or enable the buttons, or change the title.
    /// </summary>
    public class WizardMessages
    {
        public enum Actions
        {
            Back,
            Next,
            UpdateBackNext,
            EnableBackNext,
            GotoSummary,
            ChangeTitle
        }

        public WizardMessages(Actions action)
        {
            Action = action;
        }

        public Actions Action { get; private set; }

        /// <summary>
        /// The new window title, for ChangeTitle.
        /// </summary>
        public string Title { get; set; }
    }
}
