/*
 * Connects the script engine taken from the sheet to a console model and the main window. The
 * engine's trace, status, console and dialog events update Model, and the commands bound in the
 * view pick, run, stop and save scripts. Script dialogs are posted to the context captured at
 * construction, so they open on that thread whichever thread raised the request. The user's answer
 * goes back to the engine through a private event wired to its response handler. The constructor
 * has to run on the thread that owns the window, since InitSync reads
 * SynchronizationContext.Current there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using Microsoft.Win32;

using MELLATRA.NorralinScriptHandler;
using MELLATRA.Common;
using MELLATRA.Common.Helpers;
using MELLATRA.Business;
using MELLATRA.Models;
using MELLATRA.Properties;
using MELLATRA.Tools;
using MELLATRA.UserControls.DialogControl;
using MELLATRA.UserControls.OtherControls;
using MELLATRA.Util;

namespace MELLATRA.Controls
{
   public class ES0003ScriptHandlerController : ViewModelBase
   {
      private MainWindow _window = null;
      private ES0003Sheet _es0003Sheet = null;
      private PE0003Board _boardControl = null;
      private NorralinScriptHandler.ScriptHandler _scriptHandler = null;
      private ScriptHandlerModel _model = null;

      private List<string> _recentScripts = null;

      #region Events

      /// <summary>
      /// Raised with the user's answer to a script dialog. InitComponents subscribes the engine's
      /// DialogResponseHandler, so each answer goes straight back to the engine.
      /// </summary>
      private event EventHandler<ScriptDialogResponseEventArgs> ScriptDialogResponseEvent;

      #endregion

      #region Intra-thread communication members

      /// <summary>
      /// Set in InitSync from the constructing thread. DisplayScriptDialog posts every dialog here,
      /// so it must be non-null by the time the engine asks for one.
      /// </summary>
      private SynchronizationContext synchronizationContext = null;

      #endregion

      #region Constructor

      public ES0003ScriptHandlerController(MainWindow window, ES0003Sheet es0003Sheet, PE0003Board boardControl)
      {
         _window = window;
         _es0003Sheet = es0003Sheet;
         _boardControl = boardControl;
         // InitComponents wires the engine and creates Model first; the context is only needed
         // once a dialog event arrives.
         InitComponents();
         InitSync();
      }

      /// <summary>
      /// Raises a change only for a different instance, so bindings pick up the model created at
      /// the end of InitComponents.
      /// </summary>
      public ScriptHandlerModel Model
      {
         get { return _model; }
         set
         {
            if (_model == value) return;
            _model = value;
            RaisePropertyChanged("Model");
         }
      }

      /// <summary>
      /// Reads the engine's flag at event time rather than trusting the event arguments. This
      /// relies on Model already being set.
      /// </summary>
      public void ScriptTraceInfoUpdated(object o, EventArgs e)
      {
         Model.HasTraces = _scriptHandler.HasTraceData;
      }

      public void ScriptStatusInfoUpdated(object o, EventArgs e)
      {
         Model.IsRunning = _scriptHandler.IsRunning;
      }

      /// <summary>
      /// IsNewLine picks between the model's two add methods, so the engine controls whether text
      /// starts a new console line.
      /// </summary>
      public void AddConsoleText(object o, ConsoleTextEventArgs e)
      {
         string text = e.Text;
         bool newLine = e.IsNewLine;

         if (newLine) Model.AddLineConsole(text);
         else         Model.AddConsole(text);
      }

      public void ClearConsoleText(object o, EventArgs e)
      {
         _model.Clear();
      }

      /// <summary>
      /// Each of the three dialog types builds its model here, posts the window work to the
      /// captured context and returns at once. The engine learns the outcome only when the posted
      /// callback calls SendScriptDialogResponseEvent. Any other type gets no dialog and no
      /// response.
      /// </summary>
      public void DisplayScriptDialog(object ob, ScriptDialogEventArgs e)
      {
         if (e.Type == ScriptDialogTypeEnum.DIALOG)
         {
            DialogModel model = new DialogModel();

            model.Title = "Script Message";
            model.Text = e.Text;

            // The plain message dialog always answers with text "1" and false, whatever ShowDialog
            // returned.
            synchronizationContext.Post(new SendOrPostCallback(
               (object o) =>
               {
                  GeneralDialog dialog = new GeneralDialog();
                  dialog.Owner = _window;
                  dialog.DataContext = model;
                  bool? dialogResult = dialog.ShowDialog();

                  SendScriptDialogResponseEvent("1", false);
               }), null);
         }

         if (e.Type == ScriptDialogTypeEnum.DIALOGYESNO)
         {
            DialogModel model = new DialogModel();

            model.Title = "Script Message";
            model.Text = e.Text;

            // Captured by the callback and set only there, after the dialog closes. It stays false
            // for No, for closing the window, or for any result other than true.
            bool result = false;

            synchronizationContext.Post(new SendOrPostCallback(
               (object o) =>
               {
                  YesNoDialog dialog = new YesNoDialog();
                  dialog.Owner = _window;
                  dialog.DataContext = model;
                  bool? dialogResult = dialog.ShowDialog();
                  if (dialogResult == true)
                  {
                     result = true;
                  }

                  SendScriptDialogResponseEvent("1", result);
               }), null);
         }

         if (e.Type == ScriptDialogTypeEnum.DIALOGENTRY)
         {
            DialogModel model = new DialogModel();

            model.Title = "Script Message";
            model.Text = e.Text;
            model.InputText = e.InputText;

            // Same rule as the yes/no case: only a true dialog result turns it on.
            bool result = false;

            synchronizationContext.Post(new SendOrPostCallback(
               (object o) =>
               {
                  InsertDialog dialog = new InsertDialog();
                  dialog.Owner = _window;
                  dialog.DataContext = model;
                  bool? dialogResult = dialog.ShowDialog();
                  if (dialogResult == true)
                  {
                     result = true;
                  }

                  // Sends model.InputText as it stands once the dialog closes, prefilled from
                  // e.InputText, even when the user cancels; the flag is what tells the engine the
                  // two cases apart.
                  SendScriptDialogResponseEvent(model.InputText, result);
               }), null);
         }
      }

      /// <summary>
      /// Subscribers run on the calling thread, which here is the posted callback, so the engine's
      /// handler is invoked on the context's thread.
      /// </summary>
      private void SendScriptDialogResponseEvent(string text, bool yesClicked)
      {
         if (ScriptDialogResponseEvent != null) ScriptDialogResponseEvent(this, new ScriptDialogResponseEventArgs(text, yesClicked));
      }

      private void InitSync()
      {
         // Reads the context of whichever thread runs the constructor.
         synchronizationContext = SynchronizationContext.Current;
      }
      #endregion

      #region Commands

      private MELLATRA.Util.RelayCommand RunScriptCommandInstance = null;
      /// <summary>
      /// Each command is built on first read and then cached. The five script commands share
      /// HasScript as their can-execute test.
      /// </summary>
      public MELLATRA.Util.RelayCommand RunScriptCommand
      {
         get
         {
            return RunScriptCommandInstance ?? (
               RunScriptCommandInstance = new RelayCommand(obj => RunScriptOperation(obj),
               obj => HasScript(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand StopScriptCommandInstance = null;
      public MELLATRA.Util.RelayCommand StopScriptCommand
      {
         get
         {
            return StopScriptCommandInstance ?? (
               StopScriptCommandInstance = new RelayCommand(obj => StopScriptOperation(obj),
               obj => HasScript(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand ClearInterpreterCommandInstance = null;
      public MELLATRA.Util.RelayCommand ClearInterpreterCommand
      {
         get
         {
            return ClearInterpreterCommandInstance ?? (
               ClearInterpreterCommandInstance = new RelayCommand(obj => ClearInterpreterOperation(obj),
               obj => HasScript(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand SaveResultsCommandInstance = null;
      public MELLATRA.Util.RelayCommand SaveResultsCommand
      {
         get
         {
            return SaveResultsCommandInstance ?? (
               SaveResultsCommandInstance = new RelayCommand(obj => SaveResultsOperation(obj),
               obj => HasScript(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand SeeTraceCommandInstance = null;
      public MELLATRA.Util.RelayCommand SeeTraceCommand
      {
         get
         {
            return SeeTraceCommandInstance ?? (
               SeeTraceCommandInstance = new RelayCommand(obj => SeeTraceOperation(obj),
               obj => HasScript(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand SelectScriptCommandInstance = null;
      /// <summary>
      /// The two select commands have no predicate, so a script can be picked while none is set.
      /// </summary>
      public MELLATRA.Util.RelayCommand SelectScriptCommand
      {
         get
         {
            return SelectScriptCommandInstance ?? (
               SelectScriptCommandInstance = new RelayCommand(obj => SelectScriptOperation(obj)));
         }
      }

      private MELLATRA.Util.RelayCommand SelectRecentScriptCommandInstance = null;
      public MELLATRA.Util.RelayCommand SelectRecentScriptCommand
      {
         get
         {
            return SelectRecentScriptCommandInstance ?? (
               SelectRecentScriptCommandInstance = new RelayCommand(obj => SelectRecentScriptOperation(obj)));
         }
      }

      #endregion

      #region Command actions

      /// <summary>
      /// Reloads the file named in Model on every run and starts only when the engine reports
      /// IsReady, calling RunScript and then ScriptMain.
      /// </summary>
      public void RunScriptOperation(object obj)
      {
         _scriptHandler.LoadScript(Model.ScriptFilename);
         if (_scriptHandler.IsReady)
         {
            _scriptHandler.RunScript();
            _scriptHandler.ScriptMain();
         }
      }

      public void StopScriptOperation(object obj)
      {
         _scriptHandler.StopScript();
      }

      public void ClearInterpreterOperation(object obj)
      {
         _model.Clear();
      }

      /// <summary>
      /// Saves the console lines, starting the dialog in the script's folder. HasScript keeps this
      /// command off while no name is set. An exception from the settings write or the file write
      /// is caught and reported with the same error as a false result.
      /// </summary>
      public void SaveResultsOperation(object obj)
      {
         string path = "";
         path = Path.GetDirectoryName(Model.ScriptFilename);

         SaveFileDialog saveFileDialog = new SaveFileDialog();
         saveFileDialog.Filter = "Text files (*.txt)|*.txt| All files (*.*)|*.*";
         saveFileDialog.InitialDirectory = path;
         if (saveFileDialog.ShowDialog(_window) == true)
         {
            bool isSaved = false;
            try
            {
               string filename = saveFileDialog.FileName;

               // The chosen folder is stored before the file is written, so it is kept even if the
               // write fails.
               SettingsES0003.Default.WorkDirectory = Path.GetDirectoryName(filename);

               // ToList snapshots the console lines at this moment.
               isSaved = TextFileManager.WriteFile(filename, Model.ConsoleLines.ToList());
            }
            catch (Exception)
            { }
            if (!isSaved)
            {
               MessageDialogManager.Show(new MessageDialogModel { Title = "Save Results", Text = String.Format("Error - Unable to write file {0}", saveFileDialog.FileName), IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK });
            }
         }
      }

      /// <summary>
      /// Opens a modal trace viewer with its own controller on the same board. Building that
      /// controller here means it captures this thread's context for posting its rows.
      /// </summary>
      public void SeeTraceOperation(object obj)
      {
         ES0003TraceController controller = new ES0003TraceController(_boardControl);
         TraceDialog dialog = new TraceDialog();
         dialog.DataContext = controller;
         dialog.Owner = _window;

         dialog.ShowDialog();
      }

      /// <summary>
      /// The open dialog starts in the current script's folder if that file exists, otherwise in
      /// the saved script directory. If neither applies, path stays empty and the dialog uses its
      /// own default.
      /// </summary>
      public void SelectScriptOperation(object obj)
      {
         string path = "";

         if (!File.Exists(Model.ScriptFilename))
         {
            // check script directory
            string filepath = SettingsES0003.Default.ScriptDirectory;
            if (!string.IsNullOrEmpty(filepath))
            {
               path = filepath;
            }
         }
         else
         {
            path = Path.GetDirectoryName(Model.ScriptFilename);
         }

         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.Filter = "Script files (*.pes)|*.pes| " + "Script Files (*.cbs)|*.cbs| " + "All files (*.*)|*.*";
         openFileDialog.Multiselect = false;
         openFileDialog.InitialDirectory = path;
         if (openFileDialog.ShowDialog(_window) == true)
         {
            string filename = openFileDialog.FileName;

            // The file is checked again before it becomes the engine's and the model's current
            // script. Its name is passed to SaveRegistry and its folder saved for the next dialog.
            if (File.Exists(filename))
            {
               _scriptHandler.Filename = filename;
               Model.ScriptFilename = filename;
               Model.SaveRegistry(filename);
               // save directory for next time
               SettingsES0003.Default.ScriptDirectory = Path.GetDirectoryName(filename);
            }
         }
      }

      /// <summary>
      /// Maps the parameter "1" to "5" onto the model's five recent-file slots. Any other string
      /// leaves script empty; File.Exists returns false for an empty or null path, so nothing
      /// changes then.
      /// </summary>
      public void SelectRecentScriptOperation(object obj)
      {
         if (!(obj is string)) return;
         string script = "";
         switch ((string)obj)
         {
            case "1":
               script = Model.ScriptFileName1;
               break;
            case "2":
               script = Model.ScriptFileName2;
               break;
            case "3":
               script = Model.ScriptFileName3;
               break;
            case "4":
               script = Model.ScriptFileName4;
               break;
            case "5":
               script = Model.ScriptFileName5;
               break;
         }

         if (File.Exists(script))
         {
            _scriptHandler.Filename = script;
            Model.ScriptFilename = script;
            Model.SaveRegistry(script);
            // save directory for next time
            SettingsES0003.Default.ScriptDirectory = Path.GetDirectoryName(script);
         }
      }
      #endregion

      #region Command predicates

      /// <summary>
      /// True for any non-empty name, whether or not the file still exists. RunScriptOperation
      /// leaves that check to LoadScript and IsReady.
      /// </summary>
      public bool HasScript(object obj)
      {
         if (!String.IsNullOrEmpty(Model.ScriptFilename)) return true;
         return false;
      }

      #endregion

      #region Private methods

      private void InitComponents()
      {
         _recentScripts = new List<string>();

         // The sheet's handler is the board's one, which a CBus reset also resets. It has to exist
         // before its events are wired; Model is created last, so events raised during wiring would
         // find it null.
         _scriptHandler = _es0003Sheet.ES9400Controller;
         _scriptHandler.ScriptTraceInfoEvent += new EventHandler(ScriptTraceInfoUpdated);
         _scriptHandler.ScriptStatusInfoEvent += new EventHandler(ScriptStatusInfoUpdated);
         _scriptHandler.DisplayScriptDialogEvent += new EventHandler<ScriptDialogEventArgs>(DisplayScriptDialog);
         _scriptHandler.AddConsoleTextEvent += new EventHandler<ConsoleTextEventArgs>(AddConsoleText);
         _scriptHandler.ClearConsoleTextEvent += new EventHandler(ClearConsoleText);

         // Closes the dialog loop: answers sent by DisplayScriptDialog's callbacks reach the
         // engine's DialogResponseHandler through this event.
         ScriptDialogResponseEvent += new EventHandler<ScriptDialogResponseEventArgs>(_scriptHandler.DialogResponseHandler);

         // Message-box and force-close requests skip this controller and go straight to the
         // sheet's handlers.
         _scriptHandler.ScriptMessageBoxEvent += new EventHandler<ProjectMessageBoxEventArgs>(_es0003Sheet.ProjectMessageBoxHandler);
         _scriptHandler.ScriptMessageForceCloseAppEvent += new EventHandler<ProjectMessageBoxEventArgs>(_es0003Sheet.ProjectMessageForceCloseAppHandler);
         _scriptHandler.ScriptForceCloseAppEvent += new EventHandler(_es0003Sheet.ProjectForceCloseAppHandler);

         Model = new ScriptHandlerModel();
      }
      #endregion
   }
}
