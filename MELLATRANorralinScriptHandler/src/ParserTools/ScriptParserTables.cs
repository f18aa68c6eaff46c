/*
 * Builds two lookup tables and exposes them through read-only accessors. The first maps each
 * script command word to a TCommandDef built from that word, an opcode, two parameter counts and
 * one operand-kind mask per parameter slot, and it belongs to the instance. The second maps
 * runtime error numbers to message texts and is static. The constructor creates both dictionaries
 * before InitializeTables fills them, commands first and errors second. Nothing in the class
 * changes either table after construction.
 */
using MELLATRA.Business;
using MELLATRA.NorralinScriptHandler.Components;
using MELLATRA.NorralinScriptHandler.Models;
using System.Collections.Generic;

namespace MELLATRA.NorralinScriptHandler.ParserTools
{
    /// <summary>
    /// Each instance owns a separate command dictionary, but the error dictionary is static and
    /// shared, so constructing several instances rebuilds the same error table each time.
    /// </summary>
    public class ScriptParserTables
    {
        /// <summary>
        /// IDs of the packets the board sends while a script runs: each is the opcode of the
        /// script command that makes the board send it, and a name that CommandSentToPE0003 has
        /// too takes its number from there.
        /// </summary>
        public enum CMDASCISCRIPTMSG
        {
            MSGFILEOPENR        = 3,
            MSGFILEOPENW        = 4,
            MSGDISPLAY          = 7,
            MSGDIALOGBOX        = (int)CommandSentToPE0003.MSGDIALOGBOX,
            MSGCLEARDISPLAY     = (int)CommandSentToPE0003.MSGCLEARDISPLAY,
            MSGSCRIPTFINISHED   = (int)CommandSentToPE0003.MSGSCRIPTFINISHED,
            DIALOGYESNO         = (int)CommandSentToPE0003.DIALOGYESNO,
            DIALOGENTRY         = (int)CommandSentToPE0003.DIALOGENTRY,
            MSGSCRIPTERROR      = (int)CommandSentToPE0003.MSGSCRIPTERROR,
        }


        /// <summary>
        /// Keyed by the command word as written in a script. In every entry the key equals the name
        /// string passed to TCommandDef, so the key found by a lookup and the stored name always
        /// agree.
        /// </summary>
        private Dictionary<string, TCommandDef> _commands;
        
        // Runtime errors definitions.

        private static Dictionary<int, string> _runtimeErrors;

        /// <summary>
        /// Order matters here: both dictionaries must exist before InitializeTables runs, because
        /// the Init methods write into them through the indexer and would throw
        /// NullReferenceException on a null field.
        /// </summary>
        public ScriptParserTables()
        {
            _commands = new Dictionary<string, TCommandDef> { };
            // Assigning the static field here replaces the shared table on every construction.
            // Anyone still holding the earlier dictionary keeps a filled copy with the same texts,
            // while RuntimeErrors returns the new one.
            _runtimeErrors = new Dictionary<int, string> { };
            InitializeTables();
        }

        //
        // Accessors //
        //

        public Dictionary<string, TCommandDef> Commands { get { return _commands; } }
        /// <summary>
        /// Static, so it can be read without an instance, but the field stays null until the first
        /// ScriptParserTables is constructed. After that it points at the table filled by the most
        /// recent construction.
        /// </summary>
        public static Dictionary<int, string> RuntimeErrors { get { return _runtimeErrors; } }

        //
        // Private Methods //
        //
        private void InitializeTables()
        {
            InitCommandTable();
            // The two fills write to separate dictionaries and read nothing from each other, so
            // their order has no effect on the result.
            InitRuntimeErrorsTable();
        }

        /// <summary>
        /// Keys run from 0 to 21 without gaps. Texts are stored through the indexer, so writing the
        /// same key twice keeps the later text instead of throwing as Add would.
        /// </summary>
        private void InitRuntimeErrorsTable()
        {
            _runtimeErrors[0] = "\r\nError PC out of range at line {0}";
            _runtimeErrors[1] = "\r\nError Invalid opcode at line {0}";
            _runtimeErrors[2] = "\r\nError Data index out of range at line {0}";
            _runtimeErrors[3] = "\r\nError Stack overflow at line {0}";
            _runtimeErrors[4] = "\r\nError Stack underflow at line {0}";
            _runtimeErrors[5] = "\r\nError Micro text out buffer overflow at line {0}";
            _runtimeErrors[6] = "\r\nError Micro file read buffer overflow at line {0}";
            _runtimeErrors[7] = "\r\nError Micro file read buffer underflow at line {0}";
            _runtimeErrors[8] = "\r\nError Invalid jump destination at line {0}";
            _runtimeErrors[9] = "\r\nError Attempt to read past end of file at line {0}";
            _runtimeErrors[10] = "\r\nError Failed to open file %s for writing";
            _runtimeErrors[11] = "\r\nError Failed to open file %s for reading";
            _runtimeErrors[12] = "\r\nError Static buffers allocation exceeds allowed size at line {0}";
            _runtimeErrors[13] = "\r\nError Invalid static buffer specification at line {0}";
            _runtimeErrors[14] = "\r\nError Attempt to write past end of static buffer at line {0}";
            _runtimeErrors[15] = "\r\nError Attempt to read past end of static buffer at line {0}";
            _runtimeErrors[16] = "\r\nError Static buffer not open for reading at line {0}";
            _runtimeErrors[17] = "\r\nError Static buffer not open for writing at line {0}";
            _runtimeErrors[18] = "\r\nError Uplink buffer is smaller than requested space at line {0}";
            _runtimeErrors[19] = "\r\nSerial framing error";
            _runtimeErrors[20] = "\r\nSerial framing error";
            _runtimeErrors[21] = "\r\nSerial framing error";
        }

