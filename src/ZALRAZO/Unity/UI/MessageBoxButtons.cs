namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// The buttons a message box shows.
    /// </summary>
    public enum MessageBoxButtons
    {
        None,
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        RetryCancel,
        AbortRetryIgnore,
        Close,
        ok = OK,
    }

    /// <summary>
    /// The button a message box was closed with.
    /// </summary>
    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        Close,
    }

    public delegate void MessageBoxEvent(DialogResult result);
}
