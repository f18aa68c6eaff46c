/*
 * A mutable holder whose only state is ScriptFilename, null until assigned.
 */
namespace MELLATRA.NorralinScriptHandler.Models
{
    public class ScriptData
    {
        public string ScriptFilename { get; set; }
        public ScriptData() { }
    }
}
