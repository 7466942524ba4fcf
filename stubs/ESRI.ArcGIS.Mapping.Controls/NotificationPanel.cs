// Stand-in for the mapping framework's notification panel: the notifications (such as extensions that failed to load)
// collected while the app runs, shown in a window. A user may opt out of being shown them.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Controls;

    public class NotificationPanel : ContentControl
    {
        private static NotificationPanel instance;

        public static NotificationPanel Instance
        {
            get { return instance ?? (instance = new NotificationPanel()); }
        }

        public ObservableCollection<Notification> Notifications { get; } = new ObservableCollection<Notification>();

        public bool OptedOutOfNotification { get; set; }

        public event EventHandler NotificationsUpdated;

        public void Initialize()
        {
            Content = Notifications;
        }

        public void AddNotification(string header, string message, string details, MessageType type)
        {
            Notifications.Add(new Notification { Header = header, Message = message, Details = details, Type = type });
            EventHandler handler = NotificationsUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
