namespace VelroLor.Edm.ViewModel.Dialogs
{
    /// <summary>
    /// Which buttons the message dialog shows: Close; Yes and No; Close and Report.
    /// </summary>
    public enum SkMessageDialogStyle
    {
        Information,
        Question,
        Report
    }

    /// <summary>
    /// The button the message dialog was closed with.
    /// </summary>
    public enum SkMessageDialogResult
    {
        Affirmative,
        Negative,
        Report
    }
}
