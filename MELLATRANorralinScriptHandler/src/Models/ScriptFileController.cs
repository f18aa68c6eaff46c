/*
 * Opens one script file for reading or writing and classifies it as text, binary or wave by the
 * end of its name. Setting Filename reruns the classification only when the name changes. Callers
 * set IsReadFile or IsWriteFile first and then call Open, which closes any streams still held
 * before opening new ones. Close and Dispose release both streams and clear IsOpen, so the object
 * can be reopened or used in a using block.
 */
using System;
using System.IO;

namespace MELLATRA.NorralinScriptHandler.Models
{
    /// <summary>
    /// Handle script text files and bin files necessary to create and parse <c>MELLATRA</c> script.
    /// </summary>
    public class ScriptFileController : IDisposable
    {
        private string _filename;

        /// <summary>
        /// Close sets both streams back to null, so a null field means nothing is open in that
        /// direction.
        /// </summary>
        private FileStream _writeFile;
        private FileStream _readFile;

        private WavHeader _wavHeader;

        /// <summary>Read or write file name</summary>
        public string Filename
        {
            get => _filename;
            set
            {
                // Skipping an unchanged name keeps a Type that was set by hand from being
                // overwritten by a fresh detection.
                if (_filename == value) return;
                _filename = value;
                SetTypeFileProperty();
            }
        }

        /// <summary><c>true</c> if file is an input</summary>
        public bool IsReadFile { get; set; }

        /// <summary><c>true</c> if file is an output</summary>
        public bool IsWriteFile { get; set; }

        /// <summary><c>true</c> if file is open for being processed</summary>
        /// <remarks>If <c>IsUsed</c> is <c>true</c> file should be open</remarks>
        public bool IsUsed { get; set; }

        /// <summary><c>true</c> if file is open for processing</summary>
        /// <remarks>If <c>IsUsed</c> is <c>true</c> file should be open</remarks> 
        public bool IsOpen { get; set; }

        /// <summary><i>ScriptFileTypeEnum</i> file type</summary>
        public ScriptFileTypeEnum Type { get; set; }

        /// <summary><c>ScriptFileController</c> default constructor</summary>
        public ScriptFileController()
        {
            Filename = "";
            IsReadFile = false;
            IsWriteFile = false;
            IsUsed = false;
            Type = ScriptFileTypeEnum.TEXT;
        }

        /// <summary>Initilize wav file structure</summary>
        /// <param name="stereo"><c>true</c> if wav file has two channels</param>
        /// <param name="sampleRate">Sample rate of wav file</param>
        public void SetWavFile(bool stereo, int sampleRate)
        {

        }

        /// <summary>Open file for read/write</summary>
        public void Open()
        {
            // Closing first means a repeated Open never leaves handles from an earlier call
            // behind.
            Close();
            if (IsWriteFile)
            {
                // FileMode.Create makes a new file, or truncates an existing one to zero length.
                _writeFile = File.Open(Filename, FileMode.Create);
            }

            if (IsReadFile)
            {
                // FileMode.Open needs the file to exist and throws FileNotFoundException
                // otherwise.
                _readFile = File.Open(Filename, FileMode.Open);
            }
            IsOpen = true;
        }

        /// <summary>Close read/write file</summary>
        public void Close()
        {
            if (_writeFile != null) _writeFile.Close();
            if (_readFile != null) _readFile.Close();
            // Nulling the fields after closing lets Close run any number of times, which Open and
            // Dispose both rely on.
            _writeFile = null;
            _readFile = null;
            IsOpen = false;
        }

        private void WriteWavHeader()
        {
            if (!IsWriteFile) return;

            if (_writeFile == null)
            {
            }
        }

        /// <summary>Encode data and write to output file</summary>
        /// <remarks>Only bin files supported</remarks>
        public void Write(ushort data, byte size)
        {
            // Writes are silently ignored when the controller is not in write mode or Open has not
            // created the output stream.
            if (!IsWriteFile) return;
            if (_writeFile == null) return;
            if (Type == ScriptFileTypeEnum.BIN)
            {
                // Big-endian like the rest of the protocol: a 2-byte value sends its high byte
                // first, a 1-byte value only its low byte.
                if (size == 2) _writeFile.WriteByte((byte)(data >> 8));
                _writeFile.WriteByte((byte)data);
            }
        }

        /// <summary>Read and decode content of a text input file</summary>
        public void Read()
        {

        }

        private void SetTypeFileProperty()
        {

            // EndsWith here is case-sensitive, so a name such as DATA.BIN is classified as TEXT,
            // and any ending other than .bin or .wav also falls back to TEXT.
            if (Filename.EndsWith(".bin")) Type = ScriptFileTypeEnum.BIN;
            else if (Filename.EndsWith(".wav"))
            {
                Type = ScriptFileTypeEnum.WAV;
            }
            else
            {
                Type = ScriptFileTypeEnum.TEXT;
            }
        }

        public void Dispose()
        {
            Close();
        }

    }


    /// <summary>
    /// Wav file handle
    /// </summary>
    public class WavFile
    {

        /// <summary><c>WavFile</c> default constructor</summary> 
        public WavFile()
        {

        }
    }

}
