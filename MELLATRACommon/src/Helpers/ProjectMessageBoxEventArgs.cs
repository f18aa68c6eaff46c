/*
 * Carries a message box's text, title and error flag; the constructor sets them once and private
 * setters keep them fixed outside.
 */
namespace MELLATRA.Common.Helpers
{
    using System;

    public class ProjectMessageBoxEventArgs : EventArgs
    {
        public string Text { get; private set; }

        public string Title { get; private set; }
        
        public bool IsError { get; private set; }

        public ProjectMessageBoxEventArgs(string text, string title, bool isError)
        {
            Text = text;
            Title = title;
            IsError = isError;
        }
    }
}
