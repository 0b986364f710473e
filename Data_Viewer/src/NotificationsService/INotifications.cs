namespace Data_Viewer.NotificationsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NotificationsService.INotifications")]
    public interface INotifications {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/GetNotifications", ReplyAction="http://tempuri.org/INotifications/GetNotificationsResponse")]
        Data_Viewer.NotificationsService.NotificationData[] GetNotifications(string ClientVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/GetNotifications", ReplyAction="http://tempuri.org/INotifications/GetNotificationsResponse")]
        System.Threading.Tasks.Task<Data_Viewer.NotificationsService.NotificationData[]> GetNotificationsAsync(string ClientVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/GetAllNotifications", ReplyAction="http://tempuri.org/INotifications/GetAllNotificationsResponse")]
        Data_Viewer.NotificationsService.NotificationData[] GetAllNotifications(string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/GetAllNotifications", ReplyAction="http://tempuri.org/INotifications/GetAllNotificationsResponse")]
        System.Threading.Tasks.Task<Data_Viewer.NotificationsService.NotificationData[]> GetAllNotificationsAsync(string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/AddNotification", ReplyAction="http://tempuri.org/INotifications/AddNotificationResponse")]
        long AddNotification(Data_Viewer.NotificationsService.NotificationData Notification, string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/AddNotification", ReplyAction="http://tempuri.org/INotifications/AddNotificationResponse")]
        System.Threading.Tasks.Task<long> AddNotificationAsync(Data_Viewer.NotificationsService.NotificationData Notification, string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/EditNotification", ReplyAction="http://tempuri.org/INotifications/EditNotificationResponse")]
        void EditNotification(Data_Viewer.NotificationsService.NotificationData Notification, string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/EditNotification", ReplyAction="http://tempuri.org/INotifications/EditNotificationResponse")]
        System.Threading.Tasks.Task EditNotificationAsync(Data_Viewer.NotificationsService.NotificationData Notification, string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/DeleteNotification", ReplyAction="http://tempuri.org/INotifications/DeleteNotificationResponse")]
        void DeleteNotification(long ID, string Key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotifications/DeleteNotification", ReplyAction="http://tempuri.org/INotifications/DeleteNotificationResponse")]
        System.Threading.Tasks.Task DeleteNotificationAsync(long ID, string Key);
    }
}
