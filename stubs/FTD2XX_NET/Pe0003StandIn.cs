/*
 * Plain stand-in for the PE0003 board, the device behind the FTDI stand-in; the board itself is
 * not rebuilt. It reads the frames the host writes (start byte 126, command byte, big-endian
 * words), keeps each one in Frames, and answers what the host waits for: the script run is
 * reported finished at once (scripts are not interpreted), CBus registers are kept per port and
 * every access is recorded in a trace buffer, and the bootloader handshake and firmware download
 * are acknowledged. Send puts bytes on the line as if the board had sent them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace FTD2XX_NET
{
    public class Pe0003StandIn
    {
        /// <summary>The board that FTDI.OpenByIndex(0) connects to.</summary>
        public static Pe0003StandIn Attached { get; set; } = new Pe0003StandIn();

        // Command bytes, numbered as in MELLATRA.Business.CommandSentToPE0003.
        private const byte MSGSCRIPTFINISHED = 53;
        private const byte MSGEXECCOMMAND = 0x80, MSGSENDCOMMAND = 0x81, MSGRUN = 0x82, MSGSTOP = 0x83,
                           MSGRESUME = 0x84, MSGCHECKTRACE = 0x85, MSGREADTRACE = 0x86, MSGWRITEREG8 = 0x87,
                           MSGWRITEREG16 = 0x88, MSGREADREG8 = 0x89, MSGREADREG16 = 0x8A, MSGGENRESET = 0x8B;

        private static readonly Dictionary<byte, int> PayloadLengths = new Dictionary<byte, int>
        {
            { MSGEXECCOMMAND, 14 }, { MSGSENDCOMMAND, 14 }, { MSGRUN, 0 }, { MSGSTOP, 0 }, { MSGRESUME, 6 },
            { MSGCHECKTRACE, 0 }, { MSGREADTRACE, 6 }, { MSGWRITEREG8, 6 }, { MSGWRITEREG16, 6 },
            { MSGREADREG8, 4 }, { MSGREADREG16, 4 }, { MSGGENRESET, 2 },
        };

        private const int FIRMWARE_HEADER_SIZE = 16;
        private const int FIRMWARE_PACKAGE_SIZE = 512;

        private enum Mode { Framed, FirmwareHeader, FirmwarePackages }

        private readonly object _lock = new object();
        private readonly Queue<byte> _toHost = new Queue<byte>();
        private readonly List<byte> _fromHost = new List<byte>();
        private readonly Dictionary<int, ushort> _registers = new Dictionary<int, ushort>();
        private readonly List<byte> _trace = new List<byte>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private Mode _mode = Mode.Framed;
        private int _firmwareBytesDue;

        /// <summary>Every frame received, as its command byte followed by its data bytes.</summary>
        public List<byte[]> Frames { get; } = new List<byte[]>();

        public void Send(params byte[] bytes)
        {
            lock (_lock)
            {
                foreach (byte b in bytes) _toHost.Enqueue(b);
            }
        }

        internal int PendingToHost
        {
            get { lock (_lock) return _toHost.Count; }
        }

        internal int TakeToHost(byte[] buffer, int count)
        {
            lock (_lock)
            {
                int n = 0;
                while (n < count && n < buffer.Length && _toHost.Count > 0) buffer[n++] = _toHost.Dequeue();
                return n;
            }
        }

        internal void Purge(bool toHost, bool fromHost)
        {
            lock (_lock)
            {
                if (toHost) _toHost.Clear();
                if (fromHost) _fromHost.Clear();
            }
        }

        internal void ReceiveFromHost(byte[] data, int count)
        {
            lock (_lock)
            {
                _fromHost.AddRange(data.Take(count));
                while (Consume()) { }
            }
        }

        /// <summary>Handles the next whole unit of received bytes; false when more bytes are needed.</summary>
        private bool Consume()
        {
            if (_fromHost.Count == 0) return false;
            switch (_mode)
            {
                case Mode.FirmwareHeader:
                    if (_fromHost.Count < FIRMWARE_HEADER_SIZE) return false;
                    _firmwareBytesDue = (_fromHost[2] | (_fromHost[3] << 8)) * FIRMWARE_PACKAGE_SIZE;
                    _fromHost.RemoveRange(0, FIRMWARE_HEADER_SIZE);
                    _mode = Mode.FirmwarePackages;
                    EndFirmwareIfComplete();
                    return true;

                case Mode.FirmwarePackages:
                    int n = System.Math.Min(_firmwareBytesDue, _fromHost.Count);
                    _fromHost.RemoveRange(0, n);
                    _firmwareBytesDue -= n;
                    EndFirmwareIfComplete();
                    return true;
            }

            if (_fromHost[0] == (byte)'?')
            {
                _fromHost.RemoveAt(0);
                SendText("OK\r\n");
                _mode = Mode.FirmwareHeader;
                return true;
            }
            if (_fromHost[0] != 126 || (_fromHost.Count > 1 && !PayloadLengths.ContainsKey(_fromHost[1])))
            {
                // Not the start of a known frame: drop a byte and look again.
                _fromHost.RemoveAt(0);
                return true;
            }
            if (_fromHost.Count < 2 || _fromHost.Count < 2 + PayloadLengths[_fromHost[1]]) return false;

            byte[] frame = _fromHost.Skip(1).Take(1 + PayloadLengths[_fromHost[1]]).ToArray();
            _fromHost.RemoveRange(0, 1 + frame.Length);
            Frames.Add(frame);
            Execute(frame);
            return true;
        }

        private void EndFirmwareIfComplete()
        {
            if (_mode != Mode.FirmwarePackages || _firmwareBytesDue > 0) return;
            SendText("OK");
            _mode = Mode.Framed;
        }

        private static int Word(byte[] frame, int index)
        {
            return (frame[1 + 2 * index] << 8) | frame[2 + 2 * index];
        }

        private void Execute(byte[] frame)
        {
            byte command = frame[0];
            switch (command)
            {
                case MSGRUN:
                    Send(126, MSGSCRIPTFINISHED, 0, 0, 0);
                    break;

                case MSGCHECKTRACE:
                    Send(126, command, (byte)(_trace.Count > 0 ? 1 : 0));
                    break;

                case MSGWRITEREG8:
                case MSGWRITEREG16:
                {
                    int port = Word(frame, 0), address = Word(frame, 1);
                    ushort data = (ushort)(command == MSGWRITEREG8 ? Word(frame, 2) & 0xFF : Word(frame, 2));
                    _registers[(port << 8) | address] = data;
                    Record(port, address, command == MSGWRITEREG8 ? 1 : 2, true, data);
                    Send(126, command);
                    break;
                }

                case MSGREADREG8:
                case MSGREADREG16:
                {
                    int port = Word(frame, 0), address = Word(frame, 1);
                    ushort data;
                    _registers.TryGetValue((port << 8) | address, out data);
                    if (command == MSGREADREG8)
                    {
                        data &= 0xFF;
                        Send(126, command, (byte)data);
                    }
                    else Send(126, command, (byte)(data >> 8), (byte)data);
                    Record(port, address, command == MSGREADREG8 ? 1 : 2, false, data);
                    break;
                }

                case MSGGENRESET:
                {
                    int port = Word(frame, 0);
                    foreach (int key in _registers.Keys.Where(k => (k >> 8) == port).ToList()) _registers.Remove(key);
                    Send(126, command);
                    break;
                }

                case MSGREADTRACE:
                {
                    int start = (Word(frame, 0) << 16) | Word(frame, 1);
                    int size = Word(frame, 2);
                    byte[] block = _trace.Skip(start).Take(size).ToArray();
                    Send(126, command, (byte)(block.Length >> 8), (byte)block.Length);
                    Send(block);
                    break;
                }
            }
        }

        /// <summary>
        /// Appends one 8-byte trace record: timestamp in ms (16 bits), CBus port, device, address,
        /// bytes per access with 0x80 set for a write, and the data word.
        /// </summary>
        private void Record(int port, int address, int bytesPerAccess, bool isWrite, ushort data)
        {
            ushort time = (ushort)_clock.ElapsedMilliseconds;
            _trace.AddRange(new byte[] { (byte)(time >> 8), (byte)time, (byte)port, 0, (byte)address,
                                         (byte)(bytesPerAccess | (isWrite ? 0x80 : 0)), (byte)(data >> 8), (byte)data });
        }

        private void SendText(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }
    }
}
