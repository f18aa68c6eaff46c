/*
 * Keeps the console output and the five recent script filenames for a script handler view, raising
 * change notifications so bindings refresh. Console writes go through AddLineConsole or
 * AddConsole, which edit ConsoleLines and then rebuild ConsoleText from it, so the two stay in
 * step. The recent-file slots are read from SettingsES0003 by LoadRegistry at construction, and
 * SaveRegistry shifts them down by one before reloading them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MELLATRA.Common;
using MELLATRA.Util;
using MELLATRA.Properties;

namespace MELLATRA.Models
{
    public class ScriptHandlerModel : ViewModelBase
    {
        private ObservableCollection<string> _recentFiles;
        private ObservableCollection<string> _consoleLines;
        private string _consoleText;
        private string _scriptFilename;
        private string _scriptFileName1;
        private string _scriptFileName2;
        private string _scriptFileName3;
        private string _scriptFileName4;
        private string _scriptFileName5;
        private bool _isRunning;
        private bool _hasTraces;

        public ScriptHandlerModel()
        {
            _consoleLines = new ObservableCollection<string>();
            _consoleText = "";
            _scriptFilename = "";
            _recentFiles = new ObservableCollection<string>();
            // Runs after the collections exist; it assigns through the property setters, so each
            // loaded slot raises its own notifications.
            LoadRegistry();
        }

        public string ConsoleText
        {
            get { return _consoleText; }
            set
            {
                // Equal values return early so no redundant change notification is raised; every
                // setter in this class follows the same pattern.
                if (_consoleText == value) return;
                _consoleText = value;
                RaisePropertyChanged("ConsoleText");
            }
        }

        public ObservableCollection<string> ConsoleLines
        {
            get { return _consoleLines; }
            set
            {
                // Compares references, so assigning the same collection instance does nothing,
                // while a different instance with equal contents still notifies.
                if (_consoleLines == value) return;
                _consoleLines = value;
                RaisePropertyChanged("ConsoleLines");
            }
        }

        public string ScriptFilename
        {
            get { return _scriptFilename; }
            set
            {
                if (_scriptFilename == value) return;
                _scriptFilename = value;
                RaisePropertyChanged("ScriptFilename");
            }
        }

        public ObservableCollection<string> RecentFiles
        {
            get { return _recentFiles; }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning == value) return;
                _isRunning = value;
                RaisePropertyChanged("IsRunning");
            }
        }

        public bool HasTraces
        {
            get { return _hasTraces; }
            set
            {
                if (_hasTraces == value) return;
                _hasTraces = value;
                RaisePropertyChanged("HasTraces");
            }
        }

        public string ScriptFileName1
        {
            get { return _scriptFileName1; }
            set
            {
                if (_scriptFileName1 == value) return;
                _scriptFileName1 = value;
                RaisePropertyChanged("ScriptFileName1");
                // The visibility property has no setter, so the filename setter announces it too,
                // letting a binding hide a slot once its name is null or empty.
                RaisePropertyChanged("IsScriptFilename1Visible");
            }
        }

        public string ScriptFileName2
        {
            get { return _scriptFileName2; }
            set
            {
                if (_scriptFileName2 == value) return;
                _scriptFileName2 = value;
                RaisePropertyChanged("ScriptFileName2");
                RaisePropertyChanged("IsScriptFilename2Visible");
            }
        }

        public string ScriptFileName3
        {
            get { return _scriptFileName3; }
            set
            {
                if (_scriptFileName3 == value) return;
                _scriptFileName3 = value;
                RaisePropertyChanged("ScriptFileName3");
                RaisePropertyChanged("IsScriptFilename3Visible");
            }
        }

        public string ScriptFileName4
        {
            get { return _scriptFileName4; }
            set
            {
                if (_scriptFileName4 == value) return;
                _scriptFileName4 = value;
                RaisePropertyChanged("ScriptFileName4");
                RaisePropertyChanged("IsScriptFilename4Visible");
            }
        }

        public string ScriptFileName5
        {
            get { return _scriptFileName5; }
            set
            {
                if (_scriptFileName5 == value) return;
                _scriptFileName5 = value;
                RaisePropertyChanged("ScriptFileName5");
                RaisePropertyChanged("IsScriptFilename5Visible");
            }
        }
        public bool IsScriptFilename1Visible { get { return !string.IsNullOrEmpty(ScriptFileName1); } }

        public bool IsScriptFilename2Visible { get { return !string.IsNullOrEmpty(ScriptFileName2); } }

        public bool IsScriptFilename3Visible { get { return !string.IsNullOrEmpty(ScriptFileName3); } }

        public bool IsScriptFilename4Visible { get { return !string.IsNullOrEmpty(ScriptFileName4); } }

        public bool IsScriptFilename5Visible { get { return !string.IsNullOrEmpty(ScriptFileName5); } }


        public void Clear()
        {
            // Both are reset so the text does not keep lines that ConsoleLines no longer holds.
            ConsoleLines.Clear();
            ConsoleText = "";
        }

        public void AddLineConsole(string line)
        {
            ConsoleLines.Add(line);

            var nbLins = ConsoleLines.Count;
            // The check runs after the add, so once the count reaches the cap the oldest line is
            // dropped; with a cap of 100, adding the hundredth line leaves 99.
            if (nbLins >= ES0003Constants.SCRIPTHANDLER_DISPLAY_MAXNLINES) ConsoleLines.RemoveAt(0);
            ConsoleText = GetConsoleText();
          
        }

        public void AddConsole(string text)
        {
            // Appends the text to the last line instead of starting a new one, so partial output
            // joins the current line; with no lines yet, the text becomes the first line.
            var nbLins = ConsoleLines.Count();
            if (nbLins > 0) ConsoleLines[nbLins - 1] = ConsoleLines[nbLins - 1] + text;
            else ConsoleLines.Add(text);
            ConsoleText = GetConsoleText();
        }

        private string GetConsoleText()
        {
            // Every line, including the last, is followed by a newline, so lines A and B give A,
            // newline, B, newline, and an empty collection gives an empty string; the text is
            // rebuilt in full on each call.
            var text = "";
            foreach (string line in ConsoleLines)
            {
                text += line + "\n";
            }
            return text;
        }

        public void LoadRegistry()
        {
            // Copies all five stored names into the slot properties; a value equal to the current
            // one raises nothing because of the setter checks.
            ScriptFileName1 = SettingsES0003.Default.ScriptFilename1;
            ScriptFileName2 = SettingsES0003.Default.ScriptFilename2;
            ScriptFileName3 = SettingsES0003.Default.ScriptFilename3;
            ScriptFileName4 = SettingsES0003.Default.ScriptFilename4;
            ScriptFileName5 = SettingsES0003.Default.ScriptFilename5;
        }

        public void SaveRegistry(string filename)
        {
            // Shifts the list down one slot with the new name first: slots A, B, C, D, E and
            // filename F become F, A, B, C, D, and E is dropped. A name already in the list is not
            // removed, so it can fill two slots.
            SettingsES0003.Default.ScriptFilename1 = filename;
            SettingsES0003.Default.ScriptFilename2 = ScriptFileName1;
            SettingsES0003.Default.ScriptFilename3 = ScriptFileName2;
            SettingsES0003.Default.ScriptFilename4 = ScriptFileName3;
            SettingsES0003.Default.ScriptFilename5 = ScriptFileName4;
            // Reloads the slot properties from the settings just written, so the bound slots show
            // the new order.
            LoadRegistry();
        }

    }
}
