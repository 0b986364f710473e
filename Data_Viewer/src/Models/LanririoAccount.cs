/*
 * Holds the signed-in account as bindable properties: every setter stores its value and then
 * raises PropertyChanged with the property's name, so bound views refresh on each assignment, even
 * when the new value equals the old one. No setter checks its input, and null strings are stored
 * as given.
 */
using System;
using System.ComponentModel;

namespace Data_Viewer.Models
{
    /// <summary>
    /// The signed-in account and its product key. PremiumExpiration stays DateTime.MinValue (not
    /// premium) until the licence check sets it.
    /// </summary>
    public class LanririoAccount : INotifyPropertyChanged
    {
        private bool _isSignedIn;
        private string _email;
        private string _fullName;
        private string _productKey;
        private string _productKeyAccountType;
        private string _productKeyCompany;
        private DateTime _premiumExpiration = DateTime.MinValue;

        public bool IsSignedIn
        {
            get { return _isSignedIn; }
            // The event is raised after the field is stored, so a handler that reads IsSignedIn in
            // response already sees the new value.
            set { _isSignedIn = value; OnPropertyChanged("IsSignedIn"); }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged("Email"); }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; OnPropertyChanged("FullName"); }
        }

        public string ProductKey
        {
            get { return _productKey; }
            set { _productKey = value; OnPropertyChanged("ProductKey"); }
        }

        public string ProductKeyAccountType
        {
            get { return _productKeyAccountType; }
            set { _productKeyAccountType = value; OnPropertyChanged("ProductKeyAccountType"); }
        }

        public string ProductKeyCompany
        {
            get { return _productKeyCompany; }
            set { _productKeyCompany = value; OnPropertyChanged("ProductKeyCompany"); }
        }

        public DateTime PremiumExpiration
        {
            get { return _premiumExpiration; }
            set { _premiumExpiration = value; OnPropertyChanged("PremiumExpiration"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match a property name exactly, because bindings find the property
        /// by that name; a misspelt name raises an event that no binding acts on.
        /// </summary>
        protected void OnPropertyChanged(string PropName)
        {
            // With no subscriber the event field is null, and invoking it without this check would
            // throw NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
