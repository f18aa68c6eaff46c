/*
 * Keeps one shared, lazily built table that maps each script error kind to a message template,
 * whose {0} placeholder takes the line number. Callers read the table through the static Errors
 * property, which builds it on first access. Constructing an instance also rebuilds it.
 */
using System.Collections.Generic;

namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    public class SCriptErrorTables
    {
        /// <summary>
        /// Static, so every instance and the Errors property share one table; it stays null until
        /// it is first built.
        /// </summary>
        private static Dictionary<ScriptErrorTypeEnum,string> _errors;

        /// <summary>
        /// Replaces the shared dictionary with a new one, so any reference taken earlier from
        /// Errors keeps pointing at the old table.
        /// </summary>
        public SCriptErrorTables()
        {
            InitErrorsTable();
        }

        public static Dictionary<ScriptErrorTypeEnum,string> Errors
        {
            get
            {
                if (_errors == null)
                    InitErrorsTable();
                return _errors;
            }
        }

        /// <summary>
        /// Several kinds map to the same text, so a message alone does not identify its kind;
        /// indexing Errors with a kind not added here throws KeyNotFoundException.
        /// </summary>
        private static void InitErrorsTable()
        {
            _errors = new Dictionary<ScriptErrorTypeEnum, string>();
            _errors[ScriptErrorTypeEnum.WRONG_LABEL]                    = "line {0} - Wrong label";
            _errors[ScriptErrorTypeEnum.DUPLICATE_LABEL]                = "line {0} - Duplicated label ";
            _errors[ScriptErrorTypeEnum.WRONG_COMMAND]                  = "line {0} - Wrong command ";
            _errors[ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE]            = "line {0} - Wrong value ";
            _errors[ScriptErrorTypeEnum.UNKNOWN_EXCEED_NUM_PARAMS]      = "line {0} - Wrong number of parameters";
            _errors[ScriptErrorTypeEnum.EXCEDEED_MAX_NUM_PARAMS]        = "line {0} - Wrong number of parameters";
            _errors[ScriptErrorTypeEnum.FAILED_MIN_NUM_PARAMS]          = "line {0} - Wrong number of parameters";
            _errors[ScriptErrorTypeEnum.WRONG_PARAM]                    = "line {0} - Wrong parameter ";
            _errors[ScriptErrorTypeEnum.FAILED_TO_PROCESS_PARAM]        = "line {0} - Wrong parameter ";
            _errors[ScriptErrorTypeEnum.PARAM_NOT_FOUND]                = "line {0} - Missing parameter " ;
            _errors[ScriptErrorTypeEnum.WRONG_IF_COMMAND]               = "line {0} - Error if command ";
            _errors[ScriptErrorTypeEnum.WRONG_WHILE_COMMAND]            = "line {0} - Error while command ";
            _errors[ScriptErrorTypeEnum.WRONG_ENDIF_COMMAND]            = "line {0} - Error endif command ";
            _errors[ScriptErrorTypeEnum.WRONG_ELSE_COMMAND]             = "line {0} - Error else command ";
            _errors[ScriptErrorTypeEnum.WRONG_ELSEIF_COMMAND]           = "line {0} - Error elseif command ";
            _errors[ScriptErrorTypeEnum.WRONG_ENDWHILE_COMMAND]         = "line {0} - Error endwhile command ";
            _errors[ScriptErrorTypeEnum.ERROR_PARSING]                  = "line {0} - Error parsing ";
        }


    }

}
