/*
 * Tests the script compiler. It writes script lines to a temporary `.pes` file and compiles them
 * with `ScriptParser`. The tests then inspect the string, label and command tables and the error
 * list. `WriteScript` also feeds the handler tests.
 */
using System.IO;
using System.Linq;
using MELLATRA.NorralinScriptHandler;
using MELLATRA.NorralinScriptHandler.Components;
using MELLATRA.NorralinScriptHandler.ParserTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELLATRA.Tests
{
    public class ScriptParserTests
    {
        internal static string WriteScript(params string[] lines)
        {
            // A random name keeps scripts from colliding; the files are not deleted afterwards.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pes");
            File.WriteAllLines(path, lines);
            return path;
        }

        private static ScriptParser Compile(params string[] lines)
        {
            var parser = new ScriptParser();
            parser.ProcessScript(WriteScript(lines));
            return parser;
        }

        [Fact]
        public void CompilesDeclarationsLabelsStringsAndControlFlowIntoJumps()
        {
            ScriptParser parser = Compile(
                "n word 0",
                "k const 2",
                "b buffer 3",
                "top",
                "\tdisp \"n is %d\", n",
                "\tif n == k",
                "\t\tdisp \"two\"",
                "\telseif n > k",
                "\t\tdisp \"big\"",
                "\tendif",
                "\tif n < k",
                "\t\tadd 1, n",
                "\telseif n > k",
                "\t\tcopy 0, n",
                "\telse",
                "\t\tcopy 1, n",
                "\tendif",
                "\twhile n < 5",
                "\t\tadd 1, n",
                "\tendwhile",
                "\tjmp top");

            Assert.Empty(parser.Errors);
            // Only quoted literals enter the string table, numbered in the order they appear.
            Assert.Equal(new[] { "n is %d", "two", "big" }, parser.StringTable.Select(s => s.Value));
            Assert.Equal(new[] { 0, 1, 2 }, parser.StringTable.Select(s => s.StringNo));

            TLabel top = parser.LabelTable.Single(l => l.Name == "top");
            Assert.Equal(LabelTypeEnum.COMMAND, top.Type);
            // A label takes the index of the command that follows it, here 0. The declared
            // variables n and b get 1 and 2, and the constant k is typed CONST.
            Assert.Equal(0, top.CommandNo);
            Assert.Equal(1, parser.LabelTable.Single(l => l.Name == "n").CommandNo);
            Assert.Equal(2, parser.LabelTable.Single(l => l.Name == "b").CommandNo);
            Assert.Equal(LabelTypeEnum.CONST, parser.LabelTable.Single(l => l.Name == "k").Type);

            var commands = parser.CommandTable;
            // Declarations, labels and endif add no command. Each elseif adds a jump plus a
            // comparison, else adds one jump, and endwhile adds its own command, so the 21 lines
            // compile to 17 commands.
            Assert.Equal(new[] { 7, 0x16, 7, 0x14, 0x1a, 7, 0x19, 0x0b, 0x14, 0x1a, 0x0a, 0x14, 0x0a, 0x19, 0x0b, 0x18, 0x14 },
                         commands.Select(c => c.CommandCode));
            // if/elseif/endif: a failed if goes to the elseif comparison; the jump ending the if
            // branch and a failed elseif both go past endif
            Assert.Equal(4, commands[1].Params[2].Value);
            Assert.Equal(6, commands[3].Params[0].Value);
            Assert.Equal(6, commands[4].Params[2].Value);
            // if/elseif/else/endif: the if branch ends at the else's jump, which goes past endif;
            // a failed elseif goes to the else body
            Assert.Equal(9, commands[6].Params[2].Value);
            Assert.Equal(11, commands[8].Params[0].Value);
            Assert.Equal(12, commands[9].Params[2].Value);
            Assert.Equal(13, commands[11].Params[0].Value);
            // while exits past endwhile, endwhile loops back to the body
            Assert.Equal(16, commands[13].Params[2].Value);
            Assert.Equal(14, commands[15].Params[2].Value);
            // jmp to the command label
            Assert.Equal(0, commands[16].Params[0].Value);
        }

        [Fact]
        public void ACloneKeepsTheCommandsIndexValues()
        {
            var command = new TCommand();
            command.Index[1] = 5;

            var copy = (TCommand)command.Clone();

            Assert.Equal(command.Index, copy.Index);
            // The index array is copied, so changing it on the clone leaves the original
            // unchanged.
            Assert.NotSame(command.Index, copy.Index);
        }

        [Fact]
        public void ReportsEachMistakeWithItsKindAndLine()
        {
            ScriptParser parser = Compile(
                "x word 1",
                "\tfoo 1",
                "\tadd 1",
                "\tjmp nowhere",
                "\tendif",
                "\tdisp \"ok\"");

            // Compilation goes on after an error, so every bad line is reported with its own line
            // number.
            var errors = parser.Errors.Select(e => (e.Type, e.LineNumber)).ToList();
            Assert.Contains((ScriptErrorTypeEnum.WRONG_COMMAND, 2), errors);
            Assert.Contains((ScriptErrorTypeEnum.FAILED_MIN_NUM_PARAMS, 3), errors);
            Assert.Contains((ScriptErrorTypeEnum.WRONG_PARAM, 4), errors);
            Assert.Contains((ScriptErrorTypeEnum.WRONG_ENDIF_COMMAND, 5), errors);
            // The last line is valid and stays error-free even after four earlier mistakes.
            Assert.DoesNotContain(errors, e => e.LineNumber == 6);
        }
    }
}
