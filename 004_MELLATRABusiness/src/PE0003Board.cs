/*
 * The PE0003 board seen from the host. Each request is a frame of start byte 126, its
 * CommandSentToPE0003 code and big-endian words; the board answers with 126, the same code and
 * the answer's bytes. A call returns false when the frame cannot be written or no whole answer
 * arrives in time.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FTD2XX_NET;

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
