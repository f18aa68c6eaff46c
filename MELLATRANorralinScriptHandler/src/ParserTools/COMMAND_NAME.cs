/*
 * Supplies the keys that ScriptParserTables uses for the declaration, else, elseif and endif
 * entries. Each value must equal the name literal it is paired with there.
 */
using MELLATRA.NorralinScriptHandler.Models;

namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    // Constants for indexing into the list of commands
    public class COMMAND_NAME
    {
        public static string CONST = "const";
        public static string BUFFER = "buffer";
        public static string WORD = "word";
        public static string SCRIPT_ENDIF = "endif";
        public static string SCRIPT_ELSEIF = "elseif";
        public static string SCRIPT_ELSE = "else";
    }
}
