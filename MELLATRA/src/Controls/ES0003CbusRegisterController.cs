/*
 * Backs a panel that builds an ordered list of CBus register steps, runs them against the board,
 * and saves or loads the list as CSV lines in .crr files. Each step writes or reads 8 or 16 bits
 * at a hex address. Every hardware call goes through _es0003Sheet.BoardControl on port
 * _es0003Sheet.CBusPort. Run, Remove, Up and Down act on the current selection on the calling
 * thread, as do the one-shot write and read fields held in CBusControlModel. Run All walks the
 * list on a pool thread, skips disabled steps, sleeps each step's Delay, and posts read results
 * back through the SynchronizationContext it captured. Write, read and run parse hex text with
 * Convert.ToUInt32, narrow it to byte or UInt16, and swallow exceptions, so unparsable text does
 * nothing and shows no message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MELLATRA.UserControls.DialogControl;
using MELLATRA.Util;
using MELLATRA.Models;
using System.IO;
using MELLATRA.Tools;
using MELLATRA.Business;
using MELLATRA.Business.RegisterModels;
using MELLATRA.Common;
using MELLATRA.Properties;

namespace MELLATRA.Controls
{
    public class ES0003CbusRegisterController : ViewModelBase
    {
        private MainWindow _window;
        /// <summary>
        /// Supplies BoardControl, CBusPort and ES9400Controller, which every write, read and reset
        /// call here goes through.
        /// </summary>
        private ES0003Sheet _es0003Sheet;
        /// <summary>
        /// Holds the register definitions offered in the picker that AddRegisterOperation opens.
        /// </summary>
        private CBusRegisters _cbusRegisters;
        private PE0003Board _boardControl;
        private CBusControlModel _cbusControlModel;
        /// <summary>
        /// List position is execution order for Run All, and Up and Down change it;
        /// OpenRegistersFileOperation replaces the whole collection.
        /// </summary>
        private ObservableCollection<CBusControlRegisterModel> _controlRegisters;
        private CBusControlRegisterModel _selectedControlRegister;
        /// <summary>
        /// Holds the last file chosen for store or load; SaveRegistersFileOperation and
        /// OpenRegistersFileOperation read it instead of taking a parameter, so it must be set
        /// before either runs.
        /// </summary>
        private String _filename;

        private ObservableCollection<CBusRegisterTypeEnum> _cbusRegisterTypes;

        /// <summary>
        /// Null until the first Run All, which captures it on the calling thread; only
        /// ThreadUpdateRegister uses it.
        /// </summary>
        private SynchronizationContext _synchronizationContext;

        /// <summary>
        /// Fills the type list first, then sets up the empty step list, the one-shot model and the
        /// selection; both steps run before the view can bind.
        /// </summary>
        public ES0003CbusRegisterController(MainWindow window, ES0003Sheet es0003Sheet, CBusRegisters cbusRegisters)
        {
            _window = window;
            _es0003Sheet = es0003Sheet;
            _cbusRegisters = cbusRegisters;
            InitializeCombo();
            Initialize();
        }

        //================================================================================
        // Property Section
        //================================================================================

        public ObservableCollection<CBusControlRegisterModel> ControlRegisters
        {
            get { return _controlRegisters; }
            set
            {
                // Raising the change lets bindings follow a new collection instance, which a file
                // load creates.
                _controlRegisters = value;
                RaisePropertyChanged("ControlRegisters");
            }
        }

        /// <summary>
        /// Run, Remove, Up, Down and the can-execute check all read this selection.
        /// </summary>
        public CBusControlRegisterModel SelectedControlRegister
        {
            get { return _selectedControlRegister; }
            set
            {
                if (_selectedControlRegister == value)
                    return;
                _selectedControlRegister = value;
            }
        }

        /// <summary>
        /// Read-only; the view edits the fields of this one instance, which the one-shot write and
        /// read operations take their address, data and size from.
        /// </summary>
        public CBusControlModel CBusControlModel
        {
            get
            {
                return _cbusControlModel;
            }
        }

        public ObservableCollection<CBusRegisterTypeEnum> CbusRegisterTypes
        {
            get { return _cbusRegisterTypes; }
            set
            {
                _cbusRegisterTypes = value;
                RaisePropertyChanged("CbusRegisterTypes");
            }
        }

        //================================================================================
        // Methods Section
        //================================================================================

        private void InitializeCombo()
        {
            // Offers the four step types in this fixed order; the list is built once and never
            // changed here.
            CbusRegisterTypes = new ObservableCollection<CBusRegisterTypeEnum>();
            CbusRegisterTypes.Add(CBusRegisterTypeEnum.WRITE8);
            CbusRegisterTypes.Add(CBusRegisterTypeEnum.WRITE16);
            CbusRegisterTypes.Add(CBusRegisterTypeEnum.READ8);
            CbusRegisterTypes.Add(CBusRegisterTypeEnum.READ16);
        }

        private void Initialize()
        {
            // Assigns the backing fields directly, so no change notification fires during
            // construction.
            _cbusControlModel = new CBusControlModel();
            _controlRegisters = new ObservableCollection<CBusControlRegisterModel>();
            _selectedControlRegister = null;
            _filename = "";
        }

        //================================================================================
        // Command Section
        //================================================================================

        private RelayCommand RunCommandInstance;
        public RelayCommand RunCommand
        {
            get
            {
                // Each command is created on first get and cached, so every later get returns the
                // same instance; the same pattern repeats for all commands below.
                if (RunCommandInstance == null)
                {
                    RunCommandInstance = new RelayCommand(obj => RunOperation(obj), null);
                }
                return RunCommandInstance;
            }
        }

        private RelayCommand RemoveCommandInstance;
        public RelayCommand RemoveCommand
        {
            get
            {
                if (RemoveCommandInstance == null)
                {
                    RemoveCommandInstance = new RelayCommand(obj => RemoveOperation(obj), null);
                }
                return RemoveCommandInstance;
            }
        }

        private RelayCommand RunAllCommandInstance;
        public RelayCommand RunAllCommand
        {
            get
            {
                if (RunAllCommandInstance == null)
                {
                    RunAllCommandInstance = new RelayCommand(obj => RunAllOperation(obj), null);
                }
                return RunAllCommandInstance;
            }
        }

        private RelayCommand ClearAllCommandInstance;
        public RelayCommand ClearAllCommand
        {
            get
            {
                if (ClearAllCommandInstance == null)
                {
                    ClearAllCommandInstance = new RelayCommand(obj => ClearAllOperation(obj), null);
                }
                return ClearAllCommandInstance;
            }
        }

        private RelayCommand NewRegisterCommandInstance;
        public RelayCommand NewRegisterCommand
        {
            get
            {
                if (NewRegisterCommandInstance == null)
                {
                    NewRegisterCommandInstance = new RelayCommand(obj => NewRegisterOperation(obj), null);
                }
                return NewRegisterCommandInstance;
            }
        }

        private RelayCommand AddRegisterCommandInstance;
        public RelayCommand AddRegisterCommand
        {
            get
            {
                if (AddRegisterCommandInstance == null)
                {
                    AddRegisterCommandInstance = new RelayCommand(obj => AddRegisterOperation(obj), null);
                }
                return AddRegisterCommandInstance;
            }
        }

        private RelayCommand UpRegisterCommandInstance;
        public RelayCommand UpRegisterCommand
        {
            get
            {
                if (UpRegisterCommandInstance == null)
                {
                    // Up and Down are the only commands given a can-execute check, which depends
                    // on a selection existing.
                    UpRegisterCommandInstance = new RelayCommand(obj => UpRegisterOperation(obj),
                                                                 obj => SelectedRegisterCommand_CanExecute(obj));
                }
                return UpRegisterCommandInstance;
            }
        }

        private RelayCommand DownRegisterCommandInstance;
        public RelayCommand DownRegisterCommand
        {
            get
            {
                if (DownRegisterCommandInstance == null)
                {
                    DownRegisterCommandInstance = new RelayCommand(obj => DownRegisterOperation(obj),
                                                                   obj => SelectedRegisterCommand_CanExecute(obj));
                }
                return DownRegisterCommandInstance;
            }
        }

        private RelayCommand StoreRegistersCommandInstance;
        public RelayCommand StoreRegistersCommand
        {
            get
            {
                if (StoreRegistersCommandInstance == null)
                {
                    StoreRegistersCommandInstance = new RelayCommand(obj => StoreRegistersOperation(obj), null);
                }
                return StoreRegistersCommandInstance;
            }
        }

        private RelayCommand LoadRegistersCommandInstance;
        public RelayCommand LoadRegistersCommand
        {
            get
            {
                if (LoadRegistersCommandInstance == null)
                {
                    LoadRegistersCommandInstance = new RelayCommand(obj => LoadRegistersOperation(obj), null);
                }
                return LoadRegistersCommandInstance;
            }
        }

        private RelayCommand GenerateBaseScriptCommandInstance;
        public RelayCommand GenerateBaseScriptCommand
        {
            get
            {
                if (GenerateBaseScriptCommandInstance == null)
                {
                    GenerateBaseScriptCommandInstance = new RelayCommand(obj => GenerateBaseScriptOperation(obj), null);
                }
                return GenerateBaseScriptCommandInstance;
            }
        }

        private RelayCommand CBusWriteCommandInstance;
        public RelayCommand CBusWriteCommand
        {
            get
            {
                if (CBusWriteCommandInstance == null)
                {
                    CBusWriteCommandInstance = new RelayCommand(obj => CBusWriteOperation(obj), null);
                }
                return CBusWriteCommandInstance;
            }
        }

        private RelayCommand CBusReadCommandInstance;
        public RelayCommand CBusReadCommand
        {
            get
            {
                if (CBusReadCommandInstance == null)
                {
                    CBusReadCommandInstance = new RelayCommand(obj => CBusReadOperation(obj), null);
                }
                return CBusReadCommandInstance;
            }
        }

        private RelayCommand CBusResetCommandInstance;
        public RelayCommand CBusResetCommand
        {
            get
            {
                if (CBusResetCommandInstance == null)
                {
                    CBusResetCommandInstance = new RelayCommand(obj => CBusResetOperation(obj), null);
                }
                return CBusResetCommandInstance;
            }
        }

        public Boolean SelectedRegisterCommand_CanExecute(object o)
        {
            // The result is true exactly when a step is selected.
            if (_selectedControlRegister != null) return true;

            return false;
        }

        /// <summary>
        /// Runs the one selected step on the calling thread, whatever its Enable flag, so a slow
        /// bus call blocks the caller until it returns.
        /// </summary>
        public void RunOperation(object obj)
        {
            if (SelectedControlRegister != null)
            {
                // Acts only if the selected item is still in the list; after a remove or a load
                // the stored selection may no longer be in it.
                CBusControlRegisterModel reg = _controlRegisters.FirstOrDefault(o => o == SelectedControlRegister);
                if (reg != null)
                {
                    RunRegister(ref reg);

                    // For read steps RunRegister has already stored the hex result in reg.Data;
                    // here it is assigned again to the list item at reg's index.
                    if (reg.Type == CBusRegisterTypeEnum.READ16 || reg.Type == CBusRegisterTypeEnum.READ8)
                    {
                        Int32 i = _controlRegisters.IndexOf(reg);
                        _controlRegisters[i].Data = reg.Data;
                    }
                }
            }
        }

        public void RemoveOperation(object obj)
        {
            if (SelectedControlRegister != null)
            {
                // Removes only the selected item; the selection field still refers to it
                // afterwards.
                CBusControlRegisterModel reg = _controlRegisters.FirstOrDefault(o => o == SelectedControlRegister);
                if (reg != null)
                {
                    _controlRegisters.Remove(reg);
                }
            }
        }

        public void RunAllOperation(object obj)
        {
            // Must be captured here on the calling thread before the task starts, because the pool
            // thread has no context of its own for posting results back.
            _synchronizationContext = SynchronizationContext.Current;
            // The task is not awaited, so this returns at once; results arrive later through
            // posted updates.
            var task = TRunRegisters();
        }

        public void ClearAllOperation(object obj)
        {
            // Clear empties the same collection instance, so bindings stay attached to it.
            _controlRegisters.Clear();
        }

        public void NewRegisterOperation(object obj)
        {
            // Adds a blank step for the user to fill in; RunRegister skips it while its Address is
            // empty.
            CBusControlRegisterModel e = new CBusControlRegisterModel();
            _controlRegisters.Add(e);
        }

        public void AddRegisterOperation(object obj)
        {
            var cbusSingleDialog = new MELLATRA.UserControls.DialogControl.CbusSingleDialog();
            // The picker lists the definitions in _cbusRegisters and is modal over the main
            // window.
            cbusSingleDialog.LoadRegisters(_cbusRegisters.Registers);
            cbusSingleDialog.Owner = _window;
            if (cbusSingleDialog.ShowDialog() == true)
            {
                Register reg = cbusSingleDialog.SelectedRegister;
                CBusControlRegisterModel e = new CBusControlRegisterModel();
                e.RegisterName = reg.Name;
                // Formats the numeric address as at least two uppercase hex digits, for example 5
                // becomes "05" and 26 becomes "1A", the same text RunRegister later parses back
                // with base 16.
                e.Address = String.Format("{0:X02}", reg.Address);
                // Size 8 yields READ8 or WRITE8 and any other size yields READ16 or WRITE16; only
                // a Type of exactly "r" counts as read, so a definition with Size 16 and Type "w"
                // becomes WRITE16.
                CBusRegisterTypeEnum rtype = CBusRegisterTypeEnum.WRITE8;
                if (reg.Size == 8)
                {
                    if (reg.Type == "r")
                    {
                        rtype = CBusRegisterTypeEnum.READ8;
                    }
                    else
                    {
                        rtype = CBusRegisterTypeEnum.WRITE8;
                    }
                }
                else
                {
                    if (reg.Type == "r")
                    {
                        rtype = CBusRegisterTypeEnum.READ16;
                    }
                    else
                    {
                        rtype = CBusRegisterTypeEnum.WRITE16;
                    }
                }
                e.Type = rtype;
                _controlRegisters.Add(e);
            }
        }

        public void UpRegisterOperation(object obj)
        {
            // The can-execute check already blocks a missing selection, but a direct call still
            // needs this guard.
            if (_selectedControlRegister == null) return;

            CBusControlRegisterModel reg = _controlRegisters.FirstOrDefault(o => o == _selectedControlRegister);
            if (reg != null)
            {
                Int32 i = _controlRegisters.IndexOf(reg);
                // The first item cannot move up; with [A, B, C] and B selected at index 1, the
                // swap yields [B, A, C].
                if (i > 0)
                {
                    CBusControlRegisterModel first = _controlRegisters[i - 1];
                    CBusControlRegisterModel second =_selectedControlRegister;
                    _controlRegisters[i - 1] = second;
                    _controlRegisters[i] = first;
                    // This is the same instance already selected, so the setter returns early and
                    // the selection stays on the moved step.
                    SelectedControlRegister = _controlRegisters[i - 1];
                }
            }
        }

        public void DownRegisterOperation(object obj)
        {
            if (_selectedControlRegister == null) return;

            CBusControlRegisterModel reg = _controlRegisters.FirstOrDefault(o => o == _selectedControlRegister);
            if (reg != null)
            {
                Int32 i = _controlRegisters.IndexOf(reg);
                Int32 max = _controlRegisters.Count;
                // The last item cannot move down; with [A, B, C] and B selected at index 1, the
                // swap yields [A, C, B].
                if (i < max - 1)
                {
                    CBusControlRegisterModel first = _controlRegisters[i + 1];
                    CBusControlRegisterModel second = _selectedControlRegister;
                    _controlRegisters[i + 1] = second;
                    _controlRegisters[i] = first;
                    SelectedControlRegister = _controlRegisters[i + 1];
                }
            }
        }

        public void StoreRegistersOperation(object obj)
        {
            // Starts in the saved work directory if one is set and stores the chosen file's folder
            // back into that setting, which is shared with loading.
            var dlg = new SaveFileDialog();
            dlg.Title = "Store Registers";
            string directory = SettingsES0003.Default.WorkDirectory;
            if (!String.IsNullOrEmpty(directory))
            {
                dlg.InitialDirectory = directory;
            }
            dlg.Filter = "NORRALIN Configuratioin Registers *.crr | *.crr";
            dlg.DefaultExt = "crr";
            if (dlg.ShowDialog() == true)
            {
                _filename = dlg.FileName;
                SettingsES0003.Default.WorkDirectory = Path.GetDirectoryName(_filename);
                // _filename is set just above, and the save helper depends on it.
                SaveRegistersFileOperation();
            }
        }

        private void SaveRegistersFileOperation()
        {
            // Starts true, so when the serializer returns null or no lines, nothing is written and
            // no error shows.
            bool isSaved = true;
            try
            {
                // Each step becomes a CSV line through CSVSerialiser, and TextFileManager writes
                // the lines.
                List<String> lines = CSVSerialiser.Serialize(_controlRegisters.ToList());
                if (lines != null)
                {
                    if (lines.Count > 0)
                    {
                        isSaved = TextFileManager.WriteFile(_filename, lines);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during serialize or write reports the same error as a failed
                // write.
                isSaved = false;
            }
            if (!isSaved)
            {
                MessageDialogManager.Show(new MessageDialogModel { Title = "Store Registers", Text = String.Format("Error - Unable to write file {0}", _filename), IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK });
            }
        }

        /// <summary>
        /// Mirrors the store dialog and shares the same work directory setting.
        /// </summary>
        public void LoadRegistersOperation(object obj)
        {
            var dlg = new OpenFileDialog();
            dlg.Title = "Load Registers";
            string directory = SettingsES0003.Default.WorkDirectory;
            if (!String.IsNullOrEmpty(directory))
            {
                dlg.InitialDirectory = directory;
            }
            dlg.Filter = "NORRALIN Configuratioin Registers *.crr | *.crr";
            dlg.DefaultExt = "crr";
            if (dlg.ShowDialog() == true)
            {
                _filename = dlg.FileName;
                SettingsES0003.Default.WorkDirectory = Path.GetDirectoryName(_filename);
                OpenRegistersFileOperation();
            }
        }

        private void OpenRegistersFileOperation()
        {
            try
            {
                List<String> lines = null;
                // Nothing changes unless ReadFile returns true with a non-null line list.
                bool r = TextFileManager.ReadFile(_filename, out lines);
                if (r)
                {
                    if (lines != null)
                    {
                        List<CBusControlRegisterModel> registers = CSVSerialiser.DeserializeCBusControlRegisterModel(lines);
                        // The old collection is emptied before the new one takes its place, so
                        // anything still bound to the old instance sees it empty.
                        ControlRegisters.Clear();
                        // Replacing through the property raises the change notification; the
                        // selection field is not reset and may refer to an item from the old list.
                        ControlRegisters = new ObservableCollection<CBusControlRegisterModel>(registers);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void GenerateBaseScriptOperation(object obj)
        {
            var dlg = new SaveFileDialog();
            dlg.Title = "Generate Script Base File";
            // Uses a script directory setting kept apart from the register work directory.
            string directory = SettingsES0003.Default.ScriptDirectory;
            if (!String.IsNullOrEmpty(directory))
            {
                dlg.InitialDirectory = directory;
            }
            dlg.Filter = "NORRALIN SCript Files *.pes | *.pes";
            dlg.DefaultExt = "pes";
            if (dlg.ShowDialog() == true)
            {
                string scriptFilename = dlg.FileName;
                SettingsES0003.Default.ScriptDirectory = Path.GetDirectoryName(scriptFilename);
                GenerateScriptOperation(scriptFilename);
            }
        }

        private void GenerateScriptOperation(string scriptFilename)
        {
            MessageBox.Show("TO IMPLEMENT");
        }

        public void CBusWriteOperation(object obj)
        {
            // The address and data fields are both required; if either is empty nothing is sent
            // and no message shows.
            if (String.IsNullOrEmpty(_cbusControlModel.CBusWriteAddress)) return;
            if (String.IsNullOrEmpty(_cbusControlModel.CBusWriteData)) return;

            bool flag = false;
            try
            {
                // Parses the hex text and keeps its low 8 bits, for example "1FF" gives 511, which
                // becomes 0xFF.
                byte addr = (byte) Convert.ToUInt32(_cbusControlModel.CBusWriteAddress, 16);
                uint data  = Convert.ToUInt32(_cbusControlModel.CBusWriteData, 16);
                // A CBusWriteSize of 0 selects an 8-bit write and any other value a 16-bit write,
                // which keeps the low 16 bits of data, so "12345" is sent as 0x2345.
                if (_cbusControlModel.CBusWriteSize == 0)
                    flag = _es0003Sheet.BoardControl.WriteReg(addr, (byte)data,(byte)_es0003Sheet.CBusPort);
                else
                    flag = _es0003Sheet.BoardControl.WriteReg(addr, (UInt16)data,(byte)_es0003Sheet.CBusPort);

                // Only a false return from WriteReg shows the dialog; a parse exception is
                // swallowed below and shows nothing.
                if (!flag)
                {
                    MessageDialogManager.Show(new MessageDialogModel { Title = "CBus Error", Text = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program", IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK });
                }
            }
            catch (Exception)
            {
            }
        }

        public void CBusReadOperation(object obj)
        {
            if (String.IsNullOrEmpty(_cbusControlModel.CBusReadAddress)) return;

            bool flag = false;
            string data = "";
            try
            {
                byte addr = (byte)Convert.ToUInt32(_cbusControlModel.CBusReadAddress, 16);
                // A CBusReadSize of 0 reads 8 bits, formatted as two hex digits; any other value
                // reads 16 bits, formatted as four digits, so 0x3A becomes "003A".
                if (_cbusControlModel.CBusReadSize == 0)
                {
                    byte cbusData = 0;
                    flag = _es0003Sheet.BoardControl.ReadReg(addr, ref cbusData, (byte)_es0003Sheet.CBusPort);
                    data = String.Format("{0:X02}", cbusData);
                }
                else
                {
                    UInt16 cbusData = 0;
                    flag = _es0003Sheet.BoardControl.ReadReg(addr, ref cbusData, (byte)_es0003Sheet.CBusPort);
                    data = String.Format("{0:X04}", cbusData);
                }

                if (!flag)
                {
                    MessageDialogManager.Show(new MessageDialogModel { Title = "CBus Error", Text = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program", IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK });
                }
                // The formatted value is stored whether or not ReadReg succeeded, so after a
                // failure the field still gets whatever cbusData held, starting from zero.
                _cbusControlModel.CBusReadData = data;
            }
            catch (Exception)
            {
            }
        }

        public void CBusResetOperation(object obj)
        {
            // Sends the board reset on the CBus port, then resets ES9400Controller; neither call
            // is wrapped in a try, so exceptions reach the command's caller.
            _es0003Sheet.BoardControl.GenReset((byte)_es0003Sheet.CBusPort);
            _es0003Sheet.ES9400Controller.Reset();
        }

        private async Task TRunRegisters()
        {
            // Moves the whole list run onto a pool thread so the UI stays responsive during the
            // per-step delays.
            await Task.Run(() => RunRegisters(true));
        }

        private void RunRegisters(bool isMultiple = false)
        {
            // The count is read once at the start, so steps added during a run are not run, and
            // indexes past a shortened list throw inside the per-step try and are skipped.
            int numRegisters = _controlRegisters.Count;
            for (int i = 0; i < numRegisters; i++)
            {
                try
                {
                    CBusControlRegisterModel reg = _controlRegisters[i];
                    // Disabled steps are skipped only in multi-step runs; RunOperation runs a
                    // selected step even when it is disabled.
                    if (!reg.Enable && isMultiple)
                    {
                        continue;
                    }

                    RunRegister(ref reg);

                    // Only read results go back to the list; this thread does not assign list
                    // items itself.
                    if (reg.Type == CBusRegisterTypeEnum.READ8 || reg.Type == CBusRegisterTypeEnum.READ16)
                    {
                        ThreadUpdateRegister(i, reg);
                    }

                    // Delay is in milliseconds and is applied after every run step, writes
                    // included; values above int.MaxValue wrap negative on the cast, so
                    // uint.MaxValue becomes -1, which Thread.Sleep treats as an infinite wait, and
                    // other negatives make Sleep throw, which the catch absorbs.
                    uint delay = reg.Delay;
                    Thread.Sleep((int)delay);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ThreadUpdateRegister(int i, CBusControlRegisterModel reg)
        {
            // Post queues UpdateRegister on the captured context and returns without waiting, so
            // the update runs later on that thread with the index and step captured now.
            _synchronizationContext.Post(new SendOrPostCallback(o => { UpdateRegister(i, reg); }),null);
        }

        /// <summary>
        /// Runs on the UI thread. Index i is the step's position when it ran, so reordering the
        /// list during a run would update a different item; in a list cleared or shortened since,
        /// there may be no item at i, and nothing is updated.
        /// </summary>
        public void UpdateRegister(int i, CBusControlRegisterModel reg)
        {
            if (i < _controlRegisters.Count) _controlRegisters[i].Data = reg.Data;
        }

        private void RunRegister(ref CBusControlRegisterModel reg)
        {
            // A step with no address is skipped silently; write steps also need data, read steps
            // do not.
            if (String.IsNullOrEmpty(reg.Address)) return;
            if (reg.Type == CBusRegisterTypeEnum.WRITE16 || reg.Type == CBusRegisterTypeEnum.WRITE8)
            {
                if (String.IsNullOrEmpty(reg.Data)) return;
            }

            bool flag = false;
            try
            {
                // As in the one-shot write, the address keeps only its low 8 bits after base-16
                // parsing.
                byte addr = (byte)Convert.ToUInt32(reg.Address, 16);
                if (reg.Type == CBusRegisterTypeEnum.WRITE16 || reg.Type == CBusRegisterTypeEnum.WRITE8)
                {
                    // WRITE8 sends the low 8 bits of the parsed value and WRITE16 the low 16 bits.
                    uint data  = Convert.ToUInt32(reg.Data, 16);
                    if (reg.Type == CBusRegisterTypeEnum.WRITE8)
                        flag = _es0003Sheet.BoardControl.WriteReg(addr, (byte)data,(byte)_es0003Sheet.CBusPort);
                    else
                        flag = _es0003Sheet.BoardControl.WriteReg(addr, (UInt16)data,(byte)_es0003Sheet.CBusPort);

                    if (!flag)
                    {
                    }
                }
                else
                {
                    string data = "";
                    // READ8 formats the result as two hex digits and READ16 as four, matching the
                    // widths used by CBusReadOperation.
                    if (reg.Type == CBusRegisterTypeEnum.READ8)
                    {
                        byte cbusData = 0;
                        flag = _es0003Sheet.BoardControl.ReadReg(addr, ref cbusData, (byte)_es0003Sheet.CBusPort);
                        data = String.Format("{0:X02}", cbusData);
                    }
                    else
                    {
                        UInt16 cbusData = 0;
                        flag = _es0003Sheet.BoardControl.ReadReg(addr, ref cbusData, (byte)_es0003Sheet.CBusPort);
                        data = String.Format("{0:X04}", cbusData);
                    }
                    if (!flag)
                    {
                    }
                    // The result goes into the step object itself, which is the list's own
                    // instance, so callers see it in reg.Data without a new object being made.
                    reg.Data = data; 
                }

            }
            catch (Exception)
            {
            }
        }

    }
}
