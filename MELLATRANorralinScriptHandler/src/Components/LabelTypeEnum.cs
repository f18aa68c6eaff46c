/*
 * Label kinds; TLabel.ToString picks its line layout from these values.
 */
namespace MELLATRA.NorralinScriptHandler.Components
{
    public enum LabelTypeEnum
    {
        COMMAND,
        CONST,
        WORD,
        BUFFER,
        NO_LABEL,
        BIT,
    };
}
