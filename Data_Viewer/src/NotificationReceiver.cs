namespace Data_Viewer
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using NotificationsService;

    public static class NotificationReceiver
    {
        /// <summary>
        /// Checks for new notifications in the background, and calls OnFinish when the check has completed.
        /// </summary>
        /// <param name="OnFinish">Method to be run when the check is complete. Argument will contain any notifications.</param>
        public static void CheckAsync(Action<NotificationData[]> OnFinish)
        {
            // Stays empty if the background task faults, since the continuation runs whatever the
            // task's outcome.
            NotificationData[] data = new NotificationData[0];

            Task.Factory.StartNew(() =>
            {
                data = Check();
            }).ContinueWith((Task) =>
            {
                // This normally runs on a thread-pool thread, not the UI thread.
                OnFinish(data);
            });
        }

        /// <summary>
        /// Checks for new notifications, and returns any found.
        /// </summary>
        public static NotificationData[] Check()
        {
            try
            {
                // Create a WCF client for the service
                NotificationsClient client = new NotificationsClient();

                // Check for notifications
                NotificationData[] data = client.GetNotifications(App.Version.ToString());

                // A null reply makes ToArray throw, which the catch turns into an empty array.
                return data.ToArray();
            }
            catch (Exception e)
            {
                App.WriteToLog("Unable to check for notifications: " + e.Message);

                return new NotificationData[0];
            }
        }
    }
}
