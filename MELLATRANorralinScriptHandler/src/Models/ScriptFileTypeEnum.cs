namespace MELLATRA.NorralinScriptHandler.Models
{

    /// <summary>
    /// Type of script file
    /// </summary>
    public enum ScriptFileTypeEnum 
    {
        /// <summary>Text file <c>*.text</c></summary>
        TEXT,

        /// <summary>Binary file <c>*.bin</c></summary>
        BIN,

        /// <summary>Wav file <c>*.wav</c></summary>
        WAV,

    };
}
