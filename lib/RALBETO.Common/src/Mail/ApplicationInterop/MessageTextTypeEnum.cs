namespace RALBETO.Common.Mail.ApplicationInterop
{
    /// <summary>
    /// Format of a message's text, as handed to the mail program.
    /// </summary>
    public enum MessageTextTypeEnum
    {
        PlainText = 0,
        Html = 1
    }
}
