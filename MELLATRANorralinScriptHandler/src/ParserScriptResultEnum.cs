/*
 * Two-state result reported after a script parse attempt.
 */
namespace MELLATRA.NorralinScriptHandler
{
    public enum ParserScriptResultEnum
    {
        OK,
        FAILED
    }
}
