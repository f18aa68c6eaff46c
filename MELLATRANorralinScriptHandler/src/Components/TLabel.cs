/*
 * Records a label defined in a script: its name, kind, number, location, source line and initial
 * value. Clone copies every field, and ToString builds a listing line whose layout depends on the
 * kind.
 */
using System;

namespace MELLATRA.NorralinScriptHandler.Components
{
    public class TLabel : ICloneable
    {
        public string Name { get; set; }
        public LabelTypeEnum Type { get; set; }
        public int VariableNo { get; set; }
        public int CommandNo { get; set; }
        public int LineNumber { get; set; }
        public ushort InitValue { get; set; }
        public int BufferFlag { get; set; }
        public int ArrayIndex { get; set; }

        public object Clone()
        {
            var clone = new TLabel() { Name = Name, Type = Type, VariableNo = VariableNo, CommandNo = CommandNo,
                LineNumber = LineNumber, InitValue = InitValue, BufferFlag = BufferFlag, ArrayIndex = ArrayIndex};
            return clone;
        }

        public override string ToString()
        {

            string s;
            string desc = "";
            // WORD has no branch of its own, so it falls through to the else branch and shows as
            // "Variable"; NO_LABEL shows as "Initbuf".
            if (Type == LabelTypeEnum.COMMAND) desc = "Command";
            else if (Type == LabelTypeEnum.CONST) desc = "Constant";
            else if (Type == LabelTypeEnum.BUFFER) desc = "Buffer";
            else if (Type == LabelTypeEnum.NO_LABEL) desc = "Initbuf";
            else desc = "Variable";

            string strValue = "";
            if (Type != LabelTypeEnum.COMMAND)
            {
                // InitValue is cast to short, so values above 32767 print as negatives (for
                // example, 65535 prints as -1); only non-constant values are padded to width 4.
                if (Type == LabelTypeEnum.CONST) strValue = $"value={(short)InitValue}";
                else strValue = $"value={(short)InitValue,4}";
            }

            // Constants print no location, and command labels print a location but no value.
            if (Type == LabelTypeEnum.CONST) s = $"Line {LineNumber,5} Label no{VariableNo,5} {Name,20} {desc}, {strValue}";
            else
                if (Type == LabelTypeEnum.NO_LABEL) s = $"Line {LineNumber,5} Label no{VariableNo,5} {Name,20} {desc},  {strValue},      Location={CommandNo}";
            else
                if (Type == LabelTypeEnum.COMMAND) s = $"Line {LineNumber,5} Label no{VariableNo,5} {Name,20} {desc},                   Location={CommandNo}";
            else s = $"Line {LineNumber,5} Label no{VariableNo,5} {Name,20} {desc}, {strValue},      Location={CommandNo}";

            return s;
        }
    }
}
