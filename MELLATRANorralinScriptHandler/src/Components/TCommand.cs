/*
 * Holds one compiled script command: its code, up to three parameter slots, label names still
 * waiting to be resolved, and its source line and location. Clone makes a deep copy, and ToString
 * renders a fixed-width line for listings.
 */
using MELLATRA.NorralinScriptHandler.Models;
using System;

namespace MELLATRA.NorralinScriptHandler.Components
{
    public class TCommand : ICloneable
    {
        public string Name { get; set; }
        public int CommandCode { get; set; }
        public TParameter[] Params { get; set; }
        /// <summary>
        /// Index is sized from ScriptConstants.MAX_PARAMS, while the other per-parameter arrays use
        /// a fixed three slots.
        /// </summary>
        public int[] Index { get; set; }
        public string[] UnresolvedLabel { get; set; }
        public string[] UnresolvedIndexLabel { get; set; }
        public int LineNumber { get; set; }
        public int ConditionNumber { get; set; }
        public int ParamCount { get; set; }
        public int CommandNo { get; set; }

        public TCommand()
        {
            // Parameter slots stay null until they are filled, which is why Clone and ToString
            // both test each slot for null.
            Params = new TParameter[3];
            Index = new int[ScriptConstants.MAX_PARAMS];
            UnresolvedLabel = new string[3];
            UnresolvedIndexLabel = new string[3];
        }

        public object Clone()
        {
            var command = new TCommand() {Name = Name, CommandCode = CommandCode,
                LineNumber = LineNumber, ConditionNumber = ConditionNumber, ParamCount = ParamCount, CommandNo = CommandNo };

            for (int i = 0; i < 3; i++)
            {
                TParameter par = Params[i];
                if (par != null)
                {
                    // Each parameter is cloned, so edits to the copy's parameters never reach the
                    // original; null slots stay null in the copy's fresh array.
                    TParameter newPar = (TParameter)par.Clone();
                    command.Params[i] = newPar;
                }                
            }
            // A shallow array clone is enough here, because strings are immutable.
            var idxArray = (string[])UnresolvedIndexLabel.Clone();
            command.UnresolvedIndexLabel = idxArray;
            var refArray = (string[])UnresolvedLabel.Clone();
            command.UnresolvedLabel = refArray;
            command.Index = (int[])Index.Clone();
            return command;
        }

        public override string ToString()
        {
            string s;
            string strParam = "";

            for (int i = 0; i < 3; i++)
            {
                if (Params[i] != null)
                {
                    ushort tipo = Params[i].Type;
                    int valore = Params[i].Value;
                    // The bracket always prints the constant zero; for example, type 4 with value
                    // 26 gives "Param1= 4   1a[  0] ".
                    strParam += $"Param{i + 1}={tipo,2} {valore,4:x}[{ 0,3}] ";
                }
                else
                {
                    // Empty slots print as type 0, value 0, so every line keeps three parameter
                    // columns.
                    ushort tipo = 0;
                    int valore = 0;
                    strParam += $"Param{i + 1}={tipo,2} {valore,4:x}[{ 0,3}] ";
                }
            }

            var refL  = "";
            var refL2 = "";
            var refL3 = "";
            // Null or empty label names print as a blank before their [] pair.
            if (!string.IsNullOrEmpty(UnresolvedLabel[0])) refL = UnresolvedLabel[0];
            if (!string.IsNullOrEmpty(UnresolvedLabel[1])) refL2= UnresolvedLabel[1];
            if (!string.IsNullOrEmpty(UnresolvedLabel[2])) refL3 = UnresolvedLabel[2];
            string strRefLbl = $"RefLabels={refL}[],{refL2}[],{refL3}[]";

            s = $"Line {LineNumber,5} Location {CommandNo,3:x} Command={CommandCode,2:x} ";
            s += strParam;
            s += strRefLbl;
            return s;
        }


    }
}
