/*
 * The PE0003 board seen from the host. Each request is a frame of start byte 126, its
 * CommandSentToPE0003 code and big-endian words; the board answers with 126, the same code and
 * the answer's bytes. A call returns false when the frame cannot be written or no whole answer
 * arrives in time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using MELLATRA.Business.Models;

namespace MELLATRA.Business
{
    public class PE0003Board
    {
        private const int ANSWER_TIMEOUT_MS = 1000;

        public PE0003Board(UsbFtdi usb)
        {
            Usb = usb;
        }

        public UsbFtdi Usb { get; private set; }

        /// <summary>Asks the board whether its trace buffer holds data.</summary>
        public bool CheckTraceData(ref bool hasTraceData)
        {
            byte[] answer;
            if (!Request(CommandSentToPE0003.MSGCHECKTRACE, new ushort[0], 1, out answer)) return false;
            hasTraceData = answer[0] != 0;
            return true;
        }

        public bool WriteReg(byte address, byte data, byte port)
        {
            byte[] answer;
            return Request(CommandSentToPE0003.MSGWRITEREG8, new ushort[] { port, address, data }, 0, out answer);
        }

        public bool WriteReg(byte address, UInt16 data, byte port)
        {
            byte[] answer;
            return Request(CommandSentToPE0003.MSGWRITEREG16, new ushort[] { port, address, data }, 0, out answer);
        }

        public bool ReadReg(byte address, ref byte data, byte port)
        {
            byte[] answer;
            if (!Request(CommandSentToPE0003.MSGREADREG8, new ushort[] { port, address }, 1, out answer)) return false;
            data = answer[0];
            return true;
        }

        public bool ReadReg(byte address, ref UInt16 data, byte port)
        {
            byte[] answer;
            if (!Request(CommandSentToPE0003.MSGREADREG16, new ushort[] { port, address }, 2, out answer)) return false;
            data = (UInt16)((answer[0] << 8) | answer[1]);
            return true;
        }

        /// <summary>General reset of the CBus on the given port.</summary>
        public bool GenReset(byte port)
        {
            byte[] answer;
            return Request(CommandSentToPE0003.MSGGENRESET, new ushort[] { port }, 0, out answer);
        }

        /// <summary>
        /// Reads size bytes of the trace buffer from startAddress. The board answers with the
        /// number of bytes it has there, then those bytes as 8-byte records (see TTraceData), which
        /// are added to traceData; a record's Id is its index in the trace buffer.
        /// </summary>
        public bool ReadTraceData(int startAddress, ushort size, ref List<TTraceData> traceData, ref int actualDataSize)
        {
            byte[] answer;
            ushort[] words = new ushort[] { (ushort)(startAddress >> 16), (ushort)startAddress, size };
            if (!Request(CommandSentToPE0003.MSGREADTRACE, words, 2, out answer)) return false;

            byte[] records;
            if (!ReadAnswer((answer[0] << 8) | answer[1], out records)) return false;
            actualDataSize = records.Length;
            for (int i = 0; i + TTraceData.SIZE <= records.Length; i += TTraceData.SIZE)
            {
                traceData.Add(new TTraceData
                {
                    Id = (startAddress + i) / TTraceData.SIZE,
                    Timestamp = (ushort)((records[i] << 8) | records[i + 1]),
                    CBus = records[i + 2],
                    Device = records[i + 3],
                    Address = records[i + 4],
                    BytesPerAccess = (byte)(records[i + 5] & 0x7F),
                    IsWrite = (records[i + 5] & 0x80) != 0,
                    Data = (ushort)((records[i + 6] << 8) | records[i + 7]),
                });
            }
            return true;
        }

        private bool Request(CommandSentToPE0003 command, ushort[] words, int answerSize, out byte[] answer)
        {
            answer = null;
            byte[] frame = new byte[2 + 2 * words.Length];
            frame[0] = 126;
            frame[1] = (byte)command;
            for (int i = 0; i < words.Length; i++)
            {
                frame[2 + 2 * i] = (byte)(words[i] >> 8);
                frame[3 + 2 * i] = (byte)words[i];
            }
            if (Usb.WriteBytes(frame, (uint)frame.Length, true) != UsbFtdiEnum.FTDI_OK) return false;

            byte[] reply;
            if (!ReadAnswer(2 + answerSize, out reply) || reply[0] != 126 || reply[1] != (byte)command) return false;
            answer = reply.Skip(2).ToArray();
            return true;
        }

        /// <summary>Waits until size bytes have arrived, then reads them.</summary>
        private bool ReadAnswer(int size, out byte[] data)
        {
            data = new byte[size];
            uint available = 0;
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                if (Usb.GetRxBytesAvailable(ref available) != FTDI.FT_STATUS.FT_OK) return false;
                if (available >= size) break;
                if (waited.ElapsedMilliseconds > ANSWER_TIMEOUT_MS) return false;
                Thread.Sleep(1);
            }
            uint read = 0;
            return size == 0 || Usb.ReadRxBuffer(ref data, ref read, (uint)size, true) == UsbFtdiEnum.FTDI_OK;
        }
    }
}
