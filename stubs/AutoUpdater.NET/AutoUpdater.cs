// Stands in for AutoUpdater.NET (namespace AutoUpdaterDotNET). It reads no update feed and makes no
// network call: every check reports that no update is available.
namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>
    /// The update check.
    /// </summary>
    public static class AutoUpdater
    {
        public static bool RunUpdateAsAdmin = true;

        /// <summary>
        /// Raised when a check is done, with its result.
        /// </summary>
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Checks for an update: none is ever found.
        /// </summary>
        public static void Start(string appCast)
        {
            CheckForUpdateEvent?.Invoke(new UpdateInfoEventArgs { IsUpdateAvailable = false });
        }

        /// <summary>
        /// Shows the form that installs a found update: there is none, so nothing is shown.
        /// </summary>
        public static void ShowUpdateForm()
        {
        }
    }

    /// <summary>
    /// The result of an update check.
    /// </summary>
    public class UpdateInfoEventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public string CurrentVersion { get; set; }
    }
}
