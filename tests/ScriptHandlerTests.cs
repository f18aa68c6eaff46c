/*
 * Tests the script handler end to end. Each test builds a handler over a `PE0003Board` that
 * reaches the test's `_board` through the static `Pe0003StandIn.Attached`. The test queues
 * incoming packets with `Send`, loads and runs a compiled script, and waits for the stop reported
 * through the status event. It then checks the frames the board recorded and the text the handler
 * wrote to its console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using MELLATRA.Business;
using MELLATRA.NorralinScriptHandler;
using Xunit;

namespace MELLATRA.Tests
{
    public class ScriptHandlerTests
    {
        /// <summary>
        /// The tests read `Frames` as the frames written to the board, with the command byte first,
        /// and `Send` as the packets the handler will read back.
        /// </summary>
        private readonly Pe0003StandIn _board = new Pe0003StandIn();
        private readonly ScriptHandler _handler;
        private readonly List<string> _console = new List<string>();
        /// <summary>
        /// Volatile because `WaitFor` polls it on the test thread while the status event sets it.
        /// </summary>
        private volatile bool _stopped;

        public ScriptHandlerTests()
        {
            // `Attached` is static, so each test instance points it at its own board before the
            // handler is built.
            Pe0003StandIn.Attached = _board;
            _handler = new ScriptHandler(new PE0003Board(new UsbFtdi()));
            // Both this handler and `Console()` lock the list so a snapshot never sees it
            // half-updated.
            _handler.AddConsoleTextEvent += (o, e) => { lock (_console) _console.Add(e.Text); };
            // A status change seen while `IsRunning` is false counts as the script's stop.
            _handler.ScriptStatusInfoEvent += (o, e) => { if (!_handler.IsRunning) _stopped = true; };
        }

        /// <summary>
        /// Polls every 10 ms and fails the test through the assertion once 10 seconds pass without
        /// the condition holding.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(10);
            }
        }

        private string[] Console()
        {
            lock (_console) return _console.ToArray();
        }

        /// <summary>Loads the script, puts the packets on the line, runs it and waits for its stop.</summary>
        private void Run(string[] script, params byte[][] packets)
        {
            _handler.LoadScript(ScriptParserTests.WriteScript(script));
            // Packets are queued before `RunScript`, so they are already waiting when the running
            // script reads them.
            foreach (byte[] packet in packets) _board.Send(packet);
            _handler.RunScript();
            _handler.ScriptMain();
            WaitFor(() => _stopped);
        }

        private List<byte> Commands()
        {
            return _board.Frames.Select(f => f[0]).ToList();
        }

        [Fact]
        public void RunsAScriptUntilTheBoardReportsItFinished()
        {
            _handler.LoadScript(ScriptParserTests.WriteScript("n word 0", "\tadd 1, n", "\tdisp \"done\""));
            Assert.True(_handler.IsReady);
            // Loading alone writes three frames, one 0x80 then two 0x81, before any run command.
            Assert.Equal(new byte[] { 0x80, 0x81, 0x81 }, Commands());
            // the last frame carries the end-of-script command 53 as its first word
            Assert.Equal(new byte[] { 0, 53 }, _board.Frames[2].Skip(1).Take(2));
            Assert.Equal(15, _board.Frames[0].Length);

            _handler.RunScript();
            _handler.ScriptMain();
            WaitFor(() => _stopped);

            // Running appends run, stop and trace-check frames after the three load frames.
            Assert.Equal(new byte[] { 0x80, 0x81, 0x81, (byte)CommandSentToPE0003.MSGRUN,
                                      (byte)CommandSentToPE0003.MSGSTOP, (byte)CommandSentToPE0003.MSGCHECKTRACE }, Commands());
            Assert.Contains("Script finished", Console());
            Assert.False(_handler.IsRunning);
            Assert.False(_handler.HasTraceData);
        }

        [Fact]
        public void AScriptWithErrorsIsListedAndNeitherSentNorRun()
        {
            _handler.LoadScript(ScriptParserTests.WriteScript("\tfoo 1", "\tadd 1"));
            _handler.RunScript();

            Assert.Equal(new[] { "Number of errors 2", "line 1 - Wrong command ", "line 2 - Wrong number of parameters" },
                         Console());
            // A script with errors writes nothing to the board, not even the load frames.
            Assert.Empty(_board.Frames);
            Assert.False(_handler.IsRunning);
        }

        [Fact]
        public void DisplayPacketsPrintTheirValueInThePlaceholderFormat()
        {
            // In each disp packet the third byte picks the string by its number, 0 to 3 for a to
            // d, and the last two bytes are the value read big-endian: 0x01,0x2C gives 300.
            Run(new[] { "\tdisp \"a %d\"", "\tdisp \"b %5d\"", "\tdisp \"c %x\"", "\tdisp \"d %.1f\"" },
                new byte[] { 126, 7, 0, 0x01, 0x2C }, new byte[] { 126, 7, 1, 0, 42 }, new byte[] { 126, 7, 2, 0, 255 },
                new byte[] { 126, 7, 3, 0, 12 });

            Assert.Equal(new[] { "a 300", "b    42", "c ff", "d 12", "Script finished" }, Console());
        }

        [Fact]
        public void ADialogEntryIsAnsweredWithTheTypedValue()
        {
            string shown = null;
            _handler.DisplayScriptDialogEvent += (o, e) =>
            {
                shown = e.Type + " " + e.Text + " " + e.InputText;
                // Answers from inside the event, so the reply arrives while the handler is still
                // waiting on the dialog.
                _handler.DialogResponseHandler(this, new ScriptDialogResponseEventArgs("-5", true));
            };
            Run(new[] { "n word 0", "\tdialogentry \"value\", n" }, new byte[] { 126, 88, 0, 0x01, 0x2C });

            Assert.Equal("DIALOGENTRY value 300", shown);
            byte[] resume = _board.Frames.Single(f => f[0] == (byte)CommandSentToPE0003.MSGRESUME);
            // -5 goes out as 0xFF,0xFB, its 16-bit two's complement.
            Assert.Equal(new byte[] { 0x84, 0xFF, 0xFB, 0, 0, 0, 0 }, resume);
            Assert.Contains("Script finished", Console());
        }

        [Fact]
        public void ANonNumberTypedInADialogEntryAbortsTheScript()
        {
            _handler.DisplayScriptDialogEvent += (o, e) =>
                _handler.DialogResponseHandler(this, new ScriptDialogResponseEventArgs("abc", true));
            Run(new[] { "n word 0", "\tdialogentry \"value\", n" }, new byte[] { 126, 88, 0, 0, 0 });

            Assert.Equal(new[] { "Error in dialog entry", "Script aborted..." }, Console());
            Assert.DoesNotContain(_board.Frames, f => f[0] == (byte)CommandSentToPE0003.MSGRESUME);
            // A failed dialog entry sends stop instead of resume.
            Assert.Contains(_board.Frames, f => f[0] == (byte)CommandSentToPE0003.MSGSTOP);
        }

        [Fact]
        public void AScriptErrorPacketPrintsTheRuntimeErrorWithItsLineAndAborts()
        {
            Run(new[] { "\tdisp \"x\"" }, new byte[] { 126, 99, 8, 12, 0 });

            Assert.Equal(new[] { "\r\nError Invalid jump destination at line 12", "Script aborted..." }, Console());
            Assert.Contains(_board.Frames, f => f[0] == (byte)CommandSentToPE0003.MSGSTOP);
        }

        [Fact]
        public void StoreAndCloseShipsWriteTheValuesToTheScriptsOutputFile()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(dir);
            string file = System.IO.Path.Combine(dir, "out.bin");
            // The many-store packet is a fixed 255 bytes after its two header bytes; only the
            // first five are filled.
            byte[] storeMany = new byte[2 + 255];
            storeMany[0] = 126;
            storeMany[1] = (byte)CommandSentToPE0003.MSGSTOREMANY;
            new byte[] { 2, 0xBE, 0xEF, 0x01, 0x02 }.CopyTo(storeMany, 2);

            Run(new[] { "\tfopenw \"" + file + "\"" },
                new byte[] { 126, 4, 0, 0, 0, 0, 0 },
                new byte[] { 126, (byte)CommandSentToPE0003.MSGSTORE, 1, 0x00, 0xAB },
                new byte[] { 126, (byte)CommandSentToPE0003.MSGSTORE, 2, 0x12, 0x34 },
                storeMany,
                new byte[] { 126, (byte)CommandSentToPE0003.MSGFILECLOSE });

            // The first store with count 1 writes only the low byte 0xAB, the count 2 store writes
            // both bytes, and the many-store with count 2 writes four bytes.
            Assert.Equal(new byte[] { 0xAB, 0x12, 0x34, 0xBE, 0xEF, 0x01, 0x02 }, System.IO.File.ReadAllBytes(file));
            Assert.Contains("Script finished", Console());
        }

        [Fact]
        public void OpeningAWavFileForReadingTakesTheRateAndChannelsFromItsPacket()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".wav");
            // Only the file's existence and its 44 bytes matter; the contents are all zero.
            System.IO.File.WriteAllBytes(file, new byte[44]);

            Run(new[] { "\tfopenr \"" + file + "\", \"r\"", "\tdisp \"after\"" },
                new byte[] { 126, 3, 0, 0x00, 0xAC, 0x44, 1 }, new byte[] { 126, 7, 2, 0, 0 });

            Assert.Equal(new[] { "after", "Script finished" }, Console());
        }
    }
}
