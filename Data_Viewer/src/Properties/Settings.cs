/*
 * Exposes the user-scoped settings as typed properties over ApplicationSettingsBase's string-keyed
 * indexer. Each getter casts the stored object to the declared type, and each setter writes it
 * back under the same key. The process shares one synchronized instance, Default, and changes stay
 * in memory until Save is called on it. Because each key equals its property name, other code can
 * also reach a setting through the indexer by name, as long as the name and type match.
 */
namespace Data_Viewer.Properties {
    
    /// <summary>
    /// The user settings of the program. Each falls back to its default value when no user
    /// configuration holds it.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a wrapper whose access is serialized across threads; it is created
        /// once, when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// A user-scoped setting can be changed and saved for each Windows user; when no saved
        /// value exists, the DefaultSettingValue string is converted to bool, so consent starts out
        /// false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorReportingConsent {
            get {
                // The cast unboxes the stored object, so a value of another type written through
                // the indexer under this key would make this getter throw InvalidCastException.
                return ((bool)(this["ErrorReportingConsent"]));
            }
            set {
                this["ErrorReportingConsent"] = value;
            }
        }
        
        /// <summary>
        /// Stored as text and never checked by the setter; the text becomes a colour only when a
        /// reader parses it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultColor {
            get {
                return ((string)(this["DefaultColor"]));
            }
            set {
                this["DefaultColor"] = value;
            }
        }
        
        /// <summary>
        /// An int setting that reads 0 until a value is saved; the getter unboxes it to int, so a
        /// stored value of another numeric type would fail the cast.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SQLEditorVisiblePanel {
            get {
                return ((int)(this["SQLEditorVisiblePanel"]));
            }
            set {
                this["SQLEditorVisiblePanel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSampleStandardDeviation {
            get {
                return ((bool)(this["UseSampleStandardDeviation"]));
            }
            set {
                this["UseSampleStandardDeviation"] = value;
            }
        }
        
        /// <summary>
        /// This is the only setting in the class whose default is True, so row IDs are shown for a
        /// user who has no saved value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowRowID {
            get {
                return ((bool)(this["ShowRowID"]));
            }
            set {
                this["ShowRowID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ApplyDateFormatsByDefault {
            get {
                return ((bool)(this["ApplyDateFormatsByDefault"]));
            }
            set {
                this["ApplyDateFormatsByDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DynamicDataLoading {
            get {
                return ((bool)(this["DynamicDataLoading"]));
            }
            set {
                this["DynamicDataLoading"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoShowProjectExplorer {
            get {
                return ((bool)(this["AutoShowProjectExplorer"]));
            }
            set {
                this["AutoShowProjectExplorer"] = value;
            }
        }
        
        /// <summary>
        /// TitleTextFull and TitleTextShort are stored independently, and this class does not tie
        /// them together, so any combination of the two can be saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TitleTextFull {
            get {
                return ((bool)(this["TitleTextFull"]));
            }
            set {
                this["TitleTextFull"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TitleTextShort {
            get {
                return ((bool)(this["TitleTextShort"]));
            }
            set {
                this["TitleTextShort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScrollToVariableOnSelect {
            get {
                return ((bool)(this["ScrollToVariableOnSelect"]));
            }
            set {
                this["ScrollToVariableOnSelect"] = value;
            }
        }
        
        /// <summary>
        /// Like the other bool settings apart from ShowRowID, this one reads False until a value is
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DistinctCountColumn {
            get {
                return ((bool)(this["DistinctCountColumn"]));
            }
            set {
                this["DistinctCountColumn"] = value;
            }
        }
    }
}
