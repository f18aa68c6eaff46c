/*
 * Mirrors the fields of a RIFF/WAVE PCM header in file order: the RIFF descriptor, the fmt
 * sub-chunk with format, channel and rate data, and then the data sub-chunk size.
 */
using System;

namespace MELLATRA.NorralinScriptHandler.Models
{
    public struct WavHeader
    {
        // RIFF Chunk Descryptor
        public Byte[] riffID; // "RIFF"
        public UInt32 size; // Chunk Data Size
        public Byte[] wavID; // "WAVE"

        // fmt sub-chunk
        public Byte[] fmtID; // "fmt "
        public UInt32 fmtSize; // Size of Sub-chunk        
        public UInt16 format; // 1 for PCM
        public UInt16 channels; // Number of channels
        public UInt32 sampleRate;
        /// <summary>
        /// For 16-bit stereo at 44100 Hz the byte rate is 44100 * 2 * 2 = 176400 and the block
        /// align is 2 * 2 = 4.
        /// </summary>
        public UInt32 bytePerSec;
        public UInt16 blockSize;
        public UInt16 bit;                  // sizeof (sample) = byte per sample
        // block align = channels * byte per sample
        // byte rate = sample rate * channels * byte per sample
        // sample = stored bounded value in bytes 
        // bit per sample = byte per sample * 8

        // data sub-chunk
        public Byte[] dataID; // "data"
        public uint dataSize; // Size of data
    }
}
