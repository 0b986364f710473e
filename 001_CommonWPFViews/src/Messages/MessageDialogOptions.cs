namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// Button sets of a MessageDialog, used when no buttons are given.
    /// </summary>
    public enum MessageDialogOptions
    {
        YesNo
    }
}
