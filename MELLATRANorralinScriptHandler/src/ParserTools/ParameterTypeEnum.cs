using System;

namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    [Flags]
    public enum ParameterTypeEnum

    {
        NONE = 0,
        A = 1,
        C = 2,
        V = 4,
        P = 8,
        I = 16,
        D = 32,     /* [ ] */
        S = 64,
        L = 128,
        T = 2048,
        OPT = 32768,
        VARS = 60,   /* [ ] =  V + I + P + D */
    };
}
