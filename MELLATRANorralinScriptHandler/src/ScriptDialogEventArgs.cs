/*
 * Holds the two payloads of the script dialog handshake: ScriptDialogEventArgs asks the user
 * interface to show a dialog of a given type with its message and starting input, and
 * ScriptDialogResponseEventArgs returns the typed text and whether Yes was clicked to
 * DialogResponseHandler.
 */
using System;


namespace MELLATRA.NorralinScriptHandler
{
    public class ScriptDialogEventArgs : EventArgs
    {
        public ScriptDialogTypeEnum Type { get; private set; }
        public string Text { get; private set; }
        public string InputText { get; private set; }

        public ScriptDialogEventArgs(ScriptDialogTypeEnum type, string text, string inputText)
        {
            Type        = type;
            Text        = text;
            InputText   = inputText;
        }
    }

    public class ScriptDialogResponseEventArgs : EventArgs
    {
        public string Text { get; private set; }
        public bool YesClicked { get; private set; }

        public ScriptDialogResponseEventArgs(string text, bool yesClicked)
        {
            Text        = text;
            YesClicked  = yesClicked;
        }
    }
}
