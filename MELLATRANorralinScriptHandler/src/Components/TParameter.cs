/*
 * Holds a command parameter's position fields, value and type code; Clone copies all five fields
 * one by one.
 */
using System;

namespace MELLATRA.NorralinScriptHandler.Components
{
    public class TParameter : ICloneable
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int ModLength { get; set; }
        public int Value { get; set; }
        public ushort Type { get; set; }
        
        public object Clone()
        {
            // All the fields are value types, so this copy shares nothing with the original.
            var par = new TParameter() { Start = Start, Length = Length,
                ModLength = ModLength, Value = Value, Type = Type};
            return par;
        }
    }
}
