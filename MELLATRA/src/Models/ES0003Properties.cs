/*
 * A plain holder of five settable string keys, with no logic, validation or defaults of its own.
 */
namespace MELLATRA.Models
{
    public class ES0003Properties
    {
        public string HACodeKey { get; set; }
        public string HScriptTabKey { get; set; }
        public string HImageTabKey { get; set; }
        public string HMemLoadTabKey { get; set; }
        public string HIntroDialogKey { get; set; }
    }
}
