namespace Data_Viewer.Models
{
    /// <summary>
    /// The contents of settings.json (App.JSONSettingsFilePath), read and written with Newtonsoft.
    /// </summary>
    public class Settings
    {
        public bool ShowSubmitCrashReportPopup { get; set; }
        public string[] SQLModulePaths { get; set; }
        public string[] DataViewsPaths { get; set; }
        public bool IsFreeVersion { get; set; }
        public bool ShowActivatePopup { get; set; }
        public bool ShowPivotPopup { get; set; }
    }
}
