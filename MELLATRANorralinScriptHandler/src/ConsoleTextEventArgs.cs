/*
 * Carries one piece of console text and a flag that ScriptHandler sets to false when the text ends
 * in backslash c.
 */
using System;


namespace MELLATRA.NorralinScriptHandler
{
    public class ConsoleTextEventArgs : EventArgs
    {
        public string Text { get; private set; }
        public bool IsNewLine { get; private set; }

        public ConsoleTextEventArgs(string text, bool isNewLine)
        {
            Text = text;
            IsNewLine = isNewLine;
        }
    }
}
