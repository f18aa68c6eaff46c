/*
 * Holds one parser error: the offending line's text, its number, its position within the line and
 * the error kind.
 */
using System;

namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    public class ScriptError
    {
        /// <summary>
        /// line that caused the error
        /// </summary>
        public string Line { get; set; }
        public int LineNumber { get; set; }
        public int LinePosition {get; set;}
        public ScriptErrorTypeEnum Type { get; set; }
    }
}
