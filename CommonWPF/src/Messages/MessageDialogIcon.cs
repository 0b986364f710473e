namespace CommonWPF.Views.Messages
{
    /// <summary>
    /// System icons a MessageDialog can show beside its text.
    /// </summary>
    public enum MessageDialogIcon
    {
        Question
    }
}
