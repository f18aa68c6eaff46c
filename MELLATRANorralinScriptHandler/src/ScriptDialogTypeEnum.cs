/*
 * Dialog kinds a script can request, each with a fixed numeric code.
 */
namespace MELLATRA.NorralinScriptHandler
{
    public enum ScriptDialogTypeEnum
    {
        DIALOG = 0x08,
        DIALOGYESNO = 0x0057,
        DIALOGENTRY = 0x0058
    };
}
