/*
 * Button choices for a message dialog; the sheet's messages all use OK.
 */
namespace MELLATRA.Tools
{
    public enum MessageDialogButtonEnum
    {
        OK
    }
}
