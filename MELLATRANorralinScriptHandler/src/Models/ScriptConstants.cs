/*
 * Holds shared numeric limits for parsing, plus the QUOTE, COMMENT, EOL, UNALLOCATED and
 * BAD_COMMAND values. They are plain static fields, not const or readonly, so any code can
 * reassign them while running.
 */
namespace MELLATRA.NorralinScriptHandler.Models
{
    public class ScriptConstants
    {
        public static int BAD_COMMAND  = 100;
        public static int ERROR_STRING_LEN = 500;    
        public static int MAX_LINE_LEN = 1024;
        public static int MAX_STRING_LEN = 64;       
        public static int MAX_LABEL_LEN = 32;       
        public static int MAX_COMMAND_LEN = 16;    
        public static int MAX_PARAMS = 1000;    
        public static int MAX_PARAM_PAIRS = 500;   
        public static int MAX_LOCATION_TO_STORE_INDEX = 4095;  
        public static int QUOTE = 34;    
        public static int COMMENT = 59; 
        public static int EOL = 0;  
        public static int UNALLOCATED = 0;
    }
}
