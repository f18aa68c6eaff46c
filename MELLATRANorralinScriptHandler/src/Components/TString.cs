/*
 * Pairs a script string with its number; ToString prints the number in hex padded to four
 * characters, so 26 prints as "  1a".
 */
namespace MELLATRA.NorralinScriptHandler.Components
{
    public class TString
    {
        public string Value { get; set; }
        public int StringNo { get; set; }


        public override string ToString()
        {
            return $"{StringNo,4:x} {Value}";
        }
    }
}
