/*
 * Runs a script on the PE0003 board over the FTDI USB link. LoadScript parses a script file and,
 * only when the parser reports no errors, sends every parsed command to the board; RunScript then
 * sends the run command. ScriptMain starts a thread-pool loop that reads the board's reply bytes
 * one at a time through a 256-byte cache and frames them into packets: start byte 126, a message
 * ID, then a fixed number of data bytes taken from a length table. Each packet goes to a handler
 * that raises console, dialog or error events, or opens a file. Dialog handlers hold the reading
 * thread until DialogResponseHandler delivers the user's answer, then send a resume frame. A
 * finished or error packet cancels the loop's token, and the loop then closes any open file and
 * calls RunStopScript, which stops the board, checks for trace data and raises the trace and
 * status events.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using FTD2XX_NET;

using MELLATRA.Business;
using MELLATRA.Common.Helpers;
using MELLATRA.NorralinScriptHandler.Components;
using MELLATRA.NorralinScriptHandler.ParserTools;
using MELLATRA.NorralinScriptHandler.Models;


namespace MELLATRA.NorralinScriptHandler
{
    /// <summary>
    /// One instance serves one board; its flags and dialog fields are read and written both by the
    /// caller's thread and by the reading thread that ScriptMain starts.
    /// </summary>
    public class ScriptHandler
    {

        private PE0003Board     _boardControl;

        private ScriptParser    _parser;
        private string          _filename;

        /// <summary>
        /// Set by RunScript and cleared only by RunStopScript after a successful stop and trace
        /// check; RunStopScript does nothing while it is false.
        /// </summary>
        private bool            _isRunning;
        private bool            _isSuccess;
        /// <summary>
        /// True only from a LoadScript without parser errors until the next run command is written
        /// successfully, so RunScript sends nothing unless a script was loaded since the last run.
        /// </summary>
        private bool            _isReady;
        /// <summary>
        /// Filled by the board's trace check in RunStopScript; Reset leaves it unchanged.
        /// </summary>
        private bool            _hasTraceData;
        private bool            _exitScript;
        /// <summary>
        /// The read loop runs while both exit flags are false; _exitScriptThread becomes true when
        /// the loop sees its token cancelled, and that flag makes the code after the loop call
        /// RunStopScript.
        /// </summary>
        private bool            _exitScriptThread;

        private ScriptFileController    _fileController;


        //
        // Core Events
        public EventHandler                                 ScriptTraceInfoEvent;
        /// <summary>
        /// Raised with null args when a run starts and again after a successful stop;
        /// ScriptTraceInfoEvent above is raised only after the stop's trace check succeeds.
        /// </summary>
        public EventHandler                                 ScriptStatusInfoEvent;
        /// <summary>
        /// Carries all console output, script errors included; for packet handlers it is raised on
        /// the reading thread, so subscribers run on that thread.
        /// </summary>
        public EventHandler<ConsoleTextEventArgs>           AddConsoleTextEvent;
        /// <summary>
        /// Raised for the three dialog packets; the reading thread then waits until
        /// DialogResponseHandler is called, so every subscriber's dialog must end in that call.
        /// </summary>
        public EventHandler<ScriptDialogEventArgs>          DisplayScriptDialogEvent;
        public EventHandler                                 ClearConsoleTextEvent;
        public EventHandler<ProjectMessageBoxEventArgs>     ScriptMessageBoxEvent;
        /// <summary>
        /// Raised with a null sender whenever a frame to the board cannot be written.
        /// </summary>
        public EventHandler<ProjectMessageBoxEventArgs>     ScriptMessageForceCloseAppEvent;
        public EventHandler                                 ScriptForceCloseAppEvent;


        //
        // Task & Threading
        private CancellationTokenSource     _ctSource;
        /// <summary>
        /// Polled by the read loop; StopScript cancels and disposes its source, and that is how
        /// every finish and abort path ends the loop.
        /// </summary>
        private CancellationToken           _ct;
        /// <summary>
        /// Taken from the thread that constructs the handler; it is null when that thread has no
        /// synchronization context.
        /// </summary>
        private SynchronizationContext      synchronizationContext;


        //
        // USB SCRIPT COMMANDS
        private Dictionary<int, int>        _scriptMessages;

        /// <summary>
        /// DialogResponseHandler fills these three; the dialog packet handlers clear
        /// _dialogResponseProcessed before raising the dialog and read the other two once it turns
        /// true.
        /// </summary>
        private string                      _dialogResponseText;
        private volatile bool               _dialogResponseProcessed;
        private bool                        _dialogYesButtonClicked;


        private static uint      LIST_MAX_LINES  = 500;
        private static uint      MAX_COMMANDS    = 4096;
        private static uint      MAX_STRING_LEN  = 64;
        /// <summary>
        /// PortRdBytes treats a larger receive queue as an error and reads nothing from it.
        /// </summary>
        private static uint      MAX_QUEUE_RX    = 49151;
        /// <summary>
        /// At most this many bytes are taken from the driver per refill; the cache array is
        /// allocated once and reused for every refill.
        /// </summary>
        private static int       USB_CACHE_SIZE  = 256;
        private byte[]           _usbCache       = new byte[USB_CACHE_SIZE];

        /// <summary>
        /// Count of valid bytes in _usbCache and the index of the next one to hand out; when the
        /// two are equal the cache is empty and the next read refills it.
        /// </summary>
        private uint             _usbCacheLevel = 0;
        private uint             _usbReadCacheIndex = 0;



        
        // placeholders - replacement vars
        private bool hasSign = false;
        private bool hasPrecedingZero = false;
        private bool hasNumber = false;
        private bool hasPointNumber = false;



        /// <summary>
        /// InitSync records the creating thread's context, then the parser, the file controller and
        /// the message-length table are built, all before any script can be loaded.
        /// </summary>
        public ScriptHandler(PE0003Board boardControl)
        {
            _boardControl = boardControl;
            InitSync();

            InitScriptHandler();
            InitScriptMessages();
        }



        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }



        // Control
        private void InitScriptHandler()
        {
            _exitScript         = false;
            _exitScriptThread   = false;

            _fileController     = new ScriptFileController();
            _parser             = new ScriptParser();

            _isRunning          = false;
            _isSuccess          = false;
            _isReady            = false;
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public bool IsSuccess
        {
            get { return _isSuccess; }
        }

        public bool IsReady
        {
            get { return _isReady; }
        }

        public bool HasTraceData
        {
            get { return _hasTraceData; }
        }

        /// <summary>
        /// LoadScript checks this right after parsing to decide whether the commands are sent.
        /// </summary>
        public bool HasErrors
        {
            get { return _parser.Errors.Count > 0; }
        }


        /// <summary>
        /// Clears the run and dialog state; the parser, the file controller, the token source and
        /// _hasTraceData keep their values.
        /// </summary>
        public void Reset()
        {
            _exitScript             = false;
            _exitScriptThread       = false;

            _isRunning              = false;
            _isSuccess              = false;
            _isReady                = false;

            _dialogResponseText     = "";
            _dialogResponseProcessed= false;
            _dialogYesButtonClicked = false;
        }


        /// <summary>
        /// Each call makes a new token source and starts the read loop on the thread pool. The
        /// token passed to Task.Run only prevents a start that has not happened yet, so a running
        /// loop ends by polling _ct. As an async void method it gives the caller no Task to await.
        /// </summary>
        public async void ScriptMain()
        {
            _ctSource = new CancellationTokenSource();
            _ct = _ctSource.Token;

            _exitScriptThread = false;

            _exitScript = false;

            await Task.Run(() =>
            {
                ScriptMainThread();
            }, _ct);
        }




        //
        // AXI-usb PE0003 SCRIPT PROCESSING

        public void ScriptMainThread()
        {
            // State 0 waits for the start byte 126, state 1 takes the message ID and looks up its
            // data length, and state 2 collects that many data bytes. packetBuffer ends up as
            // [length, ID, data...]; its 258 bytes fit the largest table length of 255 plus the
            // two header bytes.
            byte            dataRead = 0;
            ushort          nDataBytesAvailable = 0;
            long            nBytesRxTotal = 0;

            uint            nPacketDetectState = 0;
            uint            nPacketDetectCount = 0;
            int             nMessageType = 0, nMessageSize = 0;
            bool            readyToProcess = false;

            byte[]          packetBuffer = new byte[258];
            
            


            // Each pass reads and handles at most one byte.
            while(!_exitScript && !_exitScriptThread)
            {
                // StopScript cancels the token for finish, error and abort packets; setting
                // _exitScriptThread here is what makes the code after the loop call RunStopScript.
                if (_ct.IsCancellationRequested)
                {
                    _exitScriptThread = true;
                    break;
                }
                


                // False means an empty receive queue or a USB error; either way no byte was
                // consumed and the loop goes back to the cancellation check.
                if (!PortRdBytes(ref dataRead, ref nDataBytesAvailable))
                {
                    continue;
                }

                if (nDataBytesAvailable==0)
                {
                    WaitTime(10);
                    continue;
                }


                nBytesRxTotal++;
                switch (nPacketDetectState)
                { 
                    // wait for start character 126
                    case 0:
                        // Bytes before a start byte are dropped, so after a bad or partial frame
                        // the loop resynchronises on the next 126.
                        if (dataRead == 126)
                        {
                            nPacketDetectState = 1;
                        }
                        break;

                    // wait for find a valid command at 2nd character
                    case 1:
                        // The byte after 126 must be a key in _scriptMessages; an unknown ID drops
                        // the frame and the loop goes back to waiting for 126.
                        bool found = GetMessageType(dataRead, ref nMessageType, ref nMessageSize);

                        // checking
                        if (!found)
                        {
                            TriggerThreadError(ThreadErrorTypeEnum.WRONG_COMMAND_MESSAGE);
                            nPacketDetectState = 0;
                            continue;
                        }


                        // 1st byte: dataLength
                        // 2nd byte: command message ID
                        // 3 ... n: the rest data packet if exists

                        packetBuffer[0] = (byte)nMessageSize;       // we do not count command
                        packetBuffer[1] = (byte)nMessageType;

                        nPacketDetectState = 2;
                        nPacketDetectCount = 0;


                        // special cases for USB
                        if (nMessageType == 126)
                        {
                            nPacketDetectState = 1;
                        }
                        else
                        // no packet
                        if (nMessageType == -1)
                        {
                            nPacketDetectState = 0;
                        }
                        else
                        // zero packet message
                        if (nPacketDetectCount == nMessageSize)
                        {
                            // IDs with table length 0, such as clear display, are complete as soon
                            // as the ID arrives, because nPacketDetectCount is still 0 here.
                            nPacketDetectState = 0;
                            readyToProcess = true;
                            // need to process this message;
                        }
                        break;

                        
                        
                    // process all bytes following command until it reach packetSize
                    // need to move data around for mulitple message byte (some string value need to 
                    // transfer 2 bytes etc 
                    case 2:
                        // Data byte k goes to packetBuffer[k + 2]. Example: a display frame 126,
                        // ID, 7, 0x01, 0x2C with table length 3 leaves packetBuffer as [3, ID, 7,
                        // 0x01, 0x2C] and is handled after its third data byte.
                        packetBuffer[nPacketDetectCount + 2] = dataRead;
                        nPacketDetectCount++;


                        // detect if message are parsed.
                        if (nPacketDetectCount == packetBuffer[0])
                        {
                            nPacketDetectState = 0;
                            readyToProcess = true;
                            // need to process this message;
                        }

                        break;
                }


                // Handlers run on this thread, so while a dialog handler waits for the user, no
                // more bytes are read.
                if (readyToProcess)
                {
                    readyToProcess = false;
                    PacketInterpreter(ref packetBuffer, ref nPacketDetectCount);
                }
                
            }



            // force close File
            if(_fileController.IsOpen)
            {
                // This runs on every loop exit, even when a handler has already closed the file.
                _fileController.Close();
            }



            // auto-exit if on script finished event
            if (_exitScriptThread)
            {
                // Only a loop that ended by cancellation calls RunStopScript, and that call stops
                // the board only when a run is active.
                RunStopScript();
            }
            
        }

        /// <summary>
        /// Dispatches one framed packet by the ID in packetBuffer[1]; an ID with no case is
        /// dropped, and the return value is always false.
        /// </summary>
        private bool PacketInterpreter(ref byte[] packetBuffer, ref uint nPacketDetectCount)
        {
            // 1st byte: packetSize
            // 2nd byte: command message ID
            // 3 ... n: the rest data packet if exists

            int     nValue;


            // nValue is the big-endian word at buffer indexes 3 and 4, so 0x01, 0x2C gives 300. In
            // shorter packets these indexes still hold bytes left from an earlier packet.
            nValue = ((packetBuffer[3] << 8) + packetBuffer[4]);

            switch (packetBuffer[1])
            {
                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGDISPLAY:
                    {
                        RunPacketDisplay(packetBuffer, nValue);
                    }
                    break;

                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGDIALOGBOX:
                    {
                        RunPacketDialog(packetBuffer, nValue);
                    }
                    break;

                case (int)ScriptParserTables.CMDASCISCRIPTMSG.DIALOGYESNO:
                    {
                        RunPacketDialogYesNo(packetBuffer, nValue);
                    }
                    break;

                case (int)ScriptParserTables.CMDASCISCRIPTMSG.DIALOGENTRY:
                    {
                        RunPacketDialogEntry(packetBuffer, nValue);
                    }
                    break;

                // error
                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGSCRIPTERROR:
                    {
                        RunPacketScriptError(packetBuffer, nValue);
                    }
                    break;


                // device actions
                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGCLEARDISPLAY:
                    {
                        RunPacketClearDisplay(packetBuffer, nValue);
                    }
                    break;


                // script finished
                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGSCRIPTFINISHED:
                    {
                        RunPacketScriptFinished(packetBuffer, nValue);
                    }
                    break;



                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGFILEOPENR:
                    {
                        RunPacketFileOpenR(packetBuffer, nValue);
                    }
                    break;

                case (int)ScriptParserTables.CMDASCISCRIPTMSG.MSGFILEOPENW:
                    {
                        RunPacketFileOpenW(packetBuffer, nValue);
                    }
                    break;

                case (int)CommandSentToPE0003.MSGSTREAMMORE:
                    {
                        RunPacketStreamMore(packetBuffer, nValue);
                    }
                    break;

                case (int)CommandSentToPE0003.MSGSTORE:
                    {
                        RunPacketStore(packetBuffer, nValue);
                    }
                    break;

                case (int)CommandSentToPE0003.MSGFILECLOSE:
                    {
                        RunPacketFileClose(packetBuffer, nValue);
                    }
                    break;

                case (int)CommandSentToPE0003.MSGSTOREMANY:
                    {
                        RunPacketStoreMany(packetBuffer, nValue);
                    }
                    break;
            }


            return false;
        }

        
        /// <summary>
        /// Prints script string packetBuffer[2] after turning its printf-style placeholder into a
        /// .NET format item and filling that item with the unsigned 16-bit value at indexes 3 and
        /// 4. An unknown string number prints empty text. If conversion or formatting throws, the
        /// raw script text is printed instead.
        /// </summary>
        private void RunPacketDisplay(byte[] packetBuffer, int nValue)
        {
            
            try
            {
                string msg  = GetScriptString(packetBuffer[2]);

                try
                {
                    int nPlaceHolder                = 0;
                    bool foundPlaceHolder           = false;
                    char phType                     = ' ';
                    

                    // Every placeholder becomes format item 0, so a string with several
                    // placeholders shows the same value in each; phType is the letter of the first
                    // placeholder.
                    string csharpString = StringTranslatorToCSharp(msg, 0, out foundPlaceHolder, out phType);


                    // get value
                    nPlaceHolder = packetBuffer[4] &0xff;
                    // Example: bytes 0x80, 0x05 give 32773. The 'u' case prints 32773, but 'd' and
                    // 'i' throw in Convert.ToInt16 because the value is above 32767, so the raw
                    // string is printed instead.
                    nPlaceHolder = ((packetBuffer[3] & 0xff) << 8) | nPlaceHolder;

                    if (foundPlaceHolder)
                    {
                        // Letters that have a placeholder but no case below, such as 's' or 'o',
                        // leave ph empty, so the placeholder prints as nothing.
                        string ph = "";

                        switch (phType)
                        {
                            case 'b':
                                // 'b' gives 16 binary digits, so 5 becomes 0000000000000101. 'x'
                                // and 'X' both give lowercase hex with no padding, so 255 becomes
                                // ff.
                                ph = Convert.ToString(nPlaceHolder, 2).PadLeft(16, '0');
                                break;

                            case 'x':
                                ph = Convert.ToString(nPlaceHolder, 16);
                                break;

                            case 'X':
                                ph = Convert.ToString(nPlaceHolder, 16);
                                break;

                            case 'u':
                                ph = Convert.ToUInt16(nPlaceHolder).ToString();
                                break;

                            case 'd':
                                ph = Convert.ToInt16(nPlaceHolder).ToString();
                                break;

                            case 'i':
                                ph = Convert.ToInt16(nPlaceHolder).ToString();
                                break;

                            case 'f':
                                // The floating-point letters print the integer value as a double,
                                // so 12 prints as 12; 'c' prints the character whose code is the
                                // value.
                                ph = Convert.ToDouble(nPlaceHolder).ToString();
                                break;

                            case 'F':
                                ph = Convert.ToDouble(nPlaceHolder).ToString();
                                break;

                            case 'e':
                                ph = Convert.ToDouble(nPlaceHolder).ToString();
                                break;

                            case 'E':
                                ph = Convert.ToDouble(nPlaceHolder).ToString();
                                break;

                            case 'c':
                                ph = Convert.ToChar(nPlaceHolder).ToString();
                                break;
                        }

                        // ph is already a string, so only the alignment part of the format item
                        // has an effect; text after ':' does not apply to a string argument.
                        // Example: "V=%5d" with 42 becomes "V={0,5:d}" and prints "V=   42".
                        csharpString = string.Format(csharpString, ph);
                    }


                    SendAddConsoleTextEvent(csharpString);
                }
                catch (Exception ex)
                {
                    SendAddConsoleTextEvent(msg);
                }
            }
            catch (Exception ex)
            {
                string msg = "Error processing placeholder string";
                SendAddConsoleTextEvent(msg);
            }
        }

        /// <summary>
        /// Shows a DIALOG-type message and holds the reading thread until the answer arrives, then
        /// sends the resume frame so the board continues the script. Any exception, including one
        /// thrown by an event subscriber, prints an error line and aborts the script.
        /// </summary>
        private void RunPacketDialog(byte[] packetBuffer, int nValue)
        {
            try
            {
                string dialogMsg            = GetScriptString(packetBuffer[2]);
                _dialogResponseProcessed    = false; 

                // wait here for load dialogue to be processed and script to be resumed
                SendDisplayScriptDialogEvent(ScriptDialogTypeEnum.DIALOG, dialogMsg,"");
                // DialogResponseHandler must be called once for every dialog raised; if it is not,
                // this loop never ends and no more packets are read.
                while(!_dialogResponseProcessed){}


                // The resume frame is the start byte, MSGRESUME and three zero words, 8 bytes in
                // all, because len 6 covers only the first three of the six words.
                ushort[] tempPacket     = new ushort[6];
                if (!WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGRESUME, tempPacket, 6))
                {
                    string txt              = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                    string caption          = "Script Error";
                    SendScriptForceCloseAppEvent(txt, caption, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                string msg = "Error processing dialogs";
                SendScriptError(msg);
                AbortScriptHandler();
            }

        }

        /// <summary>
        /// Uses the same handshake as RunPacketDialog; the first resume word carries the answer, 1
        /// for Yes and 0 for No.
        /// </summary>
        private void RunPacketDialogYesNo(byte[] packetBuffer, int nValue)
        {
            try
            {
                string dialogMsg            = GetScriptString(packetBuffer[2]);
                _dialogResponseProcessed    = false;


                // wait here for load dialogue to be processed and script to be resumed
                SendDisplayScriptDialogEvent(ScriptDialogTypeEnum.DIALOGYESNO, dialogMsg, "");
                while (!_dialogResponseProcessed) { }


                ushort[] tempPacket         = new ushort[6];
                if (_dialogYesButtonClicked)
                {
                    tempPacket[0]           = 1;
                    tempPacket[1]           = 0;
                }
                else
                {
                    tempPacket[0]           = 0;
                    tempPacket[1]           = 0;
                }

                if (!WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGRESUME, tempPacket, 6))
                {
                    string txt              = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                    string caption          = "Script Error";
                    SendScriptForceCloseAppEvent(txt, caption, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                string msg = "Error processing dialogs";
                SendScriptError(msg);
                AbortScriptHandler();
            }

        }

        /// <summary>
        /// Shows a numeric entry dialog filled in with the unsigned word at indexes 3 and 4 (0x01,
        /// 0x2C shows 300) and returns the typed number in the first resume word.
        /// </summary>
        private void RunPacketDialogEntry(byte[] packetBuffer, int nValue)
        {
            try
            {
                string dialogMsg    = GetScriptString(packetBuffer[2]);

                int nInitialVal     = packetBuffer[3];       
                nInitialVal         = ( nInitialVal <<8 ) | packetBuffer[4]; 

                


                _dialogResponseProcessed = false;


                // wait here for load dialogue to be processed and script to be resumed
                SendDisplayScriptDialogEvent(ScriptDialogTypeEnum.DIALOGENTRY, dialogMsg, nInitialVal.ToString());
                while (!_dialogResponseProcessed) { }

                // The typed text must parse as a signed 16-bit number from -32768 to 32767. Empty,
                // non-numeric or out-of-range text throws, which prints an entry error and aborts
                // the script. The parse runs even when Yes was not clicked.
                int nDialogValue    = Int16.Parse(_dialogResponseText);

                ushort[] tempPacket = new ushort[6];
                if (_dialogYesButtonClicked)
                {
                    // The signed value is sent as its 16-bit pattern, so -5 goes out as 0xFFFB;
                    // without Yes the board gets 0.
                    tempPacket[0]   = (ushort)nDialogValue;
                }
                else
                {
                    tempPacket[0] = 0;
                    tempPacket[1] = 0;
                }


                if (!WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGRESUME, tempPacket, 6))
                {
                    string txt              = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                    string caption          = "Script Error";
                    SendScriptForceCloseAppEvent(txt, caption, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                string msg = "Error in dialog entry";
                SendScriptError(msg);
                AbortScriptHandler();
            }

        }

        /// <summary>
        /// Points the file controller at script string packetBuffer[2] in read mode, applies the
        /// WAV header fields when the controller reports the WAV type, and then opens the file. Any
        /// exception prints an error and aborts the script.
        /// </summary>
        private void RunPacketFileOpenR(byte[] packetBuffer, int nValue)
        {
            try
            {
                string filename             = GetScriptString(packetBuffer[2]);
                _fileController.Filename    = filename;
                _fileController.IsReadFile  = true;

                // wavfile
                if (_fileController.Type == ScriptFileTypeEnum.WAV)
                {
                    SetWavHeader(packetBuffer, nValue);
                }

                _fileController.Open();
            }
            catch (Exception ex)
            {
                string msg = "Error failed to open reading file";
                SendScriptError(msg);
                AbortScriptHandler();
            }
        }

        /// <summary>
        /// Same steps as RunPacketFileOpenR but in write mode. This ID's table length of 5 covers
        /// the string number, the three sample-rate bytes and the channel count that SetWavHeader
        /// reads.
        /// </summary>
        private void RunPacketFileOpenW(byte[] packetBuffer, int nValue)
        {
            try
            {
                string filename             = GetScriptString(packetBuffer[2]);
                _fileController.Filename    = filename;
                _fileController.IsWriteFile = true;


                // wavfile
                if (_fileController.Type == ScriptFileTypeEnum.WAV)
                {
                    SetWavHeader(packetBuffer, nValue);
                }

                _fileController.Open();
            }
            catch (Exception ex)
            {
                string msg = "Error failed to open writing file";
                SendScriptError(msg);
                AbortScriptHandler();
            }
        }

        private void RunPacketStreamMore(byte[] packetBuffer, int nValue)
        {
        }

        /// <summary>
        /// Writes one value to the open file: packetBuffer[2] is its size in bytes (1 or 2) and
        /// nValue the value.
        /// </summary>
        private void RunPacketStore(byte[] packetBuffer, int nValue)
        {
            _fileController.Write((ushort)nValue, packetBuffer[2]);
        }

        private void RunPacketFileClose(byte[] packetBuffer, int nValue)
        {
            _fileController.Close();
        }

        /// <summary>
        /// packetBuffer[2] counts the big-endian 16-bit values that follow from index 3 (at most
        /// 127); each is written as a 2-byte value.
        /// </summary>
        private void RunPacketStoreMany(byte[] packetBuffer, int nValue)
        {
            for (int i = 0; i < packetBuffer[2]; i++)
            {
                _fileController.Write((ushort)((packetBuffer[3 + 2 * i] << 8) | packetBuffer[4 + 2 * i]), 2);
            }
        }

        // device action
        private void RunPacketClearDisplay(byte[] packetBuffer, int nValue)
        {
            // Exceptions thrown by clear-console subscribers are ignored.
            try
            {
                SendClearConsoleTextEvent();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Looks up the runtime error text for the code in packetBuffer[2]. A text that contains
        /// {0} gets the number from packetBuffer[3] in that place, so 12 there prints as 12. Every
        /// outcome aborts the script; if the lookup or the format throws, only the abort line is
        /// printed.
        /// </summary>
        private void RunPacketScriptError(byte[] packetBuffer, int nValue)
        {
            try
            {
                byte    errorCode               = packetBuffer[2];
                string  msg                     = ScriptParserTables.RuntimeErrors[errorCode];

                if (HasParametersScriptMessage(msg))
                {
                    byte errorNo = packetBuffer[3];
                    msg = string.Format(msg, errorNo);
                }

                SendScriptError(msg);
                AbortScriptHandler();
            }
            catch (Exception ex)
            {
                AbortScriptHandler();
            }

        }

        /// <summary>
        /// Prints the finish line and cancels the loop; the loop then calls RunStopScript itself,
        /// so the board is stopped without any action by the caller.
        /// </summary>
        private void RunPacketScriptFinished(byte[] packetBuffer, int nValue)
        {
            try
            {
                // The text has no format items, so string.Format returns it unchanged.
                string msg = string.Format("Script finished", new string[] { });
                SendAddConsoleTextEvent(msg);

                StopScript();

            }
            catch (Exception ex)
            {
                AbortScriptHandler();
            }

        }


        /// <summary>
        /// Looks up a received ID in _scriptMessages. On a hit it returns the ID and its data
        /// length; on a miss it returns type -1 and length 0.
        /// </summary>
        private bool GetMessageType(byte data, ref int messageType, ref int messageSize)
        {
            bool found = _scriptMessages.ContainsKey(data);

            if (found)
            {
                messageType = data;
                messageSize = _scriptMessages[data];
                return true;
            }
            else
            {
                messageType = -1;
                messageSize = 0;
                return false;
            }
        }


        /// <summary>
        /// Returns one received byte per call, served from _usbCache; only when the cache is used
        /// up does it query the driver's receive queue and read up to 256 bytes. Example: with 300
        /// bytes queued, one refill takes 256, the next 255 calls use the cache, and the call after
        /// that refills with the remaining 44.
        /// </summary>
        private bool PortRdBytes(ref byte data, ref ushort nbytes)
        {
            UInt32 NumPacketBytes = 0;
            UInt32 nread = 0;
            nbytes = 0;

            // if no data remain
            // refill _usbCache
            if (_usbReadCacheIndex==_usbCacheLevel)
            {
                _usbCacheLevel = 0;
                _usbReadCacheIndex = 0;
                FTDI.FT_STATUS ftStatus = _boardControl.Usb.GetRxBytesAvailable(ref NumPacketBytes);

                // error catching
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    TriggerThreadError(ThreadErrorTypeEnum.USB_FAILED);
                    return false;
                }

                // The queue is left unread while it is over the limit, so the loop keeps retrying
                // as long as it stays that large.
                if (NumPacketBytes > MAX_QUEUE_RX)
                {
                    TriggerThreadError(ThreadErrorTypeEnum.MAX_QUEUE_RX);
                    return false;
                }

                // An empty queue returns false with nbytes still 0.
                if (NumPacketBytes == 0)
                    return false;


                _usbCacheLevel = NumPacketBytes;
                if (NumPacketBytes > USB_CACHE_SIZE)
                    _usbCacheLevel = (uint)USB_CACHE_SIZE;

                // get data
                UsbFtdiEnum res = _boardControl.Usb.ReadRxBuffer(ref _usbCache, ref nread, _usbCacheLevel, false);
                if (res != UsbFtdiEnum.FTDI_OK)
                {
                    TriggerThreadError(ThreadErrorTypeEnum.USB_FAILED);
                    return false;
                }

                // The first byte is returned at once and the index moves to 1, so the else branch
                // serves the rest of the cache on later calls.
                data = _usbCache[0];
                _usbReadCacheIndex++;			// 1
            }
            else
            {
                data = _usbCache[_usbReadCacheIndex++];
            }

            
            nbytes = 1;
            return true;
        }

        private void TriggerThreadError(ThreadErrorTypeEnum error)
        {
        }  



        private void InitSync()
        {
            synchronizationContext = SynchronizationContext.Current;
        }

        private void WaitTime(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Gives the number of data bytes that follow each message ID; the framing loop reads
        /// exactly that many before handling the packet. A wrong length here misframes later
        /// packets, because the loop then reads into the next frame.
        /// </summary>
        private void InitScriptMessages()
        {
            _scriptMessages = new Dictionary<int, int>();
            _scriptMessages[(int)ScriptParserTables.CMDASCISCRIPTMSG.MSGFILEOPENR]  = 5;
            _scriptMessages[(int)ScriptParserTables.CMDASCISCRIPTMSG.MSGFILEOPENW]  = 5;
            _scriptMessages[(int)CommandSentToPE0003.MSGFILECLOSE]      = 0;
            _scriptMessages[(int)CommandSentToPE0003.MSGCLEARDISPLAY]   = 0;
            _scriptMessages[(int)ScriptParserTables.CMDASCISCRIPTMSG.MSGDISPLAY]    = 3;

            _scriptMessages[(int)CommandSentToPE0003.MSGSTORE]          = 3;
            // 255 is the largest length that fits in the packetBuffer[0] byte.
            _scriptMessages[(int)CommandSentToPE0003.MSGSTOREMANY]      = 255;
            _scriptMessages[(int)CommandSentToPE0003.MSGDIALOGBOX]      = 3;
            _scriptMessages[(int)CommandSentToPE0003.DIALOGYESNO]       = 3;
            _scriptMessages[(int)CommandSentToPE0003.DIALOGENTRY]       = 3;
            _scriptMessages[(int)CommandSentToPE0003.MSGSTREAMMORE]     = 4;
            _scriptMessages[(int)CommandSentToPE0003.MSGSCRIPTFINISHED] = 3;
            _scriptMessages[(int)CommandSentToPE0003.MSGSCRIPTERROR]    = 3;
            // Mapping 126 lets framing state 1 accept a doubled start byte.
            _scriptMessages[126] = 0;
            _scriptMessages[-1] = 0;
        }

        /// <summary>
        /// Returns the first parsed string whose StringNo matches, or an empty string, so an
        /// unknown number from the board gives empty text and does not throw.
        /// </summary>
        private string GetScriptString(int stringNo)
        {
            TString scriptString = _parser.StringTable.FirstOrDefault(o => o.StringNo == stringNo);
            if (scriptString != null)
                return scriptString.Value;

            return "";
        }


        /// <summary>
        /// Rewrites each printf-style placeholder in str into a .NET format item, one placeholder
        /// per recursive call. Each call finds the first placeholder, replaces every identical copy
        /// of it, and recurses on the result until no placeholder is left. The replacement contains
        /// no '%', so later searches find only the remaining placeholders. foundPlaceHolder is true
        /// if any placeholder was replaced, and placeHolder is the first one's letter.
        /// </summary>
        private string StringTranslatorToCSharp(string str, int csharpPlaceHolderOrder, out bool foundPlaceHolder, out char placeHolder)
        {
            char    phType                  = ' ';
            int     ixStart                 = 0;
            int     ixEnd                   = 0;
            bool    isPH                    = false;

            placeHolder                     = phType;
            foundPlaceHolder                = false;
            isPH                            = HasStringPlaceHolders(str, out ixStart, out ixEnd, out phType);

            // no PH detected
            if (!isPH)
                return str;

            string  phStr                   = str.Substring(ixStart, ixEnd-ixStart);
            string  csharpStringPH          = PlaceHolderConversion(phStr, phType, csharpPlaceHolderOrder);
            str                             = str.Replace(phStr, csharpStringPH);
            csharpPlaceHolderOrder++;


            bool    hasParam                = false;
            char    foundParamType          = ' ';
            str                             = StringTranslatorToCSharp(str, csharpPlaceHolderOrder, out hasParam, out foundParamType);



            foundPlaceHolder = isPH | hasParam;
            placeHolder     = phType;
            return str;
        }

        /// <summary>
        /// Finds the first '%' not preceded by a backslash, then the first type letter from
        /// IsPlaceHolder after it; startIx is the '%' and endIx is one past the letter. Example:
        /// "T=%5d C" gives startIx 2, endIx 5 and placeholder 'd'. A second '%' before any letter
        /// cancels the candidate, so "%%" is not a placeholder, and the backslash before an escaped
        /// '%' stays in the printed text.
        /// </summary>
        private bool HasStringPlaceHolders(string str, out int startIx, out int endIx, out char placeholder)
        {
            int     strlen                  = Enumerable.Count(str);
            int     index                   = 0;

            bool    isPlaceHolder           = false;
            bool    hasPHInString           = false;
            startIx                         = 0;
            endIx                           = 0;
            placeholder                     = ' ';


            while (index < strlen)
            {
                char c = str[index];
                if (!isPlaceHolder)
                {
                    if (c == '%')
                    {
                        // escape %

                        // previous character
                        if (index > 0)
                        {
                            char previousChar = str[index - 1];
                            if (previousChar == '\\')
                            {
                                // escaped, not a placeholder
                            }
                            else
                            {
                                isPlaceHolder = true;
                                startIx = index;
                            }
                        }
                        else
                        {
                            isPlaceHolder = true;
                            startIx = 0;
                        }
                    }
                }
                else
                {
                    // still haven't found ending character
                    if (c == '%')
                    {
                        isPlaceHolder = false;
                    }

                    bool isPH = IsPlaceHolder(c);
                    if (isPH)
                    {
                        // found string placeHolder
                        hasPHInString = true;
                        placeholder = c;
                        endIx = index + 1;
                        break;
                    }
                }

                index++;
            }

            // false alarm - not a pH type
            if (!hasPHInString)
                isPlaceHolder = false;

            return isPlaceHolder;
        }

        private bool HasParametersScriptMessage(string msg)
        {
            return msg.Contains("{0}");
        }

        /// <summary>
        /// The first of these letters after '%' ends the placeholder, so in "50%, gain" the
        /// placeholder runs from '%' through the 'g'.
        /// </summary>
        private bool IsPlaceHolder(char c)
        {
            char[] tokens = new char[] { 'd','i','u','o','x','X','f','F','e','E','g','G','a','A','c','s','p','b' };
            return tokens.Contains(c);
        }

        /// <summary>
        /// Builds a format item from what lies between '%' and the type letter: the first run
        /// starting at a nonzero digit becomes the width, a leading '-' goes into its alignment,
        /// and the letter follows ':'. The item index is always 0. Examples: "%5d" gives
        /// "{0,5:d}", "%-5d" gives "{0,-5:d}", "%+d" gives "{0:d}", "%d" gives "{0}" and "%b"
        /// gives "{0:16}".
        /// </summary>
        private string PlaceHolderConversion(string str, char placeHolder, int csharpPlaceHolderOrder)
        {
            string      numberStr       = str;
            numberStr = numberStr.Trim('%');
            numberStr = numberStr.Trim(placeHolder);

            char        signType        = ' ';
            string      precedingStr    = "";
            string      precisionStr    = "";

            bool        hasSign         = false;
            bool        hasPrecedingZero= false;
            bool        hasPreceding    = false;
            bool        hasPrecision    = false;
            

            // x.x - only single value of actual data
            int         strLen          = Enumerable.Count(numberStr);
            int         index           = 0;

            while (index < strLen)
            {
                char c = numberStr[index];

                // preceding zero
                if (index == 0)
                {
                    if (c=='+' || c=='-')
                    {
                        hasSign     = true;
                        signType    = c;
                        index++;
                        continue;
                    }

                    if (c == '0')
                    {
                        hasPrecedingZero = true;
                    }
                }

                // procesing .xx
                if (c=='.')
                {
                    hasPrecision = true;
                    index++;
                    continue;
                }



                //
                // processing hasPrecision and other bytes
                if (!hasPrecision)
                {
                    if (hasPreceding)
                    {
                        precedingStr            += c.ToString();
                    }
                    else
                    {
                        if (IsNumber(c))
                        {
                            if (c!='0')
                            {
                                hasPreceding    = true;
                                precedingStr    += c.ToString();
                            }                            
                        }
                    }
                }
                else
                {
                    precisionStr                += c.ToString();
                }

                index++;
            }


            string csharpPlaceHolder = "{0";


          

            // format
            if ((hasSign | hasPrecedingZero | hasPreceding | hasPrecision))
            {

                // Only a width makes an alignment part; .NET takes no '+' there.
                if (hasPreceding) csharpPlaceHolder += ",";

                // parction
                if (hasSign && hasPreceding && signType == '-')
                {
                    csharpPlaceHolder += signType.ToString();
                }

                if (hasPreceding)
                {
                    int preValue = 0;
                    bool s = int.TryParse(precedingStr, out preValue);
                    if (s)
                        csharpPlaceHolder +=  preValue;
                    csharpPlaceHolder += ":";
                    csharpPlaceHolder += placeHolder.ToString();
                }
                else
                {
                    csharpPlaceHolder += ":" + placeHolder.ToString();
                }

                


                // preceding zero format
                if (hasPrecedingZero)
                {
                    int procValue = 0;
                    bool s = int.TryParse(precedingStr, out procValue);

                    if (s)
                        csharpPlaceHolder += procValue;
                }
            }
            else
            {
                
                switch (placeHolder)
                {
                    case 'b':
                        csharpPlaceHolder += ":16";
                        break;                      
                }
            }
            csharpPlaceHolder += "}";

            return csharpPlaceHolder;
        }

        private bool IsNumber(char c)
        {
            return Char.IsDigit(c);
        }

        /// <summary>
        /// Reads the WAV settings from the file-open packet. The channel count at index 6 must be 1
        /// for mono or 2 for stereo, and the sample rate is the big-endian 24-bit value at indexes
        /// 3 to 5, so 0x00, 0xAC, 0x44 gives 44100. Any other channel count or a zero rate prints
        /// an error, aborts the script and leaves the controller's WAV settings unchanged.
        /// </summary>
        private void SetWavHeader(byte[] packetBuffer, int nValue)
        {
            bool isStereo = false;
            int nSampRate = 0;


            // 0: length
            // 1: command
            // 2: stringNo
            // 3,4,5: sampleRate
            // 6: NumChannels

            if (packetBuffer[6] == 2)
                isStereo = true;
            else
            if (packetBuffer[6] == 1)
                isStereo = false;
            else
            {
                string msg = "Wav file wrong configure format (stereo).";
                SendScriptError(msg);
                AbortScriptHandler();
                return;
            }
            
            nSampRate = (packetBuffer[3] << 16) | (packetBuffer[4] << 8) | packetBuffer[5];
            if (!(nSampRate > 0))
            {
                string msg = "Wav file wrong configure format (sample rate).";
                SendScriptError(msg);
                AbortScriptHandler();
                return;
            }
            _fileController.SetWavFile(isStereo, nSampRate);
        }





        /// <summary>
        /// Parses the file from scratch. Only when there are no parser errors does it send every
        /// command to the board and mark the handler ready; with errors, the count and each error
        /// line go to the console and RunScript will do nothing.
        /// </summary>
        public void LoadScript(string filename)
        {
            // allows reloading of the same script
            _parser.ClearParser();
            _parser.ProcessScript(filename);

            if (HasErrors)
            {
                _isSuccess              = false;
                _isReady                = false;
                DisplayScriptParserErrors();
            }
            else
            {
                SendScriptToPE0003();
                _isSuccess              = true;
                _isReady                = true;
            }
        }

        /// <summary>
        /// Needs a successful LoadScript first. On success _isReady drops, so the same load cannot
        /// be run twice. If the run command cannot be written, the force-close event is raised and
        /// both _isRunning and _isReady stay true. Board replies are read only while the ScriptMain
        /// loop is running.
        /// </summary>
        public void RunScript()
        {
            if (_isReady)
            {
                _isRunning              = true;

                SendClearConsoleTextEvent();
                SendScriptStatusInfo();

                //
                // send play command
                if (!WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGRUN, null, 0))
                {
                    string txt          = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                    string caption      = "Script Error";
                    SendScriptForceCloseAppEvent(txt, caption, true);
                }
                else
                    _isReady = false; ;
            }
        }


        /// <summary>
        /// Closes the script file, then cancels the read loop's token and disposes and drops its
        /// source, so later calls skip that part. It does not stop the board; the loop does that
        /// through RunStopScript once it sees the cancellation.
        /// </summary>
        public void StopScript()
        {
            _fileController.Close();

            if (_ctSource != null)
            {
                _ctSource.Cancel();
                _ctSource.Dispose();
                _ctSource = null;
            }
        }

        public void AbortScriptHandler()
        {
            // only send incase error message is lost from device
            SendAddConsoleTextEvent("Script aborted...");

            StopScript();
        }


        /// <summary>
        /// Stops an active run: it sends the stop command, waits one second, asks the board whether
        /// trace data exists, then clears the running and exit flags and raises the trace and
        /// status events. If either board call fails, the force-close event is raised and
        /// _isRunning stays true. When called from the reading thread, the one-second wait holds
        /// that thread.
        /// </summary>
        public void RunStopScript()
        {
            if (_isRunning)
            {
                // force to stop and get data;
                if (!WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGSTOP, null, 0))
                {
                    string txt      = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                    string caption  = "Script Error";
                    SendScriptForceCloseAppEvent(txt, caption, true);
                }
                else
                {
                    // backup
                    System.Threading.Thread.Sleep(1000);

                    if (!_boardControl.CheckTraceData(ref _hasTraceData))
                    {
                        string txt      = "Error - Unable to communicate with PE0003 kit\nCheck connections and restart the program";
                        string caption  = "Script Error";
                        SendScriptForceCloseAppEvent(txt, caption, true);
                    }
                    else
                    {
                        _isRunning      = false;

                        _exitScript = false;
                        _exitScriptThread = false;

                        SendScriptTraceDataInfo();
                        SendScriptStatusInfo();
                    }
                }
            }
        }


        /// <summary>
        /// Prints the error count, then one line per parser error, built from its table text with
        /// the line number as {0}; any exception ends the listing without a message.
        /// </summary>
        private void DisplayScriptParserErrors()
        {
            // send errors to console
            
            try
            {
                string msg = string.Format("Number of errors {0}", _parser.Errors.Count());
                SendAddConsoleTextEvent(msg);

                foreach (ScriptError err in _parser.Errors)
                {
                    msg = string.Format(SCriptErrorTables.Errors[err.Type], err.LineNumber.ToString());
                    SendAddConsoleTextEvent(msg);
                }
            }
            catch (Exception ex)
            {
            }
        }




        //
        // USB CONTROL

        private bool WriteCommandToUSBPort(byte Command, ushort[] packetCommand, int len)
        {
            // Frames a command as start byte 126, the command byte, and len bytes taken from
            // packetCommand as big-endian words, then writes 2 + len bytes; the word 0x0102 goes
            // out as 0x01, 0x02. len counts bytes, so an odd len sends a final zero byte from the
            // fresh buffer, and a null array works only with len 0. The return value tells whether
            // the driver reported success.
            int                i = 0;
            byte[]             USBBuffer = new byte[2000 + 4];


            USBBuffer[0] = 126;
            USBBuffer[1] = Command;

            while (i < (len/2))
            {
                USBBuffer[(2 * i) + 2] = (byte)(packetCommand[i] >> 8);
                USBBuffer[(2 * i) + 2 + 1] = (byte)(packetCommand[i] & 0x00ff);
                i++;
            }

            UsbFtdiEnum res = _boardControl.Usb.WriteBytes(USBBuffer, (uint)(2 + len), false);
            if (res == UsbFtdiEnum.FTDI_OK)
                return true;
            else
                return false;
        }


        private ushort[] PackCommandForUSBPort(TCommand cmd)
        {
            // Packs a parsed command into seven words: the command code, then a type word and a
            // value word for each of Params[0] to Params[2], with zeros for a null parameter, sent
            // as 14 bytes. Params must have at least three entries or the loop throws.
            int l           = 0;
            int i           = 0;

            ushort[]        packetCmd = new ushort[7];

            packetCmd[i++]  = (ushort)cmd.CommandCode;
            while (l < 3)
            {
                TParameter param = cmd.Params[l];

                if (param != null)
                {
                    packetCmd[i++] = param.Type;
                    packetCmd[i++] = (ushort)param.Value;
                }
                else
                {
                    packetCmd[i++] = 0;
                    packetCmd[i++] = 0;
                }

                l++;
            }

            return packetCmd;
        }


        private TCommand GenerateExtraStopCommand()
        {
            // SendScriptToPE0003 appends this command after every script, so even an empty command
            // table sends one command.
            TCommand theCommand = new TCommand();
            theCommand.CommandCode = 53;        // end of script
            return theCommand;
        }







        //
        // UI CONTROL

        private void SendScriptTraceDataInfo()
        {
            if (ScriptTraceInfoEvent != null)
                ScriptTraceInfoEvent(this, null);
        }
        private void SendScriptStatusInfo()
        {
            if (ScriptStatusInfoEvent != null)
                ScriptStatusInfoEvent(this, null);
        }

        /// <summary>
        /// Text ending in a backslash followed by c is passed with IsNewLine false, and any other
        /// text with true; the text itself, those two characters included, is passed unchanged.
        /// Null text throws in EndsWith, but only when a subscriber is attached.
        /// </summary>
        private void SendAddConsoleTextEvent(string text)
        {
            if (AddConsoleTextEvent != null)
            {
                bool oneLine = true;
                string tmpString = text;

                if (tmpString.EndsWith("\\c"))
                    oneLine = false;

                AddConsoleTextEvent(this, new ConsoleTextEventArgs(text, oneLine));
            }
        }

        private void SendClearConsoleTextEvent()
        {
            if (ClearConsoleTextEvent != null)
            {
                ClearConsoleTextEvent(this, null);
            }
        }

        /// <summary>
        /// Errors go to the same console event as normal text and always as a full line.
        /// </summary>
        private void SendScriptError(string text)
        {
            if (AddConsoleTextEvent != null)
            {
                bool      oneLine = true;
                string    txt     = text;

                AddConsoleTextEvent(this, new ConsoleTextEventArgs(txt, oneLine));
            }
        }

        private void SendDisplayScriptDialogEvent(ScriptDialogTypeEnum type, string text, string inputText)
        {
            if (DisplayScriptDialogEvent != null)
                DisplayScriptDialogEvent(this, new ScriptDialogEventArgs(type, text, inputText));
        }

        private void SendScriptMessageBoxEvent(string text, string title, bool isError)
        {
            if (ScriptMessageBoxEvent != null)
                ScriptMessageBoxEvent(null, new ProjectMessageBoxEventArgs(text, title, isError));
        }

        private void SendScriptForceCloseAppEvent(string text, string title, bool isError)
        {
            if (ScriptMessageForceCloseAppEvent != null)
                ScriptMessageForceCloseAppEvent(null, new ProjectMessageBoxEventArgs(text, title, isError));
        }

        private void SendScriptForceCloseAppEvent()
        {
            if (ScriptForceCloseAppEvent != null)
                ScriptForceCloseAppEvent(this, null);
        }






        //
        // SCRIPT DIALOG RESPONSE HANDLER

        public void DialogResponseHandler(object o, ScriptDialogResponseEventArgs e)
        {
            // Releases the reading thread waiting in a dialog handler and may be called from any
            // thread. The text matters only for entry dialogs, where it is parsed as a 16-bit
            // number. The flag is set last, so the waiting thread reads this answer.
            _dialogResponseText         = e.Text;
            _dialogYesButtonClicked     = e.YesClicked;
            _dialogResponseProcessed    = true;
        }




        /////////////////////////////////////////
        //
        //  send script commands to device
        void SendScriptToPE0003()
        {
            // Sends the command table in order, the first command with MSGEXECCOMMAND and the rest
            // with MSGSENDCOMMAND, each as a 16-byte frame, then the extra end command. Example:
            // three commands go out as EXEC, SEND, SEND and a final SEND carrying code 53; an
            // empty table sends only that final frame.
            int              totalCommands       = Enumerable.Count(_parser.CommandTable);
            int              i                   = 0;

            
            while (i < totalCommands)
            {
                TCommand        cmd             = _parser.CommandTable[i];
                ushort[]        packetCmd       = PackCommandForUSBPort(cmd);

                if (i==0)
                {
                    WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGEXECCOMMAND, packetCmd, 14);
                }
                else
                {
                    WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGSENDCOMMAND, packetCmd, 14);
                }
                
                i++;
            }

            // send extra endofscript
            TCommand extraConfirmStop = GenerateExtraStopCommand();
            ushort[] packetCmdStop = PackCommandForUSBPort(extraConfirmStop);
            WriteCommandToUSBPort((byte)CommandSentToPE0003.MSGSENDCOMMAND, packetCmdStop, 14);
        }

    }
}
