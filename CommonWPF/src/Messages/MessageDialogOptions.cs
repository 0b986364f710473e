namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// Button sets of a MessageDialog; the caller passes the set's buttons as well.
    /// </summary>
    public enum MessageDialogOptions
    {
        YesNo
    }
}