        /// <summary>
        /// Each TCommandDef receives the command name, its opcode, two counts and three
        /// operand-kind masks, one per parameter slot. In every entry the fourth argument equals
        /// the third minus the number of slots flagged OPT. For example, fopenr has 3 and 2 with
        /// OPT only in its third slot, and fopenw has 3 and 1 with OPT in its second and third.
        /// </summary>
        private void InitCommandTable()
        {
            _commands["read"] = new TCommandDef("read", 1, 3, 3, ParameterTypeEnum.A, ParameterTypeEnum.V | ParameterTypeEnum.P, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D);
            // write reverses the first two slots of read: its first slot takes C, V or P, and its
            // second takes only A.
            _commands["write"] = new TCommandDef("write", 2, 3, 3, ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P, ParameterTypeEnum.A, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D);
            // Entries are set independently through the indexer, so their order in this method has
            // no effect. The only exception is a repeated key, where the last definition written
            // is the one kept.
            _commands["fopenr"] = new TCommandDef("fopenr", 3, 3, 2, ParameterTypeEnum.S, ParameterTypeEnum.S, ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT);
            _commands["fopenw"] = new TCommandDef("fopenw", 4, 3, 1, ParameterTypeEnum.S, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.T | ParameterTypeEnum.OPT, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT);
            _commands["filercs"] = new TCommandDef("filercs", 79, 2, 2, ParameterTypeEnum.A, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE);
            _commands["filerc"] = new TCommandDef("filerc", 78, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["filer"] = new TCommandDef("filer", 5, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["filew"] = new TCommandDef("filew", 6, 2, 1, ParameterTypeEnum.S, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            // Commands without parameters, such as fclose, cls, return and stop, pass 0 for both
            // counts and NONE in all three slots.
            _commands["fclose"] = new TCommandDef("fclose", 98, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["disp"] = new TCommandDef("disp", 7, 2, 1, ParameterTypeEnum.S, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            // VARS is passed as a single flag rather than an OR of kinds. dialogyesno and
            // dialogentry use it in their second slot, as do add through xor, the shift commands
            // and ones.
            _commands["dialogyesno"] = new TCommandDef("dialogyesno", 87, 2, 2, ParameterTypeEnum.S, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["dialogentry"] = new TCommandDef("dialogentry", 88, 2, 2, ParameterTypeEnum.S, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["dialog"] = new TCommandDef("dialog", 8, 2, 1, ParameterTypeEnum.S, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            _commands["cls"] = new TCommandDef("cls", 9, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // The declaration keywords are keyed through COMMAND_NAME fields whose values equal
            // the name literal passed alongside. Changing one of those fields without changing the
            // literal would make the key and the stored TCommandDef name differ.
            _commands[COMMAND_NAME.WORD] = new TCommandDef("word", 4100, 1, 1, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands[COMMAND_NAME.CONST] = new TCommandDef("const", 4103, 1, 1, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands[COMMAND_NAME.BUFFER] = new TCommandDef("buffer", 4101, 1, 1, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["copy"] = new TCommandDef("copy", 10, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE);
            _commands["add"] = new TCommandDef("add", 11, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["sub"] = new TCommandDef("sub", 12, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["and"] = new TCommandDef("and", 13, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["or"] = new TCommandDef("or", 14, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["xor"] = new TCommandDef("xor", 15, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            // jmpc shares opcode 20 with jmp, and jsrc shares 33 with jsr. The pairs differ only
            // in their counts and slot masks, so an opcode read back alone does not tell which of
            // the two names was written.
            _commands["jmpc"] = new TCommandDef("jmpc", 20, 3, 3, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L);
            _commands["jsrc"] = new TCommandDef("jsrc", 33, 3, 3, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L);
            // jmp and jsr take one parameter whose only allowed kind is L, the same kind that
            // fills the third slot of jmpc and jsrc.
            _commands["jmp"] = new TCommandDef("jmp", 20, 1, 1, ParameterTypeEnum.L, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["jsr"] = new TCommandDef("jsr", 33, 1, 1, ParameterTypeEnum.L, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["return"] = new TCommandDef("return", 52, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["djnz"] = new TCommandDef("djnz", 54, 2, 2, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // The block keywords if, endif, while, endwhile, else and elseif use opcodes from 4096
            // to 4105, as do word, buffer and const. The remaining commands use opcodes from 1 to
            // 98, so the two groups never overlap.
            _commands["if"] = new TCommandDef("if", 4096, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L);
            _commands[COMMAND_NAME.SCRIPT_ENDIF] = new TCommandDef("endif", 4097, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["while"] = new TCommandDef("while", 4098, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L);
            _commands["endwhile"] = new TCommandDef("endwhile", 4099, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands[COMMAND_NAME.SCRIPT_ELSEIF] = new TCommandDef("elseif", 4105, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L);
            _commands[COMMAND_NAME.SCRIPT_ELSE] = new TCommandDef("else", 4104, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["device"] = new TCommandDef("device", 55, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["delay"] = new TCommandDef("delay", 56, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["microdelay"] = new TCommandDef("microdelay", 70, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // register is the only entry whose middle slot accepts C alone, while its first and
            // third slots take wider masks.
            _commands["register"] = new TCommandDef("register", 57, 3, 3, ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.C, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D);
            _commands["lsr"] = new TCommandDef("lsr", 16, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["lsl"] = new TCommandDef("lsl", 17, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["asr"] = new TCommandDef("asr", 18, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["asl"] = new TCommandDef("asl", 19, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["portr"] = new TCommandDef("portr", 64, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["portw"] = new TCommandDef("portw", 65, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["portc"] = new TCommandDef("portc", 67, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["port"] = new TCommandDef("port", 66, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["ones"] = new TCommandDef("ones", 68, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.VARS, ParameterTypeEnum.NONE);
            _commands["waitfile"] = new TCommandDef("waitfile", 69, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // setvect takes a value in its first slot and an L operand in its second, the same
            // kind that jmp and jsr accept.
            _commands["setvect"] = new TCommandDef("setvect", 71, 2, 2, ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.L, ParameterTypeEnum.NONE);
            _commands["intson"] = new TCommandDef("intson", 72, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["intsoff"] = new TCommandDef("intsoff", 73, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["rfi"] = new TCommandDef("rfi", 74, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["logon"] = new TCommandDef("logon", 76, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["logoff"] = new TCommandDef("logoff", 77, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // bufcfg and fopenw are the only entries whose masks include T. Both allow it
            // alongside the other value kinds instead of on its own.
            _commands["bufcfg"] = new TCommandDef("bufcfg", 80, 2, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.T, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.T | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            _commands["bufopenr"] = new TCommandDef("bufopenr", 81, 2, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            _commands["bufopenw"] = new TCommandDef("bufopenw", 82, 2, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT, ParameterTypeEnum.NONE);
            // bufread and bufwrite have identical counts and masks and differ only in name and
            // opcode, 83 and 84. In both, the third slot is the optional one.
            _commands["bufread"] = new TCommandDef("bufread", 83, 3, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT);
            _commands["bufwrite"] = new TCommandDef("bufwrite", 84, 3, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D | ParameterTypeEnum.OPT);
            // buftofile takes a value first and an S operand second, the reverse of the S-first
            // order used by fopenr, fopenw, filew, disp and dialog.
            _commands["buftofile"] = new TCommandDef("buftofile", 85, 2, 2, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.S, ParameterTypeEnum.NONE);
            _commands["filetobuf"] = new TCommandDef("filetobuf", 86, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // getdevice, getport and gettime leave C out of their single slot, unlike device, port
            // and settime, which accept it.
            _commands["getdevice"] = new TCommandDef("getdevice", 89, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["getport"] = new TCommandDef("getport", 90, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["settimer"] = new TCommandDef("settimer", 94, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["starttimer"] = new TCommandDef("starttimer", 95, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["stoptimer"] = new TCommandDef("stoptimer", 96, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["gettime"] = new TCommandDef("gettime", 91, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["settime"] = new TCommandDef("settime", 92, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["waituplink"] = new TCommandDef("waituplink", 93, 1, 1, ParameterTypeEnum.A | ParameterTypeEnum.C | ParameterTypeEnum.V | ParameterTypeEnum.P | ParameterTypeEnum.I | ParameterTypeEnum.D, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            _commands["stop"] = new TCommandDef("stop", 53, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
            // This last entry uses ScriptConstants.BAD_COMMAND, 100, as its opcode, a number no
            // other entry uses. BAD_COMMAND is a plain static field rather than a constant, so the
            // value stored is whatever it holds at the moment this table is built.
            _commands[""] = new TCommandDef("", ScriptConstants.BAD_COMMAND, 0, 0, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE, ParameterTypeEnum.NONE);
        }
    }


}
