/*
 * Backs a trace dialog that shows one block of the board's trace buffer at a time. The read, next
 * and previous commands each run on a pool thread through Task.Run. They check StartAddress
 * against the buffer size, move it by one block where needed, and call ReadData, which fetches the
 * block from the board. ReadData posts the rebuilt rows to the context captured when the
 * controller was built, so the controller must be built on the thread that owns the dialog. The
 * save command writes the rows on screen as tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

using MELLATRA.Business;
using MELLATRA.Business.Models;
using MELLATRA.Common;
using MELLATRA.Models;
using MELLATRA.Properties;
using MELLATRA.Tools;
using MELLATRA.Util;

namespace MELLATRA.Controls
{
   public class ES0003TraceController : ViewModelBase
   {
      #region Class data members

      private PE0003Board _boardControl = null;
      private ObservableCollection<TraceModel> _traceRegisters;
      /// <summary>
      /// Index of the first trace entry to read. Each command rejects a value above TRACEBUF_SIZE -
      /// 1 before reading.
      /// </summary>
      int _startAddress;
      /// <summary>
      /// The thread that made the controller, which owns the bound rows; reads post them there.
      /// </summary>
      private SynchronizationContext _synchronizationContext;

      #endregion

      #region Constructor

      public ES0003TraceController(PE0003Board boardControl)
      {
         _boardControl = boardControl;
         _synchronizationContext = SynchronizationContext.Current;
         Initialize();
      }

      #endregion

      public ObservableCollection<TraceModel> TraceRegisters
      {
         get { return _traceRegisters; }
         set
         {
            if (_traceRegisters == value) return;
            _traceRegisters = value;
            RaisePropertyChanged("TraceRegisters");
         }
      }

      /// <summary>
      /// Bound from the view so the user can type a start. Going through this setter also updates
      /// the address display when a command moves it.
      /// </summary>
      public int StartAddress
      {
         get { return _startAddress; }
         set
         {
            if (_startAddress == value) return;
            _startAddress = value;
            RaisePropertyChanged("StartAddress");
         }
      }

      #region Private methods

      /// <summary>
      /// Fills the fields directly, so no change notification is raised; the view reads them when
      /// it binds.
      /// </summary>
      private void Initialize()
      {
         _traceRegisters = new ObservableCollection<TraceModel>();
         _startAddress = 0;
      }

      #endregion

      #region Commands

      private RelayCommand PreviousTraceCommandInstance = null;
      public RelayCommand PreviousTraceCommand
      {
         get
         {
            return PreviousTraceCommandInstance ?? (
               PreviousTraceCommandInstance = new RelayCommand(obj => PreviousTraceOperation(obj)));
         }
      }

      private RelayCommand NextTraceCommandInstance = null;
      public RelayCommand NextTraceCommand
      {
         get
         {
            return NextTraceCommandInstance ?? (
               NextTraceCommandInstance = new RelayCommand(obj => NextTraceOperation(obj)));
         }
      }

      private RelayCommand ReadTraceCommandInstance = null;
      public RelayCommand ReadTraceCommand
      {
         get
         {
            return ReadTraceCommandInstance ?? (
               ReadTraceCommandInstance = new RelayCommand(obj => ReadTraceOperation(obj)));
         }
      }

      private RelayCommand SaveTraceCommandInstance = null;
      public RelayCommand SaveTraceCommand
      {
         get
         {
            return SaveTraceCommandInstance ?? (
               SaveTraceCommandInstance = new RelayCommand(obj => SaveTraceOperation(obj)));
         }
      }

      #endregion

      #region Command actions

      /// <summary>
      /// Returns as soon as PrevTraceData has queued its work, so the catch covers only that start
      /// and not the background read.
      /// </summary>
      public void PreviousTraceOperation(object obj)
      {
         try
         {
            PrevTraceData();
         }
         catch (Exception) 
         { }
      }

      public void NextTraceOperation(object obj)
      {
         try
         {
            NextTraceData();
         }
         catch (Exception)
         { }
      }

      public void ReadTraceOperation(object obj)
      {
         try
         {
            ReadTraceData();
         }
         catch (Exception)
         { }
      }

      /// <summary>
      /// The folder is stored in settings before the write, so it is kept even if the write fails.
      /// A false result from WriteFile shows an error.
      /// </summary>
      public void SaveTraceOperation(object obj)
      {
         SaveFileDialog saveFileDialog = new SaveFileDialog();
         saveFileDialog.Filter = "Text files (*.txt)|*.txt| All files (*.*)|*.*";
         saveFileDialog.InitialDirectory = SettingsES0003.Default.WorkDirectory;
         if (saveFileDialog.ShowDialog() == true)
         {
            string filename = saveFileDialog.FileName;
            SettingsES0003.Default.WorkDirectory = Path.GetDirectoryName(filename);
            // One tab-separated line per row, with the columns in table order, so only the block
            // on screen is saved.
            if (!TextFileManager.WriteFile(filename, TraceRegisters.Select(t => string.Join("\t",
               t.Id, t.Timestamp, t.CBus, t.Device, t.Address, t.BytesPerAccess, t.Access, t.Data)).ToList()))
            {
               MessageDialogManager.Show(new MessageDialogModel { Title = "Save Trace", Text = string.Format("Error - Unable to write file {0}", filename), IconType = MessageDialogIconEnum.Error, ButtonType = MessageDialogButtonEnum.OK });
            }
         }
      }
      #endregion

      #region Asynchronous methods

      /// <summary>
      /// Task.Run moves the board access off the calling thread, and control returns to the caller
      /// at the await.
      /// </summary>
      private async void ReadTraceData()
      {
         await Task.Run(() => RunReadTraceData());
      }

      private async void NextTraceData()
      {
         await Task.Run(() => RunNextTraceData());
      }

      private async void PrevTraceData()
      {
         await Task.Run(() => RunPrevTraceData());
      }

      #endregion

      #region Private methods

      /// <summary>
      /// Reads at the current start without moving it. A start equal to TRACEBUF_SIZE is rejected
      /// with a warning, while TRACEBUF_SIZE - 1 is read.
      /// </summary>
      private void RunReadTraceData()
      {
         if (_startAddress > ES0003Constants.TRACEBUF_SIZE - 1)
         {
            string text = string.Format("Error - Trace start address must be 0x00000 to 0x{0:X5}", ES0003Constants.TRACEBUF_SIZE);
            MessageDialogModel model = new MessageDialogModel
            {
               Title = "Script Warning",
               Text = text,
               IconType = MessageDialogIconEnum.Warning,
               ButtonType = MessageDialogButtonEnum.OK
            };
            // Nothing is read and the typed address is left as it is.
            MessageDialogManager.Show(model);
         }
         else ReadData(_startAddress);
      }

      private void RunNextTraceData()
      {
         if (_startAddress > ES0003Constants.TRACEBUF_SIZE - 1)
         {
            string text = string.Format("Error - Trace start address must be 0x00000 to 0x{0:X5}", ES0003Constants.TRACEBUF_SIZE);
            MessageDialogModel model = new MessageDialogModel
            {
               Title = "Script Warning",
               Text = text,
               IconType = MessageDialogIconEnum.Warning,
               ButtonType = MessageDialogButtonEnum.OK
            };
            MessageDialogManager.Show(model);
         }
         else
         {
            // Steps back one block and wraps below zero. If TRACEBUF_SIZE were 32 and
            // TRACEBLOCK_SIZE 4, start 0 would become -4 and then 28, and start 12 would become 8.
            StartAddress -= ES0003Constants.TRACEBLOCK_SIZE;
            if (_startAddress < 0) StartAddress += ES0003Constants.TRACEBUF_SIZE;
            // The decrement above already went through the property, so the bound address display updates.
            StartAddress = _startAddress % ES0003Constants.TRACEBUF_SIZE;
            ReadData(_startAddress);
         }
      }

      private void RunPrevTraceData()
      {
         if (_startAddress > ES0003Constants.TRACEBUF_SIZE - 1)
         {
            string text = string.Format("Error - Trace start address must be 0x00000 to 0x{0:X5}", ES0003Constants.TRACEBUF_SIZE);
            MessageDialogModel model = new MessageDialogModel
            {
               Title = "Script Warning",
               Text = text,
               IconType = MessageDialogIconEnum.Warning,
               ButtonType = MessageDialogButtonEnum.OK
            };
            MessageDialogManager.Show(model);
         }
         else
         {
            // Steps forward one block and wraps past the end. With the same sizes as above, start
            // 28 would become 0 and 12 would become 16.
            StartAddress = (_startAddress + ES0003Constants.TRACEBLOCK_SIZE) % ES0003Constants.TRACEBUF_SIZE;
            ReadData(_startAddress);
         }
      }

      /// <summary>
      /// Asks the board for one block of TRACEBLOCK_SIZE entries at the current StartAddress, then
      /// rebuilds the table from whatever list the board returned.
      /// </summary>
      private void ReadData(int startAddress)
      {
         int actualDataSize = 0;

         List<TTraceData> traceData = new List<TTraceData>();

         // The block size is cast to ushort for the board call, so it has to fit in 16 bits.
         bool isRead = _boardControl.ReadTraceData(_startAddress,
                                                   (ushort)ES0003Constants.TRACEBLOCK_SIZE,
                                                   ref traceData,
                                                   ref actualDataSize);

         // The rows are replaced on their own thread; a failed read leaves the table empty.
         _synchronizationContext.Post(o =>
         {
            TraceRegisters.Clear();
            foreach (TTraceData t in traceData)
            {
               // Address has at least two hex digits. Data shows two hex digits for one-byte
               // accesses and four otherwise: 0x3A reads "3A" with BytesPerAccess 1 and "003A"
               // with 2.
               TraceRegisters.Add(new TraceModel
               {
                  Id = t.Id.ToString(),
                  Timestamp = t.Timestamp.ToString(),
                  CBus = t.CBus.ToString(),
                  Device = t.Device.ToString(),
                  Address = t.Address.ToString("X2"),
                  BytesPerAccess = t.BytesPerAccess.ToString(),
                  Access = t.IsWrite ? "W" : "R",
                  Data = t.Data.ToString(t.BytesPerAccess == 1 ? "X2" : "X4")
               });
            }
         }, null);

         // The warning comes after the post, and either way the previous block's rows are cleared.
         if (!isRead)
         {
            string text = "Error - Unable to communicate with PE0003 kit\n" +
                          "Check connections and restart the program";
            MessageDialogModel model = new MessageDialogModel
            {
               Title = "Script Warning",
               Text = text,
               IconType = MessageDialogIconEnum.Warning,
               ButtonType = MessageDialogButtonEnum.OK
            };
            MessageDialogManager.Show(model);
         }
      }

      #endregion
   }
}
