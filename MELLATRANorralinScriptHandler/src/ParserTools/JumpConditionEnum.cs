/*
 * Comparison a conditional jump applies to its two parameters. The implicit values 0 to 11 match
 * the number in each comment, so inserting or reordering members would shift those numbers.
 */
namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    public enum JumpConditionEnum
    {
        /// <summary>
        /// Starts at 0 because enum values count up from zero by default.
        /// </summary>
        CONDITION_JEQ,     /* 0 jump if param1 = param2 */
        CONDITION_JNE,     /* 1 jump if param1 != param2 */
        CONDITION_JGT,     /* 2 jump if param1 > param2 */
        CONDITION_JLT,     /* 3 jump if param1 < param2 */
        CONDITION_JGTE,    /* 4 jump if param1 >= param2 */
        CONDITION_JLTE,    /* 5 jump if param1 <= param2 */
        CONDITION_JAND,    /* 6 jump if param1 AND param2  */
        CONDITION_JOR,     /* 7 jump if param1 OR param2  */
        CONDITION_JXOR,    /* 8 jump if param1 XOR param2  */
        CONDITION_JNAND,   /* 9 jump if param1 NAND param2 */
        CONDITION_JNOR,    /* 10 jump if param1 NOR param2 */
        CONDITION_JXNOR,   /* 11 jump if param1 X-NOR param2  */
    };
}
