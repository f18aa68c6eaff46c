/*
 * Error kinds the script parser can report, covering labels, commands, numeric values, parameter
 * counts and parameters, the IF, ELSE, ELSEIF, ENDIF, WHILE and ENDWHILE commands, and general
 * parse failures.
 */
namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    public enum ScriptErrorTypeEnum
    {
        WRONG_LABEL,
        DUPLICATE_LABEL,
        WRONG_COMMAND,
        WRONG_NUMERIC_VALUE,
        UNKNOWN_EXCEED_NUM_PARAMS,
        EXCEDEED_MAX_NUM_PARAMS,
        FAILED_MIN_NUM_PARAMS,
        WRONG_PARAM,
        FAILED_TO_PROCESS_PARAM,
        PARAM_NOT_FOUND,
        WRONG_IF_COMMAND,
        WRONG_WHILE_COMMAND,
        WRONG_ENDIF_COMMAND,
        WRONG_ELSE_COMMAND,
        WRONG_ELSEIF_COMMAND,
        WRONG_ENDWHILE_COMMAND,
        ERROR_PARSING
    };
}
