/*
 * Dialog icon; the sheet shows Error or Warning according to the event's IsError flag.
 */
namespace MELLATRA.Tools
{
    public enum MessageDialogIconEnum
    {
        None,
        Warning,
        Error
    }
}
