namespace VelroLor.Edm.Message
{
    /// <summary>
    /// One step of the start-up chain; each handler sends the message for the next step.
    /// </summary>
    public class AppInitMessages
    {
        public enum Actions
        {
            CheckIfAlreadyRunning,
            CheckForUpdates,
            LoadAllData,
            InitializePages
        }

        public AppInitMessages(Actions action)
        {
            Action = action;
        }

        public Actions Action { get; private set; }
    }
}
