namespace Data_Viewer.NotificationsService {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="NotificationData", Namespace="http://schemas.datacontract.org/2004/07/EvteVex.ClinViewer")]
    [System.SerializableAttribute()]
    public class NotificationData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BackgroundColorField;
        
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DescriptionFontSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long DurationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> ExpiryDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FromVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] ImageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double ImageSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TitleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ToVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string URLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ValidClientAddressesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double WidthField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BackgroundColor {
            get {
                return this.BackgroundColorField;
            }
            set {
                if ((this.BackgroundColorField.Equals(value) != true)) {
                    this.BackgroundColorField = value;
                    this.RaisePropertyChanged("BackgroundColor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DescriptionFontSize {
            get {
                return this.DescriptionFontSizeField;
            }
            set {
                if ((this.DescriptionFontSizeField.Equals(value) != true)) {
                    this.DescriptionFontSizeField = value;
                    this.RaisePropertyChanged("DescriptionFontSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Duration {
            get {
                return this.DurationField;
            }
            set {
                if ((this.DurationField.Equals(value) != true)) {
                    this.DurationField = value;
                    this.RaisePropertyChanged("Duration");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> ExpiryDate {
            get {
                return this.ExpiryDateField;
            }
            set {
                if ((this.ExpiryDateField.Equals(value) != true)) {
                    this.ExpiryDateField = value;
                    this.RaisePropertyChanged("ExpiryDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FromVersion {
            get {
                return this.FromVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.FromVersionField, value) != true)) {
                    this.FromVersionField = value;
                    this.RaisePropertyChanged("FromVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Image {
            get {
                return this.ImageField;
            }
            set {
                if ((object.ReferenceEquals(this.ImageField, value) != true)) {
                    this.ImageField = value;
                    this.RaisePropertyChanged("Image");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ImageSize {
            get {
                return this.ImageSizeField;
            }
            set {
                if ((this.ImageSizeField.Equals(value) != true)) {
                    this.ImageSizeField = value;
                    this.RaisePropertyChanged("ImageSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title {
            get {
                return this.TitleField;
            }
            set {
                if ((object.ReferenceEquals(this.TitleField, value) != true)) {
                    this.TitleField = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ToVersion {
            get {
                return this.ToVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.ToVersionField, value) != true)) {
                    this.ToVersionField = value;
                    this.RaisePropertyChanged("ToVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string URL {
            get {
                return this.URLField;
            }
            set {
                if ((object.ReferenceEquals(this.URLField, value) != true)) {
                    this.URLField = value;
                    this.RaisePropertyChanged("URL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ValidClientAddresses {
            get {
                return this.ValidClientAddressesField;
            }
            set {
                if ((object.ReferenceEquals(this.ValidClientAddressesField, value) != true)) {
                    this.ValidClientAddressesField = value;
                    this.RaisePropertyChanged("ValidClientAddresses");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Width {
            get {
                return this.WidthField;
            }
            set {
                if ((this.WidthField.Equals(value) != true)) {
                    this.WidthField = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NotificationsClient : System.ServiceModel.ClientBase<INotifications>, INotifications {
        
        public NotificationsClient() {
        }
        
        public NotificationsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NotificationsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NotificationsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NotificationsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public NotificationData[] GetNotifications(string ClientVersion) {
            return base.Channel.GetNotifications(ClientVersion);
        }
        
        public System.Threading.Tasks.Task<NotificationData[]> GetNotificationsAsync(string ClientVersion) {
            return base.Channel.GetNotificationsAsync(ClientVersion);
        }
        
        public NotificationData[] GetAllNotifications(string Key) {
            return base.Channel.GetAllNotifications(Key);
        }
        
        public System.Threading.Tasks.Task<NotificationData[]> GetAllNotificationsAsync(string Key) {
            return base.Channel.GetAllNotificationsAsync(Key);
        }
        
        public long AddNotification(NotificationData Notification, string Key) {
            return base.Channel.AddNotification(Notification, Key);
        }
        
        public System.Threading.Tasks.Task<long> AddNotificationAsync(NotificationData Notification, string Key) {
            return base.Channel.AddNotificationAsync(Notification, Key);
        }
        
        public void EditNotification(NotificationData Notification, string Key) {
            base.Channel.EditNotification(Notification, Key);
        }
        
        public System.Threading.Tasks.Task EditNotificationAsync(NotificationData Notification, string Key) {
            return base.Channel.EditNotificationAsync(Notification, Key);
        }
        
        public void DeleteNotification(long ID, string Key) {
            base.Channel.DeleteNotification(ID, Key);
        }
        
        public System.Threading.Tasks.Task DeleteNotificationAsync(long ID, string Key) {
            return base.Channel.DeleteNotificationAsync(ID, Key);
        }
    }
}
