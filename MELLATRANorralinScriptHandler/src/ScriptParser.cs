/*
 * Compiles a script file into three tables that callers read after ProcessScript: commands with up
 * to three typed parameters, numbered labels, and string literals. The first pass reads only lines
 * that begin with a letter, digit or underscore and registers them as declarations;
 * PostProcessLabels then reorders and numbers them. The second pass compiles every other
 * non-comment line, turning if/elseif/else/endif and while/endwhile into jumps by editing earlier
 * entries of the command table, and gives each command label the number of the next command.
 * Problems go into Errors, and all tables and counters persist until ClearParser runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;


using MELLATRA.NorralinScriptHandler.Components;
using MELLATRA.NorralinScriptHandler.ParserTools;

namespace MELLATRA.NorralinScriptHandler
{
    public class ScriptParser
    {
        private string _scriptFilename;
        /// <summary>
        /// Filled only through RegisterWordError, during both passes; script problems are collected
        /// here instead of being thrown out of ProcessScript.
        /// </summary>
        private List<ScriptError> _errors;
        /// <summary>
        /// Holds the command definitions; they are looked up by the lower-cased word, so command
        /// names in a script are matched without regard to case.
        /// </summary>
        private ScriptParserTables _parserTables;
        /// <summary>
        /// Holds labels in definition order during pass one; PostProcessLabels rebuilds it in
        /// output order, and pass two overwrites CommandNo of COMMAND labels with command numbers.
        /// </summary>
        private List<TLabel> _labelTable;
        /// <summary>
        /// Holds string literals in the order RegisterString meets them; because _idStringNo starts
        /// at zero with an empty list, each StringNo equals its index here.
        /// </summary>
        private List<TString> _stringTable;
        /// <summary>
        /// Holds compiled commands in creation order. The control-flow helpers search it backwards
        /// and edit earlier entries in place, so its order has to follow the script.
        /// </summary>
        private List<TCommand> _commandTable;
        /// <summary>
        /// Counts labels in pass one to give VariableNo, then PostProcessLabels resets it and
        /// reuses it to hand out the final slot numbers.
        /// </summary>
        private int _idLabelNo;
        /// <summary>
        /// Holds the number the next compiled command will get. Jump targets are computed from it,
        /// so each step advances it by the slots its command takes: one for an ordinary command,
        /// two for elseif, none for endif.
        /// </summary>
        private int _idCommandNo;
        /// <summary>
        /// Holds the next string number and is advanced only by RegisterString.
        /// </summary>
        private int _idStringNo;

        /// <summary>
        /// Word separators for SplitSeparators; commas and parentheses are turned into spaces
        /// before splitting, so they need no entry here.
        /// </summary>
        private char[] _sepSpaceChars = new char[] { ' ', '\t' };

        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptParser()
        {
            // Creates fresh tables; ClearParser later empties these same list objects instead of
            // replacing them.
            Initialize();

        }

        #region properties

        /// <summary>
        /// Each property returns the live list, so entries appear while ProcessScript runs and
        /// disappear when ClearParser runs.
        /// </summary>
        public List<ScriptError> Errors { get { return _errors; } }

        /// <summary>
        /// After ProcessScript this list is in the order PostProcessLabels builds: counter labels,
        /// WORD labels with their value rows, buffers, then constants.
        /// </summary>
        public List<TLabel> LabelTable { get { return _labelTable; } }

        public List<TString> StringTable { get { return _stringTable; } }

        /// <summary>
        /// Entries are in creation order; an elseif line adds two entries here, the jump that ends
        /// the branch before it and its own comparison.
        /// </summary>
        public List<TCommand> CommandTable { get { return _commandTable; } }

        #endregion


        /// <summary>
        /// Initialize the parser
        /// </summary>
        private void Initialize()
        {
            // The definition tables are created only here and not in ClearParser, so they stay the
            // same across scripts.
            _parserTables = new ScriptParserTables();
            _labelTable = new List<TLabel>();
            _stringTable = new List<TString>();
            _commandTable = new List<TCommand>();
            _errors = new List<ScriptError>();
            _idLabelNo = 0;
            _idCommandNo = 0;
            _idStringNo = 0;
        }

        /// <summary>
        /// Clear the parser. Prepare the parser to start compiling a new script.
        /// </summary>
        public void ClearParser()
        {
            // Lists are cleared in place, so references taken earlier from the properties now see
            // empty tables.
            _labelTable.Clear();
            _stringTable.Clear();
            _commandTable.Clear();
            _errors.Clear();
            _idLabelNo = 0;
            _idCommandNo = 0;
            _idStringNo = 0;
        }

        /// <summary>
        /// Processes a script file line by line. 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public ParserScriptResultEnum ProcessScript(string filename)
        {
            // The file is read once because both passes walk the same lines, and
            // PostLabelAddressAsignation receives them again as a list.
            string[] strLines = GetLines(filename);

            int lineNumber = 0;

            foreach (var line in strLines)
            {
                lineNumber++;
                // Pass one: every declaration must be registered before any command is compiled,
                // because parameter checks in pass two look words up in _labelTable.
                ParserLineLabel(line, lineNumber);
            }

            // Fixes the label numbers before pass two, since parameter values taken from labels
            // during pass two use them.
            PostProcessLabels();

            // Line numbers restart at one so errors from pass two carry the same numbers as in
            // pass one.
            lineNumber = 0;

            foreach (var line in strLines)
            {
                lineNumber++;
                // Running both calls per line in file order is what gives a command label the
                // number of the first command that follows it in the script.
                ParserLineCommand(line, lineNumber);
                PostLabelAddressAsignation(line, lineNumber, strLines.ToList());
            }

            // Always returns OK; failures are reported only through Errors, and ProcessScript does
            // not clear the tables, so a second script on the same instance appends unless
            // ClearParser runs in between.
            return ParserScriptResultEnum.OK;
        }

        #region line processing

        /// <summary>
        /// Pass-one filter: after comment handling it passes only lines whose first character is a
        /// letter, digit or underscore to RegisterLabel. Indented lines are left for pass two, so
        /// the first character decides whether a line is a declaration or a command.
        /// </summary>
        private void ParserLineLabel(string line, int lineNumber)
        {
            string strLine = line;

            // Empty lines must be skipped before strLine[0] is read further down.
            if (String.IsNullOrEmpty(strLine))
                return;

            // Patch to replace c comments
            strLine = strLine.Replace("//", ";");

            // ignore comments
            if (strLine.StartsWith("#") || strLine.StartsWith(";") || strLine.StartsWith("/"))
                return;

            // Remove comments
            strLine = RemoveComments(strLine);

            // Check for empty line
            if (String.IsNullOrEmpty(strLine))
                return;

            // ignore line if first char is not a label char
            if (!IsLabelValidChar(strLine[0]))
                return;

            // Get lexicon elements of a line, splits by spaces, tabs
            string[] words = GetWordsFromLine(strLine);

            // GetWordsFromLine returns null when the line is blank once parentheses and commas
            // have become spaces.
            if (words == null)
                return;

            // Check for empty line
            if (words.Count() == 0)
                return;

            // Register the label of the actual line
            RegisterLabel(words, line, lineNumber);

        }

        /// <summary>
        /// Pass-two filter with the opposite first-character test to ParserLineLabel: only lines
        /// that do not start with a letter, digit or underscore are compiled as commands.
        /// </summary>
        private void ParserLineCommand(string line, int lineNumber)
        {
            string strLine = line;

            // Any exception while compiling the line, for example from the default branch of
            // RegisterCommand or a getter that cannot find a label, becomes an ERROR_PARSING
            // entry, so the remaining lines are still compiled and the partly built command is not
            // added.
            try
            {
                if (String.IsNullOrEmpty(strLine))
                    return;

                // Patch to replace c comments
                strLine = strLine.Replace("//", ";");

                // Ignore comments
                if (strLine.StartsWith("#") || strLine.StartsWith(";") || strLine.StartsWith("/"))
                    return;

                // Remove comments
                strLine = RemoveComments(strLine);

                // Check for empty line
                if (String.IsNullOrEmpty(strLine))
                    return;

                // Ignore line if first char is a label char
                if (IsLabelValidChar(strLine[0])) 
                    return;

                // Get lexicon elements of a line, splits by spaces, tabs
                string[] words = GetWordsFromLine(strLine);
                if (words == null)
                    return;

                if (words.Count() == 0)
                    return;

                // Register the actual line of command
                RegisterCommand(words, line, lineNumber);
            }
            catch (Exception)
            {

                // The error word is the text Unknown, so LinePosition is where that text occurs in
                // the line, which is -1 unless the line happens to contain it.
                RegisterWordError("Unknown", line, lineNumber, ScriptErrorTypeEnum.ERROR_PARSING);

            }
        }

        /// <summary>
        /// Reports whether ParserLineCommand would hand this line to RegisterCommand, using the
        /// same filtering steps without compiling anything.
        /// </summary>
        private bool IsParserLineCommand(string line, int lineNumber)
        {
            string strLine = line;

            if (String.IsNullOrEmpty(strLine))
                return false;

            // Patch to replace c comments
            strLine = strLine.Replace("//", ";");

            // Ignore comments
            if (strLine.StartsWith("#") || strLine.StartsWith(";") || strLine.StartsWith("/"))
                return false;

            // Remove comments
            strLine = RemoveComments(strLine);

            // Check for empty line
            if (String.IsNullOrEmpty(strLine))
                return false;

            // Ignore line if first char is a label char
            if (IsLabelValidChar(strLine[0]))
                return false;

            // Get lexicon elements of a line, splits by spaces, tabs
            string[] words = GetWordsFromLine(strLine);
            if (words == null)
                return false;

            if (words.Count() == 0)
                return false;

            return true;

        }

        /// <summary>
        /// Runs for every line in pass two right after ParserLineCommand. For a COMMAND label it
        /// sets the label's CommandNo to the number the next command will get and writes that
        /// number into every already compiled parameter whose UnresolvedLabel names the label.
        /// Commands compiled later read the label's CommandNo directly, so references before and
        /// after the label both end with the command number. Example: a label standing before
        /// command 12 gets 12, and an earlier jump naming it has its parameter value changed to 12.
        /// </summary>
        private void PostLabelAddressAsignation(string line, int lineNumber, List<string> lines)
        {
            string strLine = line;

            if (String.IsNullOrEmpty(strLine))
                return;

            // Patch to replace c comments
            strLine = strLine.Replace("//", ";");

            // Ignore comments
            if (strLine.StartsWith("#") || strLine.StartsWith(";") || strLine.StartsWith("/"))
                return;

            // Remove comments
            strLine = RemoveComments(strLine);

            // Check for empty line
            if (String.IsNullOrEmpty(strLine))
                return;

            // Only lines starting with a label char
            if (IsLabelValidChar(strLine[0]))
            {
                string[] words = GetWordsFromLine(strLine);
                if (words == null)
                    return;

                if (words.Count() == 0)
                    return;

                // Check if label goes to a command
                if (CheckIsCommandLabel(words[0]))
                {
                    // Variables, constants and buffers keep the slot numbers from
                    // PostProcessLabels; only labels of type COMMAND become command addresses.
                    TLabel postLabel = RegisterLabelAddressNumber(words, line, lineNumber, lines);
                    if (postLabel != null)
                    {
                        string label = words[0];
                        // Save the address into all the commands with the referenced label
                        foreach (TCommand command in _commandTable)
                        {
                            // paramCounter keeps the two arrays aligned: UnresolvedLabel entry i
                            // names the label behind Params[i].
                            int paramCounter = 0;
                            foreach (string unresolvedLabel in command.UnresolvedLabel)
                            {
                                if (unresolvedLabel == postLabel.Name)
                                {
                                    // Only the value is replaced; the parameter type chosen by
                                    // RegisterGetParameter stays as it was.
                                    command.Params[paramCounter].Value = postLabel.CommandNo;
                                }
                                paramCounter++;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region line words utilities

        /// <summary>
        /// Turns a line into words. Example: a tab followed by cmd (a, b) becomes cmd  a  b after
        /// parentheses and commas are replaced and the ends trimmed, then the words cmd, a and b
        /// once empty words are dropped; if (a&gt;=b) likewise yields if, a, &gt;= and b.
        /// </summary>
        private string[] GetWordsFromLine(string line)
        {

            string strLine = null;

            // Get lexicon elements of a line, splits by spaces, tabs
            strLine = line;

            // Parentheses and commas outside double quotes become spaces, so call-style and
            // space-separated writing give the same words.
            strLine = ReplaceBrackets(strLine);
            strLine = ReplaceCommas(strLine);

            // Trim spaces
            strLine = strLine.Trim();

            // A line that is blank at this point yields null, which callers treat like a line with
            // no words.
            if (String.IsNullOrEmpty(strLine))
                return null;

            // Check for conditional symbols and add spaces to facilitate the parsing
            strLine = AddSpaceBetweenConditionalSymbols(strLine);

            // Split the words in the line
            string[] words = SplitSeparators(_sepSpaceChars, strLine);
            // Runs of separators leave empty entries from SplitSeparators; they are removed here.
            words = RemoveEmptyWords(words);

            return words;
        }

        #endregion

        #region register label/commands/ stuff

        /// <summary>
        /// Compiles one command line word by word: word 0 selects the definition and handles the
        /// control-flow keywords, words 1 to 4 become parameters or, at position 2, a comparison
        /// operator. Params has three slots; while slot 2 is empty, a stop parameter of type 0x09
        /// is written just after the last parameter and is overwritten by the next one. A
        /// control-flow marker placed in slot 2 suppresses the stop. Example: cmd a b ends with a,
        /// b and the stop in slots 0 to 2.
        /// </summary>
        private void RegisterCommand(string[] words, string line, int lineNumber)
        {
            bool BresultValidate = false;

            int wordNo = 0;
            int idParamCounter = 0;

            int numberWords = words.Length;

            bool breakWhile = false;

            TCommandDef commandDef = null;

            TCommand newCommand = new TCommand();

            // A break inside the switch only leaves the switch; breakWhile then ends the loop
            // after wordNo has been advanced.
            while (wordNo < numberWords)
            {
                switch (wordNo)
                {
                    // Word 0 is checked against the definition table without regard to case.
                    case 0:
                        // First word should be the name of the comamnd
                        BresultValidate = ValidateCommand(words[wordNo]);
                        if (!BresultValidate)
                        {
                            RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_COMMAND);
                            // With no definition the line has nothing more to check or append.
                            return;
                        }
                        else
                        {
                            // Command Assignation

                            // Get Command Definition from the name of the commmand
                            commandDef = GetCommandDef(words[wordNo]);

                            // Assign command Name, and Command Code
                            newCommand.Name = commandDef.Name;
                            newCommand.CommandCode = commandDef.Number;

                            newCommand.LineNumber = lineNumber;
                            // The number is taken before any special handling; the endif, else and
                            // elseif helpers read and advance _idCommandNo themselves.
                            newCommand.CommandNo = _idCommandNo;

                            //------------------------------
                            // Specific Post Processing for 
                            // certain commands
                            //------------------------------
                            // 
                            // endif
                            if (newCommand.CommandCode == 0x1001)
                            {
                                // endif compiles to no command: it only fills in the open if, else
                                // or elseif, and returning here skips both the counter increment
                                // and the append at the end of this method.
                                bool proccessed = ProcessEndIfCommand(line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_ENDIF_COMMAND);
                                    breakWhile = true;
                                    break;
                                }

                                return;
                            }

                            // else
                            if (newCommand.CommandCode == 0x1008)
                            {
                                // On success the else helper appends the command and advances the
                                // counter itself, so control returns without reaching the common
                                // append.
                                bool proccessed = ProcessElseCommand(newCommand, line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_ELSE_COMMAND);
                                    breakWhile = true;
                                    break;
                                }

                                return;
                            }

                            // elseif
                            if (newCommand.CommandCode == 0x1009)
                            {
                                // Unlike else, elseif continues: the helper appends a placeholder
                                // copy and takes one number, and this command falls through to the
                                // increment below for a second number and later parses its
                                // comparison at word 2.
                                bool proccessed = ProcessElseIfCommand(newCommand, line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_ELSEIF_COMMAND);
                                    breakWhile = true;
                                    break;
                                }

                            }

                            // endwhile
                            if (newCommand.CommandCode == 0x1003)
                            {
                                // endwhile appends a copy of the matching while with the reversed
                                // test, so nothing from this line reaches the common append.
                                bool proccessed = ProcessEndWhileCommand(line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_ENDWHILE_COMMAND);
                                    breakWhile = true;
                                    break;
                                }

                                return;
                            }

                            // Only ordinary commands, if, while and elseif reach this increment.
                            _idCommandNo++;

                        }


                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        //Parameters definition Jumps and conditions that use the word parameter to define the relational operator

                        if (wordNo == 2)
                        {

                            // jmpc
                            if (newCommand.CommandCode == 0x14 && newCommand.Name == "jmpc")
                            {
                                // In jmpc a = b target, word 2 is the operator: the helper sets
                                // the compare code and a type 0x14 marker in slot 2, and the break
                                // keeps the operator from counting as a parameter; the third
                                // parameter later replaces the marker. The name test means only a
                                // command named jmpc takes this path, even when else or elseif
                                // rewrote the code to 0x14.
                                bool proccessed = ProcessJmpcCommand(ref newCommand, words[wordNo], line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_IF_COMMAND);
                                    breakWhile = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // jsrc
                            if (newCommand.CommandCode == 0x21 && newCommand.Name == "jsrc")
                            {
                                // jsrc takes its operator the same way, with codes from 0x22 and a
                                // type 0x21 marker in slot 2.
                                bool proccessed = ProcessJsrcCommand(ref newCommand, words[wordNo], line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_IF_COMMAND);
                                    breakWhile = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            if (wordNo == 2)
                            {
                                // At word 2 slot 2 is still empty for ordinary commands, because
                                // the stop went into slot 1; for an elseif it holds the 0x1009
                                // marker left by ProcessElseIfCommand, and that is how an elseif
                                // reaches ProcessScriptElseIfCommand.
                                TParameter parameter = newCommand.Params[2];
                                if (parameter != null)
                                {
                                    if (parameter.Type == 0x1009)
                                    {
                                        bool proccessed = ProcessScriptElseIfCommand(ref newCommand, words[wordNo], line, lineNumber);
                                        if (!proccessed)
                                        {
                                            RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_ELSEIF_COMMAND);
                                            breakWhile = true;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }

                                    }
                                }
                            }

                            // if
                            if (newCommand.CommandCode == 0x1000)
                            {
                                // An if gets the jump code for the opposite test and a 0x1000
                                // marker, so the compiled command jumps past its block when the
                                // written condition fails; else, elseif or endif later replace the
                                // marker with that target.
                                bool proccessed = ProcessScriptIfCommand(ref newCommand, words[wordNo], line, lineNumber);
                                if (!proccessed)
                                {
                                    RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_IF_COMMAND);
                                    breakWhile = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        // while
                        if (wordNo <= 2)
                        {
                            // while comes in two shapes: with an operator (more than two words) it
                            // is handled at word 2 like if; with a single operand it is handled at
                            // word 1.
                            if (newCommand.CommandCode == 0x1002)
                            {
                                if (words.Length > 2 && wordNo == 2)
                                {
                                    bool proccessed = ProcessScriptWhileCommand(ref newCommand, words[wordNo], line, lineNumber);
                                    if (!proccessed)
                                    {
                                        RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_WHILE_COMMAND);
                                        breakWhile = true;
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                                else if (words.Length <= 2 && wordNo == 1)
                                {
                                    // In the single-operand form the helper puts constant 0 in
                                    // slot 1 and the marker in slot 2; as there is no break on
                                    // success, the operand itself is then registered below as
                                    // parameter 1. Example: while busy compiles to code 0x15 with
                                    // busy, the constant 0 and the marker.
                                    bool proccessed = ProcessSimplifiedScriptWhileCommand(ref newCommand, words[wordNo], line, lineNumber);
                                    if (!proccessed)
                                    {
                                        RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_WHILE_COMMAND);
                                        breakWhile = true;
                                        break;
                                    }
                                }

                            }
                        }

                        // Register the parameter for the command
                        // Process the parameter
                        idParamCounter++;

                        // Counting starts at 1, so exceeding Max_allowed_params is detected on the
                        // first extra parameter word.
                        BresultValidate = ValidateMaxNumberOfParameters(idParamCounter, commandDef);
                        if (!BresultValidate)
                        {
                            // The max number of parameters for this command is exceeded
                            RegisterWordError(words[wordNo], line, lineNumber, ScriptErrorTypeEnum.EXCEDEED_MAX_NUM_PARAMS);
                            breakWhile = true;
                        }
                        else
                        {
                            // Allowed_param_mask holds one mask per position, indexed from zero.
                            ParameterTypeEnum paramType = GetCommandParameterType(idParamCounter, commandDef);
                            // ValidateParameter only checks that the word has a known form;
                            // whether that form is allowed at this position is decided in
                            // RegisterGetParameter, which returns null otherwise.
                            BresultValidate = ValidateParameter(words[wordNo], paramType);
                            if (!BresultValidate)
                            {
                                RegisterWordError(words[wordNo], line, lineNumber, ScriptErrorTypeEnum.WRONG_PARAM);
                                breakWhile = true;
                            }
                            else
                            {
                                // Generate Parameter and add it to the command
                                TParameter newParameter = RegisterGetParameter(words[wordNo], commandDef, idParamCounter, line, lineNumber);
                                if (newParameter == null)
                                {
                                    RegisterWordError(words[wordNo], line, lineNumber, ScriptErrorTypeEnum.FAILED_TO_PROCESS_PARAM);
                                    breakWhile = true;
                                }
                                else
                                {
                                    // Parameter n, counted from 1, goes into Params[n-1]; a third
                                    // parameter replaces any control-flow marker in slot 2.
                                    newCommand.Params[idParamCounter - 1] = newParameter;

                                    // Register if the parameter needs postprocessing to assign CMD address

                                    /* VARIABLE OR REGISTER NAME */
                                    if (IsParameterVariable(words[wordNo]))
                                    {
                                        // this param is a variable or register, it has
                                        // to be resolved later on
                                        newCommand.UnresolvedLabel[idParamCounter-1] = words[wordNo];
                                    }

                                    /* DECREMENTAL IND REG POINTER */
                                    if (IsParameterVariableDecPointer(words[wordNo]))
                                    {
                                        // this param is a pointer to a label (array element), it has
                                        // to be resolved later on
                                        newCommand.UnresolvedLabel[idParamCounter-1] = words[wordNo];
                                    }

                                    /* CONSTANT LABEL */
                                    if (IsParameterConstantLabel(words[wordNo]))
                                    {
                                        // this param is a pointer to a constant label, it has
                                        // to be resolved later on
                                        string str = words[wordNo];

                                        // Each name-based form records the word so
                                        // PostLabelAddressAsignation can replace the value if it
                                        // names a command label; the tests are not exclusive, and
                                        // the last matching one decides what is stored.
                                        newCommand.UnresolvedLabel[idParamCounter-1] = str;

                                    }

                                    /* NORMAL VARIABLE OR REG ELEMENT NO INCREMENTAL OR DECREMENTAL */
                                    if (IsParameterVariableDirect(words[wordNo]))
                                    {
                                        // this param is a pointer to a label or register, it has
                                        // to be resolved later on
                                        newCommand.UnresolvedLabel[idParamCounter-1] = words[wordNo];
                                    }

                                    /* INCREMENTAL IND REG POINTER */
                                    if (IsParameterVariableIncPointer(words[wordNo]))
                                    {
                                        // this param is a pointer to a label (or register?) (array element), it has
                                        // to be resolved later on
                                        newCommand.UnresolvedLabel[idParamCounter-1] = words[wordNo];
                                    }

                                    /* VARIABLE LABEL ADDRESS */
                                    if (IsParameterVariableLabelAddress(words[wordNo]))
                                    {
                                        // this param is a pointer to a label (or register?) (array element), it has
                                        // to be resolved later on
                                        string str = words[wordNo];
                                        // The prefixes are stripped so the stored name compares
                                        // equal to TLabel.Name in PostLabelAddressAsignation; for
                                        // example *loop is stored as loop.
                                        str = str.TrimStart('#');
                                        str = str.TrimStart('$');
                                        str = str.TrimStart('*');

                                        newCommand.UnresolvedLabel[idParamCounter-1] = str;
                                    }

                                    /* VARIABLE LABEL CONSTANT 24 BITS REPRESENTATION */
                                    if (IsParameterVariableLabelConstant(words[wordNo]))
                                    {
                                        // this param is a pointer to a label (or register?) (array element), it has
                                        // to be resolved later on
                                        string str = words[wordNo];
                                        // # and $ are stripped in the same way, so a constant
                                        // written as #LIMIT is stored as LIMIT.
                                        str = str.TrimStart('#');
                                        str = str.TrimStart('$');

                                        newCommand.UnresolvedLabel[idParamCounter-1] = str;
                                    }
                                }
                            }

                        }
                        break;
                    default:
                        // A sixth word reaches this branch; ParserLineCommand catches the
                        // exception and records ERROR_PARSING.
                        throw new Exception("Multiple parameters");
                }


                wordNo++;

                // Escape when all params are processed
                if (breakWhile)
                    break;

                //----------------------------------------------------------
                // Add an stop parameter value at the end of the parameters
                //----------------------------------------------------------
                if (newCommand.Params[2] == null)
                {
                    // While slot 2 is free the stop goes right after the last parameter: after one
                    // parameter in slot 1, after two in slot 2; the next parameter overwrites it.
                    TParameter newParameter = RegisterFinalParameter(idParamCounter, line, lineNumber);
                    newCommand.Params[idParamCounter] = newParameter;
                }


            }//while

            // Checked once after the loop, with idParamCounter holding the number of real
            // parameters; operator words are not counted.
            BresultValidate = ValidateMinNumberOfParameters(idParamCounter, commandDef);
            if (!BresultValidate)
            {
                // The min number of parameters for this command is not reached
                RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.FAILED_MIN_NUM_PARAMS);
                breakWhile = true;
            }

            // Ordinary commands, if, while and elseif are stored here with the CommandNo fixed at
            // word 0; an elseif's number is raised by one later in ProcessEndIfCommand.
            _commandTable.Add(newCommand);

        }

        /// <summary>
        /// Gives the named label the number the next command will receive and returns it, or
        /// returns null when the name is not in _labelTable.
        /// </summary>
        private TLabel RegisterLabelAddressNumber(string[] words, string line, int lineNumber, List<string> lines)
        {
            string label = words[0];

            var result = (from l in _labelTable
                          where l.Name == label
                          select l).FirstOrDefault();

            if (result == null)
                return null;

            result.CommandNo = _idCommandNo;

            return result;
         
        }

        /// <summary>
        /// Closes the if or elseif branch before an else. Searching backwards, the first command
        /// with an if (0x1000) or elseif (0x1009) marker in slot 2 gets a type 0x07 target of the
        /// next command number plus one, the first command of the else body, because the else
        /// itself becomes a jump. The else is rewritten to code 0x14 with a 0x1008 marker, and
        /// ProcessEndIfCommand later puts the endif address in its slot 0. Example: if at 0, body
        /// at 1, else at 2: the if targets 3.
        /// </summary>
        private bool ProcessElseCommand(TCommand newCommand, string line, int lineNumber)
        {
            // Obtain the current line number
            int idLineNumber = _idCommandNo;
            // idLog walks the command table from the last entry backwards.
            int idLog = _commandTable.Count;
            bool successfullyProcessed = false;

            // Get last if command in command tables
            if (_commandTable.Count == 0)
                return false;

            // Go to inmmediately last command
            idLog--;

            // Search the for the last if command in the command table
            while (idLog >= 0)
            {
                TParameter lastParameter = _commandTable[idLog].Params[2];
                if (lastParameter != null)
                {
                    if (lastParameter.Type == 0x1000 || lastParameter.Type == 0x1009) // if flag or else if
                    {
                        // Set the adress of the if or else if line before the else sentence into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        // Plus one skips the jump that the else line itself becomes.
                        newParam.Value = idLineNumber + 1;

                        _commandTable[idLog].Params[2] = newParam;
                        // An elseif before the else still holds the jump that ends the branch
                        // before it; it goes to the else's jump, which ends at endif.
                        if (lastParameter.Type == 0x1009) CloseElseIfJump(idLog, idLineNumber);

                        successfullyProcessed = true;
                        break;
                    }
                }

                idLog--;
            }

            if (successfullyProcessed)
            {
                // Post-Process adding another line in the commands list
                newCommand.CommandNo = _idCommandNo;

                // 0x14 is the code RegisterCommand checks for jmpc; the 0x1008 marker in slot 2 is
                // what ProcessEndIfCommand looks for.
                newCommand.CommandCode = 0x14;
                TParameter newParameter = new TParameter();
                newParameter.Type = 0x1008;
                newCommand.Params[2] = newParameter;
                _idCommandNo++;

            }

            // Without an open if the line is left to RegisterCommand, which appends it once.
            if (successfullyProcessed) _commandTable.Add(newCommand);

            return successfullyProcessed;
        }

        /// <summary>
        /// Closes the previous if or elseif branch and reserves a slot for the jump that ends it.
        /// The earlier branch gets a target of the next number plus one, which will be this
        /// elseif's own comparison. A copy of this command with code 0x14 and a 0x1009 marker is
        /// appended now; the original continues in RegisterCommand, takes the next number and gets
        /// its comparison from ProcessScriptElseIfCommand. Example: if at 0, body at 1, elseif at
        /// 2: the if targets 3, the copy is entry 2, and the next body command gets 4.
        /// </summary>
        private bool ProcessElseIfCommand(TCommand newCommand, string line, int lineNumber)
        {
            // Obtain the current line number
            int idLineNumber = _idCommandNo;
            int idLog = _commandTable.Count;
            bool successfullyProcessed = false;

            // Get last if command in command tables
            if (_commandTable.Count == 0)
                return false;

            // Go to inmmediately last command
            idLog--;

            // Search the for the last if command in the command table
            while (idLog >= 0)
            {
                TParameter lastParameter = _commandTable[idLog].Params[2];
                if (lastParameter != null)
                {
                    if (lastParameter.Type == 0x1000 || lastParameter.Type == 0x1009) // if flag or else if
                    {
                        // Set the adress of the if or else if line before the else sentence into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        newParam.Value = idLineNumber + 1;

                        _commandTable[idLog].Params[2] = newParam;
                        // Likewise an earlier elseif's jump goes to this elseif's jump.
                        if (lastParameter.Type == 0x1009) CloseElseIfJump(idLog, idLineNumber);

                        successfullyProcessed = true;
                        break;
                    }
                }

                idLog--;
            }

            if (successfullyProcessed)
            {
                // Post-Process adding another line in the commands list
                newCommand.CommandNo = _idCommandNo;

                newCommand.CommandCode = 0x14;
                TParameter newParameter = new TParameter();
                newParameter.Type = 0x1009;
                newCommand.Params[2] = newParameter;

                _idCommandNo++;

            }

            // The copy is appended rather than newCommand, because newCommand is still being
            // filled in and is appended separately at the end of RegisterCommand; without an open
            // if there is no copy.
            TCommand newCommand2 = (TCommand)newCommand.Clone();
            if (successfullyProcessed) _commandTable.Add(newCommand2);

            return successfullyProcessed;
        }

        /// <summary>
        /// Resolves the nearest open branch, searching backwards for the first marker it knows in
        /// slot 2. For an if, the false target becomes the endif number. For an else, slot 0 of the
        /// else jump gets that number and slot 2 is cleared, making it a plain jump to the end. For
        /// an elseif, the comparison gets the endif number as false target, the copy before it
        /// becomes a jump to endif with a stop in slot 2, and the comparison's CommandNo is raised
        /// by one to sit after that jump.
        /// </summary>
        private bool ProcessEndIfCommand(string line, int lineNumber)
        {
            // Obtain the current line number
            int idLineNumber = _idCommandNo;
            int idLog = _commandTable.Count;

            // Get last if command in command tables

            if (_commandTable.Count == 0)
                return false;
            // Go to inmmediately last command
            idLog--;

            // Search the for the last if command in the command table
            while (idLog >= 0)
            {
                TParameter lastParameter = _commandTable[idLog].Params[2];
                if (lastParameter != null)
                {
                    if (lastParameter.Type == 0x1000)       // IF COMMAND LOGIC
                    {
                        // Set the adress of the endif line into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        // No command is emitted for endif, so the target is the number the next
                        // command will get. Example: if at 0, body at 1 and 2, then endif: the if
                        // targets 3.
                        newParam.Value = idLineNumber;

                        _commandTable[idLog].Params[2] = newParam;

                        return true;
                    }
                    if (lastParameter.Type == 0x1008)       // ELSE COMMAND LOGIC
                    {
                        // Set the adress of the endif line into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        newParam.Value = idLineNumber;

                        _commandTable[idLog].Params[0] = newParam;
                        _commandTable[idLog].Params[2] = null;

                        return true;
                    }
                    if (lastParameter.Type == 0x1009)       // ELSEIF COMMAND LOGIC
                    {
                        // Set the adress of the endif line into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        newParam.Value = idLineNumber;

                        _commandTable[idLog].Params[2] = newParam;
                        CloseElseIfJump(idLog, idLineNumber);

                        return true;
                    }
                }

                idLog--;
            }


            return false;
        }

        /// <summary>
        /// Turns the copy that an elseif line appended just before its comparison (at idLog) into
        /// a plain jump to target that ends the branch before the elseif.
        /// </summary>
        private void CloseElseIfJump(int idLog, int target)
        {
            TParameter newParam = new TParameter();
            newParam.Type = 0x07;
            newParam.Value = target;
            // The copy from ProcessElseIfCommand is expected directly before the comparison,
            // because both were appended while compiling the same elseif line.
            _commandTable[idLog - 1].Params[0] = newParam;
            TParameter paramHold = new TParameter();

            paramHold.Type = 0x09;
            _commandTable[idLog - 1].Params[2] = paramHold;
            _commandTable[idLog - 1].Params[1] = (TParameter)_commandTable[idLog].Params[1].Clone();

            // Assigning the reference makes both entries share one UnresolvedLabel
            // object, so a later label patch reaches both.
            _commandTable[idLog - 1].UnresolvedLabel = _commandTable[idLog].UnresolvedLabel;

            // The copy keeps the number the two entries shared and the comparison
            // moves up by one. In the ProcessElseIfCommand example the copy stays at 2
            // and the comparison becomes 3, the target the if already holds.
            _commandTable[idLog].CommandNo = _commandTable[idLog].CommandNo + 1;
        }

        /// <summary>
        /// Closes the nearest open while, found by its 0x1002 marker in slot 2. The while gets a
        /// type 0x07 exit target of the next number plus one, the command after the endwhile copy.
        /// A copy of the while is appended as the endwhile: its first type 0x07 parameter searched
        /// from slot 2 down gets the while's number plus one, its CommandNo is the next number, and
        /// PostProcessEndWhileCommand reverses its test. Example: while at 5, body at 6, then
        /// endwhile: the while exits to 8, the endwhile is 7 and jumps back to 6.
        /// </summary>
        private bool ProcessEndWhileCommand(string line, int lineNumber)
        {
            // Obtain the current line number
            int idLineNumber = _idCommandNo;
            int idLog = _commandTable.Count;

            // Get last while command in command tables
            if (_commandTable.Count == 0)
                return false;

            // Go to inmmediately last command
            idLog--;

            // Search the for the last while command in the command table
            while (idLog >= 0)
            {
                TParameter lastParameter = _commandTable[idLog].Params[2];
                if (lastParameter != null)
                {
                    if (lastParameter.Type == 0x1002)
                    {
                        // Set the address after the endwhile line into the parameter
                        // value
                        TParameter newParam = new TParameter();
                        newParam.Type = 0x07;
                        newParam.Value = idLineNumber + 1;

                        _commandTable[idLog].Params[2] = newParam;

                        // Create a new endwhile command
                        TCommand newCommand = (TCommand)_commandTable[idLog].Clone();
                        newCommand.LineNumber = lineNumber;

                        // Slots 2, 1 and 0 are searched in that order.
                        int lastParam = 3;
                        for (int i = lastParam - 1; i >= 0; i--)
                        {
                            TParameter pLoop = newCommand.Params[i];
                            if (pLoop.Type == 0x07)
                            {
                                newCommand.Params[i].Value = newCommand.CommandNo + 1;
                                break;
                            }
                        }

                        newCommand.CommandNo = _idCommandNo++;

                        // The reversed code makes the copy jump back while the loop condition
                        // still holds; a code not in the table is left as it is.
                        bool postprocessed = PostProcessEndWhileCommand(ref newCommand, lineNumber);

                        _commandTable.Add(newCommand);

                        return true;
                    }
                }

                idLog--;
            }

            return false;
        }

        /// <summary>
        /// Swaps each compare code with the one ProcessJmpcCommand uses for the opposite operator:
        /// 21 and 22 (= and !=), 23 and 26 (&gt; and &lt;=), 24 and 25 (&lt; and &gt;=), 27 and 30,
        /// 28 and 31, 29 and 32 (&amp; | ^ and their ! forms). These literals are decimal, unlike
        /// the hex elsewhere: 0x16 is 22. Example: while a &lt; b compiles to 0x19 (&gt;=), so the
        /// while leaves when a &gt;= b, and the endwhile copy gets 0x18 (&lt;) and repeats while a
        /// &lt; b.
        /// </summary>
        private bool PostProcessEndWhileCommand(ref TCommand newCommand, int lineNumber)
        {
            if (newCommand.CommandCode == 0x16)
            {
                newCommand.CommandCode = 21;
                return true;
            }
            else if (newCommand.CommandCode == 21)
            {
                newCommand.CommandCode = 22;
                return true;
            }
            else if (newCommand.CommandCode == 26)
            {
                newCommand.CommandCode = 23;
                return true;
            }
            else if (newCommand.CommandCode == 25)
            {
                newCommand.CommandCode = 24;
                return true;
            }
            else if (newCommand.CommandCode == 24)
            {
                newCommand.CommandCode = 25;
                return true;
            }
            else if (newCommand.CommandCode == 23)
            {
                newCommand.CommandCode = 26;
                return true;
            }
            else if (newCommand.CommandCode == 30)
            {
                newCommand.CommandCode = 27;
                return true;
            }
            else if (newCommand.CommandCode == 31)
            {
                newCommand.CommandCode = 28;
                return true;
            }
            else if (newCommand.CommandCode == 32)
            {
                newCommand.CommandCode = 29;
                return true;
            }
            else if (newCommand.CommandCode == 27)
            {
                newCommand.CommandCode = 30;
                return true;
            }
            else if (newCommand.CommandCode == 28)
            {
                newCommand.CommandCode = 31;
                return true;
            }
            else if (newCommand.CommandCode == 29)
            {
                newCommand.CommandCode = 32;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Maps the operator word of a jsrc line to a compare code and puts a type 0x21 marker in
        /// slot 2, which the third parameter later replaces. The codes are hex literals 0x22 to
        /// 0x29 followed by 0x30 to 0x33. Any other word returns false, which RegisterCommand
        /// reports as WRONG_IF_COMMAND.
        /// </summary>
        private bool ProcessJsrcCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x21;

            if (word == "=")
            {
                newCommand.CommandCode = 0x22;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!=")
            {
                newCommand.CommandCode = 0x23;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">")
            {
                newCommand.CommandCode = 0x24;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<")
            {
                newCommand.CommandCode = 0x25;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">=")
            {
                newCommand.CommandCode = 0x26;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<=")
            {
                newCommand.CommandCode = 0x27;
                newCommand.Params[2] = newParameter;
                return true;
            }


            if (word == "&")
            {
                newCommand.CommandCode = 0x28;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "|")
            {
                newCommand.CommandCode = 0x29;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "^")
            {
                newCommand.CommandCode = 0x30;
                newCommand.Params[2] = newParameter;
                return true;
            }

            if (word == "!&")
            {
                newCommand.CommandCode = 0x31;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!|")
            {
                newCommand.CommandCode = 0x32;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!^")
            {
                newCommand.CommandCode = 0x33;
                newCommand.Params[2] = newParameter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the operator word of a jmpc line to codes 0x15 to 0x20 in the order = != &gt; &lt;
        /// &gt;= &lt;= &amp; | ^ !&amp; !| !^, with a type 0x14 marker in slot 2. The if, elseif
        /// and while helpers and PostProcessEndWhileCommand all choose codes from this same set.
        /// </summary>
        private bool ProcessJmpcCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x14;

            if (word == "=")
            {
                newCommand.CommandCode = 0x15;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!=")
            {
                newCommand.CommandCode = 0x16;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">")
            {
                newCommand.CommandCode = 0x17;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<")
            {
                newCommand.CommandCode = 0x18;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">=")
            {
                newCommand.CommandCode = 0x19;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<=")
            {
                newCommand.CommandCode = 0x1A;
                newCommand.Params[2] = newParameter;
                return true;
            }


            if (word == "&")
            {
                newCommand.CommandCode = 0x1B;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "|")
            {
                newCommand.CommandCode = 0x1C;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "^")
            {
                newCommand.CommandCode = 0x1D;
                newCommand.Params[2] = newParameter;
                return true;
            }

            if (word == "!&")
            {
                newCommand.CommandCode = 0x1E;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!|")
            {
                newCommand.CommandCode = 0x1F;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!^")
            {
                newCommand.CommandCode = 0x20;
                newCommand.Params[2] = newParameter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives an if the jmpc code of the opposite operator, because the compiled command jumps
        /// away when the condition is false: = becomes 0x16 (!=), &gt; becomes 0x1A (&lt;=), &amp;
        /// becomes 0x1E (!&amp;) and so on. The 0x1000 marker in slot 2 is later replaced by the
        /// false target.
        /// </summary>
        private bool ProcessScriptIfCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x1000;

            if (word == "=")
            {
                newCommand.CommandCode = 0x16;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!=")
            {
                newCommand.CommandCode = 0x15;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">")
            {
                newCommand.CommandCode = 0x1A;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<")
            {
                newCommand.CommandCode = 0x19;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">=")
            {
                newCommand.CommandCode = 0x18;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<=")
            {
                newCommand.CommandCode = 0x17;
                newCommand.Params[2] = newParameter;
                return true;
            }


            if (word == "&")
            {
                newCommand.CommandCode = 0x1E;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "|")
            {
                newCommand.CommandCode = 0x1F;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "^")
            {
                newCommand.CommandCode = 0x20;
                newCommand.Params[2] = newParameter;
                return true;
            }

            if (word == "!&")
            {
                newCommand.CommandCode = 0x1B;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!|")
            {
                newCommand.CommandCode = 0x1C;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!^")
            {
                newCommand.CommandCode = 0x1D;
                newCommand.Params[2] = newParameter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same opposite-operator mapping as ProcessScriptIfCommand, with a 0x1009 marker
        /// so that an else, a further elseif or endif can find this branch.
        /// </summary>
        private bool ProcessScriptElseIfCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x1009;

            if (word == "=")
            {
                newCommand.CommandCode = 0x16;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!=")
            {
                newCommand.CommandCode = 0x15;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">")
            {
                newCommand.CommandCode = 0x1A;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<")
            {
                newCommand.CommandCode = 0x19;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">=")
            {
                newCommand.CommandCode = 0x18;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<=")
            {
                newCommand.CommandCode = 0x17;
                newCommand.Params[2] = newParameter;
                return true;
            }


            if (word == "&")
            {
                newCommand.CommandCode = 0x1E;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "|")
            {
                newCommand.CommandCode = 0x1F;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "^")
            {
                newCommand.CommandCode = 0x20;
                newCommand.Params[2] = newParameter;
                return true;
            }

            if (word == "!&")
            {
                newCommand.CommandCode = 0x1B;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!|")
            {
                newCommand.CommandCode = 0x1C;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!^")
            {
                newCommand.CommandCode = 0x1D;
                newCommand.Params[2] = newParameter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a while with a single operand: code 0x15, the jmpc code for =, against constant
        /// 0 in slot 1, so the loop is left when the operand equals 0. Slot 1 uses type 0x01, the
        /// type RegisterGetParameter gives constants; slot 0 is filled by RegisterCommand after
        /// this returns.
        /// </summary>
        private bool ProcessSimplifiedScriptWhileCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x1002;

            newCommand.CommandCode = 0x15;
            newCommand.Params[2] = newParameter;

            // Add return value of true
            TParameter returnValue = new TParameter();
            returnValue.Type = 0x01;
            returnValue.Value = 0;
            newCommand.Params[1] = returnValue;

            return true;
        }

        /// <summary>
        /// Uses the same opposite-operator mapping as ProcessScriptIfCommand with a 0x1002 marker,
        /// which ProcessEndWhileCommand searches for.
        /// </summary>
        private bool ProcessScriptWhileCommand(ref TCommand newCommand, string word, string line, int lineNumber)
        {
            TParameter newParameter = new TParameter();
            newParameter.Type = 0x1002;

            if (word == "=")
            {
                newCommand.CommandCode = 0x16;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!=")
            {
                newCommand.CommandCode = 0x15;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">")
            {
                newCommand.CommandCode = 0x1A;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<")
            {
                newCommand.CommandCode = 0x19;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == ">=")
            {
                newCommand.CommandCode = 0x18;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "<=")
            {
                newCommand.CommandCode = 0x17;
                newCommand.Params[2] = newParameter;
                return true;
            }


            if (word == "&")
            {
                newCommand.CommandCode = 0x1E;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "|")
            {
                newCommand.CommandCode = 0x1F;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "^")
            {
                newCommand.CommandCode = 0x20;
                newCommand.Params[2] = newParameter;
                return true;
            }

            if (word == "!&")
            {
                newCommand.CommandCode = 0x1B;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!|")
            {
                newCommand.CommandCode = 0x1C;
                newCommand.Params[2] = newParameter;
                return true;
            }
            if (word == "!^")
            {
                newCommand.CommandCode = 0x1D;
                newCommand.Params[2] = newParameter;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the labels from pass one their final numbers and order. BIT and CONST labels get
        /// no number and go last. Other labels are split into counter labels, WORD labels with
        /// their value rows, and buffers, each buffer taking InitValue consecutive numbers.
        /// Example: A (COMMAND), B (WORD), C (WORD with one extra value row R), D (BUFFER of 4), K
        /// (CONST) gives B 0, A 1, C 2, R 3, D 4, next free number 8, and table order A, B, C, R,
        /// D, K.
        /// </summary>
        private void PostProcessLabels()
        {
            List<TLabel> labelWithCounterTable = new List<TLabel>();
            List<TLabel> labelConstTable = new List<TLabel>();
            List<TLabel> labelBufferTable = new List<TLabel>();
            List<TLabel> labelNoLabelTable = new List<TLabel>();

            bool flagNoLabelType = false;

            //----------------------------------
            // Reorganize Label Table and Assign
            // initial labelnumbers
            //----------------------------------
            _idLabelNo = 0;
            foreach (TLabel label in _labelTable)
            {
                if (label.Type == LabelTypeEnum.BIT || label.Type == LabelTypeEnum.CONST)
                {
                    labelConstTable.Add(label);
                }
                else
                {
                    // Assign Label Number 
                    label.CommandNo = _idLabelNo++;

                    // A NO_LABEL row belongs to the WORD label registered just before it. On the
                    // first row after another kind of label, that label is moved from the counter
                    // list to the row list so the label and its values get consecutive numbers;
                    // the flag stops further rows of the same label from moving another one.
                    if (label.Type == LabelTypeEnum.NO_LABEL)
                    {
                        // ADD THIS LABEL BEFORE THE PREVIOUS ONE
                        if (!flagNoLabelType)
                        {
                            int indexLast = labelWithCounterTable.Count();
                            // RegisterLabel always stores a WORD label before its first value row,
                            // so the counter list holds that label as its last entry here.
                            TLabel labelLast = labelWithCounterTable[indexLast - 1];
                            labelWithCounterTable.Remove(labelLast);
                            labelNoLabelTable.Add(labelLast);
                        }

                        labelNoLabelTable.Add(label);
                        flagNoLabelType = true;
                    }
                    else
                    {
                        if (label.Type == LabelTypeEnum.BUFFER)
                        {
                            labelBufferTable.Add(label);
                        }
                        else
                        {
                            labelWithCounterTable.Add(label);
                            flagNoLabelType = false;
                        }
                    }
                }


            }

            // Numbering restarts for the final layout; every provisional number given in the loop
            // above is replaced.
            _idLabelNo = 0;
            _labelTable.Clear();

            //---------------------
            // labelWithCounterTable
            //---------------------
            labelWithCounterTable.Reverse();
            // Counter labels are numbered in reverse order of definition, so the last one defined
            // gets 0.
            foreach (TLabel label in labelWithCounterTable)
            {
                label.CommandNo = _idLabelNo++;
            }

            //---------------------
            // labelNoLabelTable
            //---------------------
            foreach (TLabel label in labelNoLabelTable)
            {
                label.CommandNo  = _idLabelNo++;
            }

            //---------------------
            // BufferTable
            //---------------------
            foreach(TLabel label in labelBufferTable)
            {
                // A buffer starts at the next free number and reserves InitValue numbers; a buffer
                // of size 0 shares its number with whatever comes after it.
                label.CommandNo = _idLabelNo;
                _idLabelNo+= label.InitValue;

            }

            //---------------------
            // labelWithCounterTable
            //---------------------
            labelWithCounterTable.Reverse();
            // Reversing again restores definition order for the rebuilt table; only the numbers
            // keep the reversed order.
            foreach (TLabel label in labelWithCounterTable)
            {
                _labelTable.Add(label);
            }

            //---------------------
            // labelNoLabelTable
            //---------------------
            foreach (TLabel label in labelNoLabelTable)
            {
                _labelTable.Add(label);
            }

            //---------------------
            // labelBufferTable
            //---------------------
            foreach (TLabel label in labelBufferTable)
            {
                _labelTable.Add(label);
            }

            //---------------------
            // labelConstTable
            //---------------------
            foreach (TLabel label in labelConstTable)
            {
                _labelTable.Add(label);
            }
        }

        /// <summary>
        /// Registers one declaration line: word 0 is the name, word 1 a definition name that
        /// selects the kind, word 2 its value, and for WORD each further word adds an unnamed
        /// NO_LABEL value row. A name without a CONST, WORD or BUFFER type is a COMMAND label,
        /// whose number pass two replaces with a command address. Example: a WORD declaration with
        /// values 1, 2 and 3 gives the named label with InitValue 1 and rows holding 2 and 3, each
        /// with the next VariableNo.
        /// </summary>
        private void RegisterLabel(string[] words, string line, int lineNumber)
        {
            bool BresultValidate = false;

            bool isConst = false;
            bool isWord = false;
            bool isBuffer = false;

            int wordNo = 0;
            int totalWordsLabel = words.Length;

            bool breakWhile = false;

            TLabel label = new TLabel();
            string logLine;

            while (wordNo < totalWordsLabel)
            {
                switch (wordNo)
                {
                    case 0: // Validate label name
                        // Every character must be a letter, digit or underscore, so a trailing
                        // colon or other mark makes the name invalid. An invalid or used name
                        // adds no label.
                        BresultValidate = ValidateLabel(words[wordNo]);
                        if (!BresultValidate)
                        {
                            RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.WRONG_LABEL);
                            return;
                        }
                        else
                        {
                            // Names are compared case-sensitively against labels already
                            // registered in this pass.
                            BresultValidate = ValidateLabelDuplicate(words[wordNo]);
                            if (!BresultValidate)
                            {
                                RegisterWordError(words[0], line, lineNumber, ScriptErrorTypeEnum.DUPLICATE_LABEL);
                                return;
                            }
                            else
                            {
                                label.Name = words[wordNo];
                                // VariableNo follows definition order and counts value rows too;
                                // CommandNo is assigned separately by PostProcessLabels.
                                label.VariableNo = _idLabelNo;
                                _idLabelNo++;
                                label.LineNumber = lineNumber;

                                label.Type = LabelTypeEnum.COMMAND; // Normal type
                            }
                        }
                        break;

                    case 1: // Validate variable type (MEM/CONST/etc)

                        // The type word must be a known definition name, matched without regard to
                        // case, while the CONST, WORD and BUFFER tests below compare it exactly.
                        BresultValidate = ValidateCommandDefExists(words[wordNo]);
                        if (!BresultValidate)
                        {
                            RegisterWordError(words[1], line, lineNumber, ScriptErrorTypeEnum.WRONG_COMMAND);
                            breakWhile = true;
                        }
                        else
                        {
                            // Command Assignation
                            isConst = CheckIsCommandType(words[1], COMMAND_NAME.CONST);
                            if (isConst)
                            {
                                label.Type = LabelTypeEnum.CONST;
                            }

                            isWord = CheckIsCommandType(words[1], COMMAND_NAME.WORD);
                            if (isWord)
                            {
                                label.Type = LabelTypeEnum.WORD;
                                // A WORD given without a value keeps 0xFFFF as InitValue.
                                label.InitValue = 0xFFFF;
                            }

                            isBuffer = CheckIsCommandType(words[1], COMMAND_NAME.BUFFER);
                            if (isBuffer)
                            {
                                label.Type = LabelTypeEnum.BUFFER;
                            }
                            
                            string[] remainWords = new string[totalWordsLabel - 1];

                            Array.Copy(words, 1, remainWords, 0, words.Length - 1);
                        }
                        break;

                    case 2:

                        // CONST?,don't change
                        if (isConst)
                        {
                            label.Type = LabelTypeEnum.CONST;

                            // Values follow ConvertU16: an optional #, then decimal or $-prefixed
                            // hex, within 0 to 65535; anything else is reported as
                            // WRONG_NUMERIC_VALUE.
                            BresultValidate = ValidateNumericValue(words[wordNo]);
                            if (!BresultValidate)
                            {
                                RegisterWordError(words[2], line, lineNumber, ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE);
                                breakWhile = true;
                                break;
                            }

                            ushort value = 0;
                            // ValidateNumericValue has just accepted the word with the same rules,
                            // so this conversion is expected to succeed.
                            bool resultConvert = ConvertU16(words[wordNo], out value);
                            if (!resultConvert)
                                throw new Exception("Parsing error124");

                            label.InitValue = value;
                        }

                        // Variable 16 bits?
                        if (isWord)
                        {
                            label.Type = LabelTypeEnum.WORD;

                            BresultValidate = ValidateNumericValue(words[wordNo]);

                            if (!BresultValidate)
                            {
                                RegisterWordError(words[2], line, lineNumber, ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE);
                                breakWhile = true;
                                break;
                            }

                            ushort valueW = new ushort();
                            bool resultConvertW = ConvertU16(words[wordNo], out valueW);
                            if(!resultConvertW)
                                throw new Exception("Parsing error125");

                            label.InitValue = valueW;
                        }

                        if (isBuffer)
                        {
                            label.Type = LabelTypeEnum.BUFFER;

                            BresultValidate = ValidateNumericValue(words[wordNo]);

                            if (!BresultValidate)
                            {
                                RegisterWordError(words[2], line, lineNumber, ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE);
                                breakWhile = true;
                                break;
                            }

                            ushort valueW = new ushort();
                            bool resultConvertW = ConvertU16(words[wordNo], out valueW);
                            if (!resultConvertW)
                                throw new Exception("Parsing error126");

                            // For a buffer the value is its size, which PostProcessLabels uses to
                            // reserve numbers.
                            label.InitValue = valueW;
                        }

                        break;

                    case 3:
                        // Only WORD declarations take more than three words; the named label is
                        // stored first and each further word starts an unnamed NO_LABEL row with
                        // the next VariableNo.
                        if (isWord)
                        {
                            // Register as normal Word
                            _labelTable.Add(label);

                            // Word labels require two rows, the name and with the initial value
                            label = new TLabel();
                            label.Name = "";
                            label.VariableNo = _idLabelNo;
                            _idLabelNo++;
                            label.LineNumber = lineNumber;

                            label.Type = LabelTypeEnum.NO_LABEL; // Data type

                            BresultValidate = ValidateNumericValue(words[wordNo]);

                            if (!BresultValidate)
                            {
                                RegisterWordError(words[2], line, lineNumber, ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE);
                                breakWhile = true;
                                break;
                            }

                            ushort valueW = 0;
                            bool resultConvert = ConvertU16(words[wordNo], out valueW);
                            if (!resultConvert)
                                throw new Exception("Parsing error125");

                            label.InitValue = valueW;
                        }
                        else
                        {
                            // exceed number of possible words
                            RegisterWordError(words[3], line, lineNumber, ScriptErrorTypeEnum.UNKNOWN_EXCEED_NUM_PARAMS);
                            // Any other declaration with a fourth word is rejected here.
                            breakWhile = true;
                        }

                        break;
                    default:
                        if (isWord)
                        {

                            // Each further value first stores the row built for the previous word
                            // and then starts a new one; the last row is stored after the loop.
                            _labelTable.Add(label);

                            // Word labels require two rows, the name and with the initial value
                            label = new TLabel();
                            label.Name = "";
                            label.VariableNo = _idLabelNo;
                            _idLabelNo++;
                            label.LineNumber = lineNumber;

                            label.Type = LabelTypeEnum.NO_LABEL; // Data type

                            BresultValidate = ValidateNumericValue(words[wordNo]);

                            if (!BresultValidate)
                            {
                                RegisterWordError(words[2], line, lineNumber, ScriptErrorTypeEnum.WRONG_NUMERIC_VALUE);
                                breakWhile = true;
                                break;
                            }

                            ushort valueW = 0;
                            bool resultConvert = ConvertU16(words[wordNo], out valueW);
                            if (!resultConvert)
                                throw new Exception("Parsing error125");

                            label.InitValue = valueW;
                        }

                        else
                            breakWhile = true;


                        break;
                }


                wordNo++;

                // Escape when all params are processed
                if (breakWhile)
                    break;

            }//while

            // Stores the last label built: the named label, or for a WORD with several values its
            // final value row.
            _labelTable.Add(label);
            logLine = String.Format("L - {0}", label.Name);
            // Each registration is echoed to the console with an L prefix.
            Console.WriteLine(logLine);
        }

        /// <summary>
        /// Records an error for the line; LinePosition is the first occurrence of the given word in
        /// the original line, or -1 when it does not occur, as String.IndexOf returns.
        /// </summary>
        private void RegisterWordError(string label, string line, int lineNumber, ScriptErrorTypeEnum errorType)
        {
            int posChar = line.IndexOf(label);
            ScriptError newError = new ScriptError()
            {
                Line = line,
                LineNumber = lineNumber,
                LinePosition = posChar,
                Type = errorType
            };

            _errors.Add(newError);
        }

        /// <summary>
        /// Builds the type 0x0009 stop parameter that RegisterCommand places after the last
        /// parameter; no value is set.
        /// </summary>
        private TParameter RegisterFinalParameter(int parNumber, string line, int lineNumber)
        {
            TParameter newParam = new TParameter();

            newParam.Type = 0x0009;

            return newParam;
        }

        /// <summary>
        /// Stores the literal without its surrounding double quotes and gives it the next StringNo,
        /// which type 0x06 parameters carry as their value. Example: the word "Ready" with its
        /// quotes is stored as Ready.
        /// </summary>
        private TString RegisterString(string str)
        {
            TString newString = new TString();
            newString.Value = str.Trim('"');
            newString.StringNo = _idStringNo++;

            _stringTable.Add(newString);

            return newString;
        }

        /// <summary>
        /// Turns one parameter word into a TParameter by testing the forms the definition allows at
        /// this position in a fixed order: indexed pointer (P), post-increment (I), post-decrement
        /// (D), constant label (C), variable (V), string (S), address (A), numeric constant (C),
        /// label (L). The first allowed form that matches wins, so with C and V both allowed a
        /// constant name becomes its literal value rather than a variable reference. Returns null
        /// when no allowed form matches.
        /// </summary>
        private TParameter RegisterGetParameter(string par, TCommandDef cmdDef, int parNumber, string line, int lineNumber)
        {
            if (parNumber > 3)
            {
                throw new Exception("Exceeded number of parameters");
            }

            TParameter newParam = new TParameter();

            // parNumber counts from 1; the mask array is indexed from zero.
            ParameterTypeEnum paramType = cmdDef.Allowed_param_mask[parNumber - 1];

            //---------------------
            // Pointer 0
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.P))
            {
                if (IsParameterVariablePointer(par))
                {
                    newParam.Type = 0x3;    // this is VARIABLE POINTER, no increments nor decrements

                    TLabel refLabel = GetParameterVariablePointer(par);
                    newParam.Value = refLabel.CommandNo;
                    // The index label's number sits in bits 4 to 7 of Type beside the form code in
                    // bits 0 to 3, and only its low four bits survive the mask. Example:
                    // ArrayIndex 2 gives Type 0x23; ArrayIndex 17 gives 0x13.
                    newParam.Type = (ushort)(newParam.Type | ((refLabel.ArrayIndex << 4) & 0x00FF));

                    return newParam;
                }
            }


            //---------------------
            // Pointer 4
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.I))
            {
                if (IsParameterVariableIncPointer(par))
                {
                    newParam.Type = 0x4;    // this is VARIABLE IND INCREMENT POINTER, only allow
                                            // pointer post increment

                    TLabel refLabel = GetParameterVariableIncPointer(par);
                    // For the increment form the shifted index is also ORed into Value over the
                    // base label's number. Example: base 3 and index 2 give Value 0x23 and Type
                    // 0x24.
                    newParam.Value = (ushort)(refLabel.CommandNo | ((refLabel.ArrayIndex << 4) & 0x00FF));
                    newParam.Type = (ushort)(newParam.Type | ((refLabel.ArrayIndex << 4) & 0x00FF));


                    return newParam;
                }
            }


            //---------------------
            // Pointer 5
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.D))
            {
                if (IsParameterVariableDecPointer(par))
                {
                    newParam.Type = 0x5;    // this is VARIABLE IND DECREMENT POINTER, only allow
                    // pointer post decrement


                    TLabel refLabel = GetParameterVariableDecPointer(par);
                    // The decrement form keeps Value as the base label's number and carries the
                    // index only in Type.
                    newParam.Value = (ushort)(refLabel.CommandNo);
                    newParam.Type = (ushort)(newParam.Type | ((refLabel.ArrayIndex << 4) & 0x00FF));


                    return newParam;
                }
            }

            //---------------------
            // Normal 1
            //---------------------
            // Access Constants
			if(paramType.HasFlag(ParameterTypeEnum.C))	// also parameter C
            {
                if (IsParameterConstantLabel(par))
                {
                    newParam.Type = 0x1;
                    // A constant label yields its InitValue: ConvertU16 fails on the name, so
                    // GetParameterConstant falls back to the label lookup.
                    ushort constVal = GetParameterConstant(par);
                    newParam.Value = constVal;
                    return newParam;
                }
            }

            //---------------------
            // Normal 2
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.V))
            {
                if (IsParameterVariableDirect(par))
                {
                    newParam.Type = 0x02;
					
                    // A variable's value is its CommandNo: a slot number from PostProcessLabels,
                    // or a command number for command labels.
                    TLabel refLabel = GetParameterVariableDirect(par);
                    if (refLabel == null)
                    {
                        RegisterWordError(par, line, lineNumber, ScriptErrorTypeEnum.PARAM_NOT_FOUND);
                        return newParam;
                    }
					
                    newParam.Value = refLabel.CommandNo;
					
                    return newParam;
                }
            }

            //---------------------
            // String
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.S))
            {
                if (IsParameterString(par))
                {
                    newParam.Type = 0x06;
                    string strPar = GetParameterString(par);
                    // The word keeps its quotes until RegisterString strips them; the parameter's
                    // value is the string's number.
                    TString newStrPar = RegisterString(strPar);
                    newParam.Value = newStrPar.StringNo;
                    return newParam;
                }
            }

            //---------------------
            // Special
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.T))
            {
                throw new Exception("CHECK THIS OUT");
            }

            //---------------------
            // Special
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.A))
            {
                if (IsParameterAddress(par))
                {
                    newParam.Type = 0x0;
                    // An address word starts with *; its value is the number after it, or the
                    // InitValue of the constant label it names.
                    ushort constVal = GetParameterAddress(par);
                    newParam.Value = constVal;

                    return newParam;
                }
            }

			//---------------------
            // Constant
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.C))
            {
                // Plain numbers such as 10, #10 and $1F land here, and so does a constant written
                // as #LIMIT, because the earlier constant-label test looks the word up with its #
                // still attached.
                if (IsParameterConstant(par))
                {
                    newParam.Type = 0x1;
                    ushort constVal = GetParameterConstant(par);
                    newParam.Value = constVal;
                    return newParam;
                }
            }

            //---------------------
            // Label
            //---------------------
            if (paramType.HasFlag(ParameterTypeEnum.L))
            {
                if (IsParameterLabel(par))
                {
                    newParam.Type = 0x07;

                    // Label parameters get type 0x07, the type the control-flow helpers use for
                    // jump targets. Before the label's own line is reached in pass two this is the
                    // number from PostProcessLabels; PostLabelAddressAsignation later replaces it
                    // through UnresolvedLabel.
                    TLabel refLabel = GetParameterVariableDirect(par);
                    if (refLabel == null)
                    {
                        RegisterWordError(par, line, lineNumber, ScriptErrorTypeEnum.PARAM_NOT_FOUND);
                        return newParam;
                    }
                    newParam.Value = (ushort)refLabel.CommandNo;

                    return newParam;
                }
            }

            // No allowed form matched; RegisterCommand reports this as FAILED_TO_PROCESS_PARAM.
            return null;
        }

        #endregion

        #region validations

        /// <summary>
        /// Parses a 16-bit value: an optional leading #, then either $ followed by hex digits or
        /// plain decimal. Examples: #$1F gives 31 and 300 gives 300, while $10000 and 70000 fail
        /// because they exceed 65535. On failure valout is 0 and false is returned.
        /// </summary>
        private bool ConvertU16(string value, out ushort valout)
        {
            ushort valOut = 0;

            if (value[0] == '#')
                value = value.Remove(0, 1);

            bool bresult = IsHexValue(value);
            if (bresult)
            {
                value = value.Remove(0, 1);

                try
                {
                    valout = Convert.ToUInt16(value, 16);
                    return true;
                }
                catch (Exception)
                {
                    valout = 0;
                    return false;
                }
                
            }
            else
            {
                bool bResult = UInt16.TryParse(value, out valOut);
                if (bResult)
                {
                    valout = valOut;
                    return true;
                }
                else
                {
                    valout = 0;
                    return false;
                }
            }
        }

        /// <summary>
        /// Accepts a word that has any recognised parameter form; the type argument is not
        /// consulted here, and the per-position mask is applied in RegisterGetParameter.
        /// </summary>
        private bool ValidateParameter(string par, ParameterTypeEnum type)
        {
            if (IsParameterVariablePointer(par))
                return true;

            if (IsParameterVariableIncPointer(par))
                return true;

            if (IsParameterVariableDecPointer(par))
                return true;

            if (IsParameterConstantLabel(par))
                return true;

            if (IsParameterVariableDirect(par))
                return true;

            if (IsParameterString(par))
                return true;

            if (IsParameter24Bit(par))
                return true;

            if (IsParameterAddress(par))
                return true;

            if (IsParameterConstant(par))
                return true;

            return false;
        }

        private bool ValidateMinNumberOfParameters(int curParamNumber, TCommandDef cmdDef)
        {
            if (cmdDef.Min_allowed_params > curParamNumber)
                return false; 

            return true;
        }

        /// <summary>
        /// curParamNumber counts from 1, so with Max_allowed_params 2 the check fails on the third
        /// parameter.
        /// </summary>
        private bool ValidateMaxNumberOfParameters(int curParamNumber, TCommandDef cmdDef)
        {
            if (cmdDef.Max_allowed_params < curParamNumber)
                return false;

            return true;
        }

        /// <summary>
        /// Applies the same rules as ConvertU16 without producing the value; RegisterLabel calls it
        /// first so a bad value becomes an error entry instead of an exception.
        /// </summary>
        private bool ValidateNumericValue(string value)
        {
            if (value[0] == '#')
                value = value.Remove(0, 1);

            bool bresult = IsHexValue(value);
            if (bresult)
            {
                value = value.Remove(0, 1);

                try
                {
                    Convert.ToUInt16(value, 16);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                
            }
            else
            {
                ushort resultValue;
                return UInt16.TryParse(value, out resultValue);
            }
        }

        private bool ValidateCommand(string command)
        {
            return ValidateCommandDefExists(command);
        }

        /// <summary>
        /// Lower-cases the word before the lookup, so only lower-case keys in the definition table
        /// can ever match.
        /// </summary>
        private bool ValidateCommandDefExists(string command)
        {
            command = command.ToLower();

            bool exists = _parserTables.Commands.ContainsKey(command);
            if (exists)
                return true;

            return false;
        }

        /// <summary>
        /// Applies to every character of the name the same rule that ParserLineLabel applies to the
        /// first character of a line.
        /// </summary>
        private bool ValidateLabel(string label)
        {
            string str = label;

            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                if (!IsLabelValidChar(ch))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when a label with exactly this name is already registered.
        /// </summary>
        private bool ValidateLabelDuplicate(string label)
        {
            var result = (from l in _labelTable
                         where l.Name == label
                         select l).FirstOrDefault();

            if(result != null)
            {
                // Label already exist
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches base[index] where both parts are registered labels and the word has no + or -
        /// anywhere. Example: buf[i] matches; buf[i++] and buf[i--] are left to the increment and
        /// decrement tests.
        /// </summary>
        private bool IsParameterVariablePointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && !par.Contains('+') && !par.Contains('-')))
                return false;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            bool result = CheckIsParameterLabel(label);
            if (!result)
            {
                return false;
            }

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);
            int length = label2.Length;

            result = CheckIsParameterLabel(label2);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches base[index++]: the part inside the brackets must be longer than two characters
        /// and end in ++, and what remains after removing ++ must be a label. Example: buf[i++]
        /// gives index i, while buf[++] fails the length test.
        /// </summary>
        private bool IsParameterVariableIncPointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && par.Contains('+') && !par.Contains('-')))
                return false;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            bool result = CheckIsParameterLabel(label);
            if (!result)
            {
                return false;
            }

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);
            int length = label2.Length;

            if (length <= 2) return false;
            if (label2[length - 1] != '+') return false;
            if (label2[length - 2] != '+') return false;

            label2 = label2.Replace("++", "");
            result = CheckIsParameterLabel(label2);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decrement counterpart of the increment test: base[index--], with no + anywhere in the
        /// word.
        /// </summary>
        private bool IsParameterVariableDecPointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && !par.Contains('+') && par.Contains('-')))
                return false;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            bool result = CheckIsParameterLabel(label);
            if (!result)
            {
                return false;
            }

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);
            int length = label2.Length;

            if (length <= 2) return false;
            if (label2[length - 1] != '-') return false;
            if (label2[length - 2] != '-') return false;

            label2 = label2.Replace("--", "");
            result = CheckIsParameterLabel(label2);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for the exact name of a CONST label.
        /// </summary>
        private bool IsParameterConstantLabel(string par)
        {
            bool result = CheckIsParameterConstantLabel(par);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True for any registered label name, whatever its type.
        /// </summary>
        private bool IsParameterVariableDirect(string par)
        {
            bool result = CheckIsParameterLabel(par);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same test as IsParameterVariableDirect.
        /// </summary>
        private bool IsParameterVariable(string par)
        {
            bool result = CheckIsParameterLabel(par);
            if (!result)
                return false;

            return true;
        }

        /// <summary>
        /// Strips leading # and then $ and tests for a CONST label; #$LIMIT and #LIMIT both reduce
        /// to LIMIT.
        /// </summary>
        private bool IsParameterVariableLabelConstant(string par)
        {
            par = par.TrimStart('#');
            par = par.TrimStart('$');

            bool result = IsConstantLabel(par);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Strips leading *, then #, then $ and tests for any registered label; *loop reduces to
        /// loop.
        /// </summary>
        private bool IsParameterVariableLabelAddress(string par)
        {
            par = par.TrimStart('*');
            par = par.TrimStart('#');
            par = par.TrimStart('$');

            bool result = CheckIsParameterLabel(par);
            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A word counts as a string when, after dropping parentheses if it both starts and ends
        /// with one, it starts and ends with a double quote.
        /// </summary>
        private bool IsParameterString(string par)
        {
            string str = par;
            if (str.StartsWith("(") && str.EndsWith(")"))
            {
                str = str.Replace("(", "");
                str = str.Replace(")", "");
            }
            if (str.StartsWith("\"") && str.EndsWith("\""))
            {
                return true;
            }

            return false;
        }

        private bool IsParameterLabel(string par)
        {
            bool result = CheckIsParameterLabel(par);
            if (!result)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// True only for labels of type COMMAND, that is names declared without a CONST, WORD or
        /// BUFFER type.
        /// </summary>
        private bool CheckIsCommandLabel(string label)
        {
            var findLabel = (from l in _labelTable
                             where l.Name == label
                             select l).FirstOrDefault();

            if (findLabel != null)
            {
                if (findLabel.Type == LabelTypeEnum.COMMAND)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// No 24-bit form is recognised; this test never matches.
        /// </summary>
        private bool IsParameter24Bit(string par)
        {
            return false;
        }

        /// <summary>
        /// An address word is * followed by $-hex, decimal digits or a CONST label name; *$10 and
        /// *16 both qualify.
        /// </summary>
        private bool IsParameterAddress(string par)
        {
            bool bresult = par.StartsWith("*");
            if (!bresult)
                return false;

            string strNoF0 = par.Substring(1);
            bresult = IsHexValue(strNoF0);
            if (bresult)
                return true;

            bresult = IsNumberValue(strNoF0);
            if (bresult)
                return true;

            bresult = IsConstantLabel(strNoF0);
            if (bresult)
                return true;

            return false;
        }

        /// <summary>
        /// Every # in the word is removed, not only a leading one, before testing for $-hex, digits
        /// or a CONST label name.
        /// </summary>
        private bool IsParameterConstant(string par)
        {
            string strNoF0 = par;

            bool bresult = strNoF0.StartsWith("#");
            if(bresult)
                strNoF0 = strNoF0.Replace("#", "");

            bresult = IsHexValue(strNoF0);
            if (bresult)
                return true;

            bresult = IsNumberValue(strNoF0);
            if (bresult)
                return true;

            bresult = IsConstantLabel(strNoF0);
            if (bresult)
                return true;

            return false;
        }

        /// <summary>
        /// Takes the first label with this exact name and accepts it only when its type is CONST;
        /// BIT labels do not qualify.
        /// </summary>
        private bool IsConstantLabel(string par)
        {
            
            var findLabel = (from l in _labelTable
                             where l.Name == par
                             select l).FirstOrDefault();

            if (findLabel == null)
                return false;

            if (findLabel.Type == LabelTypeEnum.CONST)
                return true;


            return false;
        }

        private bool CheckIsParameterConstantLabel(string label)
        {
            var findLabel = (from l in _labelTable
                             where l.Name == label
                             select l).FirstOrDefault();

            if (findLabel != null)
            {
                if (findLabel.Type == LabelTypeEnum.CONST)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Existence test by exact name against _labelTable.
        /// </summary>
        private bool CheckIsParameterLabel(string label)
        {
            var findLabel = (from l in _labelTable
                             where l.Name == label
                             select l).FirstOrDefault();

            if (findLabel != null)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Getters

        /// <summary>
        /// curParamNumber counts from 1 while the mask array is indexed from zero.
        /// </summary>
        private ParameterTypeEnum GetCommandParameterType(int curParamNumber, TCommandDef cmdDef)
        {
            int newParamNumber = curParamNumber - 1;
            return cmdDef.Allowed_param_mask[newParamNumber];
        }

        /// <summary>
        /// The word is lower-cased before indexing; callers check it first with
        /// ValidateCommandDefExists, since an unknown name cannot be indexed.
        /// </summary>
        private TCommandDef GetCommandDef(string command)
        {
            command = command.ToLower();

            return _parserTables.Commands[command];
        }

        /// <summary>
        /// Returns the first label with this exact name, or null.
        /// </summary>
        private TLabel GetRegLabel(string label)
        {
            var findLabel = (from l in _labelTable
                             where l.Name == label
                             select l).FirstOrDefault();

            if (findLabel != null)
            {
                return findLabel;
            }

            return findLabel;
        }

        /// <summary>
        /// Builds the label for base[index]: the object Clone returns for the base label, with
        /// ArrayIndex set to the index label's number.
        /// </summary>
        private TLabel GetParameterVariablePointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && !par.Contains('+') && !par.Contains('-')))
                return null;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            bool result = CheckIsParameterLabel(label);

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);

            TLabel indirectLabel = GetRegLabel(label2);
            TLabel newLabel = GetRegLabel(label);
            newLabel = (TLabel)newLabel.Clone();
            newLabel.ArrayIndex = indirectLabel.CommandNo;

            return newLabel;
        }

        /// <summary>
        /// Same as GetParameterVariablePointer for base[index++], with the ++ removed before the
        /// index label is looked up.
        /// </summary>
        private TLabel GetParameterVariableIncPointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && par.Contains('+') && !par.Contains('-')))
                return null;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            // Until here we're getting data to access the pointer

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);
            int length = label2.Length;

            if (length <= 2) return null;
            if (label2[length - 1] != '+') return null;
            if (label2[length - 2] != '+') return null;

            // We must remove the '+' chars
            label2 = label2.Replace("++", "");

            // Get the label data
            TLabel indirectLabel = GetRegLabel(label2);
            TLabel newLabel = GetRegLabel(label);
            newLabel = (TLabel)newLabel.Clone();
            newLabel.ArrayIndex = indirectLabel.CommandNo;

            return newLabel;
        }

        /// <summary>
        /// Same as GetParameterVariablePointer for base[index--], with the -- removed before the
        /// index label is looked up.
        /// </summary>
        private TLabel GetParameterVariableDecPointer(string par)
        {
            if (!(par.Contains('[') && par.Contains(']') && !par.Contains('+') && par.Contains('-')))
                return null;

            int indexOpen = par.IndexOf('[');
            int pos1 = indexOpen;
            string label = par.Substring(0, pos1);

            int indexClose = par.IndexOf(']');
            int pos2 = (indexClose - (indexOpen + 1));
            string label2 = par.Substring(indexOpen + 1, pos2);
            int length = label2.Length;

            if (length <= 2) return null;
            if (label2[length - 1] != '-') return null;
            if (label2[length - 2] != '-') return null;

            label2 = label2.Replace("--", "");

            TLabel indirectLabel = GetRegLabel(label2);
            TLabel newLabel = GetRegLabel(label);
            newLabel = (TLabel)newLabel.Clone();
            newLabel.ArrayIndex = indirectLabel.CommandNo;

            return newLabel;
        }

        private TLabel GetParameterVariableDirect(string par)
        {
            TLabel newLabel = GetRegLabel(par);

            return newLabel;
        }

        /// <summary>
        /// Returns the quoted literal with its quotes, after dropping surrounding parentheses, or
        /// an empty string when the word is not a string.
        /// </summary>
        private string GetParameterString(string par)
        {
            string str = par;
            if (str.StartsWith("(") && str.EndsWith(")"))
            {
                str = str.Replace("(", "");
                str = str.Replace(")", "");
            }
            if (str.StartsWith("\"") && str.EndsWith("\""))
            {
                return str;
            }

            return "";
        }

        /// <summary>
        /// Reads an address word: * then a number through ConvertU16, otherwise the InitValue of
        /// the label named after the *. Throws when neither works, which ParserLineCommand turns
        /// into an error entry.
        /// </summary>
        private ushort GetParameterAddress(string par)
        {
            bool bresult = par.StartsWith("*");
            if (!bresult)
                return 0;

            string strNo0 = par.Substring(1);

            ushort Result;
            bool bResult = ConvertU16(strNo0, out Result);
            if (!bResult)
            {
                // Get the label / variable from the dictionary

                var findLabel = (from l in _labelTable
                                 where l.Name == strNo0
                                 select l).FirstOrDefault();

                if (findLabel == null)
                    throw new Exception("Fail to parse error124");

                Result = findLabel.InitValue;
            }

            return Result;
        }

        /// <summary>
        /// Reads a constant: all # removed, then a number through ConvertU16, otherwise the
        /// InitValue of the label with that name. Example: #$20 gives 32, and a CONST declared with
        /// value 5 gives 5 by name.
        /// </summary>
        private ushort GetParameterConstant(string par)
        {
            string strNoF0 = par;

            bool bresult = strNoF0.StartsWith("#");
            if (bresult)
                strNoF0 = strNoF0.Replace("#", "");

            ushort Result;
            bool bResult = ConvertU16(strNoF0, out Result);
            if (!bResult)
            {
                // Get the label / variable from the dictionary

                var findLabel = (from l in _labelTable
                                 where l.Name == strNoF0
                                 select l).FirstOrDefault();

                if (findLabel == null)
                    throw new Exception("Fail to parse error123");

                Result = findLabel.InitValue;
            }

            return Result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reads the whole file as UTF-8, one string per line without line endings.
        /// </summary>
        private string[] GetLines(string filename)
        {
            return File.ReadAllLines(filename, Encoding.UTF8);
        }

        /// <summary>
        /// Surrounds the first matching comparison operator with spaces so SplitSeparators makes it
        /// a word of its own. Two-character operators are tried first so &gt;= is not split into
        /// &gt; and =, and == is reduced to a single =, the form the compare helpers accept. The
        /// method returns after the first replacement, so only one operator kind is spaced per
        /// line. Example: a&gt;=b becomes a &gt;= b.
        /// </summary>
        private string AddSpaceBetweenConditionalSymbols(string line)
        {
            if (line.Contains("!="))
            {
                return line.Replace("!=", " != ");
            }
            else if (line.Contains(">="))
            {
                return line.Replace(">=", " >= ");
            }
            else if (line.Contains("<="))
            {
                return line.Replace("<=", " <= ");
            }
            else if (line.Contains("!&"))
            {
                return line.Replace("!&", " !& ");
            }
            else if (line.Contains("!|"))
            {
                return line.Replace("!|", " !| ");
            }
            else if (line.Contains("!^"))
            {
                return line.Replace("!^", " !^ ");
            }

            if (line.Contains("=="))
            {
                return line.Replace("==", " = ");
            }
            else if (line.Contains("="))
            {
                return line.Replace("=", " = ");
            }
            else if (line.Contains(">"))
            {
                return line.Replace(">", " > ");
            }
            else if (line.Contains("<"))
            {
                return line.Replace("<", " < ");
            }
            else if (line.Contains("&"))
            {
                return line.Replace("&", " & ");
            }
            else if (line.Contains("|"))
            {
                return line.Replace("|", " | ");
            }
            else if (line.Contains("^"))
            {
                return line.Replace("^", " ^ ");
            }

            return line;
        }

        /// <summary>
        /// Splits on space or tab outside double-quoted text; a quote switches the quoted state and
        /// stays in the word, and adjacent separators give empty words. Example: cmd "a b" x yields
        /// cmd, the quoted a b with its quotes, and x.
        /// </summary>
        private string[] SplitSeparators(char[] seps, string line)
        {
            List<string> words = new List<string>();


            string tmpstr = "";

            bool inBetweenParenthesis = false;
            foreach (char c in line)
            {
                if (!inBetweenParenthesis)
                {
                    if (c == '\"')
                        inBetweenParenthesis = true;
                }
                else
                {
                    if (c == '\"')
                        inBetweenParenthesis = false;
                }

                if (!inBetweenParenthesis)
                {
                    bool isSep = false;
                    foreach (char sep in seps)
                    {
                        if (c == sep)
                        {
                            isSep = true;
                            break;
                        }
                    }

                    if (isSep)
                    {
                        words.Add(tmpstr);
                        tmpstr = "";
                    }
                    else
                    {
                        tmpstr = tmpstr + c.ToString();
                    }
                }
                else
                {
                    tmpstr = tmpstr + c.ToString();
                }
            }

            words.Add(tmpstr);

            return words.ToArray();
        }

        /// <summary>
        /// Replaces each parenthesis outside double quotes with a space, so cmd(a) reads as cmd a;
        /// square brackets stay for the pointer forms.
        /// </summary>
        private string ReplaceBrackets(string line)
        {
            string newline = "";

            bool inBetweenParenthesis = false;
            bool hasP = false;
            foreach (char c in line)
            {
                if (!inBetweenParenthesis)
                {
                    if (c == '\"')
                        inBetweenParenthesis = true;
                }
                else
                {
                    if (c == '\"')
                        inBetweenParenthesis = false;
                }

                if (!inBetweenParenthesis)
                {
                    if (c == '(')
                    {
                        hasP = true;
                        newline = newline + " ";
                    }
                    else if (c == ')')
                    {
                        hasP = false;
                        newline = newline + " ";
                    }
                    else
                    {
                        newline = newline + c.ToString();
                    }

                }
                else
                {
                    newline = newline + c.ToString();
                }
            }

            return newline;
        }

        /// <summary>
        /// Replaces commas outside double quotes with spaces; commas inside a quoted string are
        /// kept.
        /// </summary>
        private string ReplaceCommas(string line)
        {
            string newline = "";

            bool inBetweenParenthesis = false;
            foreach (char c in line)
            {
                if (!inBetweenParenthesis)
                {
                    if (c == '\"')
                        inBetweenParenthesis = true;
                }
                else
                {
                    if (c == '\"')
                        inBetweenParenthesis = false;
                }

                if (!inBetweenParenthesis)
                {
                    if (c == ',')
                    {
                        newline = newline + " ";
                    }
                    else
                    {
                        newline = newline + c.ToString();
                    }

                }
                else
                {
                    newline = newline + c.ToString();
                }
            }

            return newline;
        }

        /// <summary>
        /// Drops null, empty and white-space-only words.
        /// </summary>
        private string[] RemoveEmptyWords(string[] arr)
        {
            List<string> words = new List<string>();

            foreach (string str in arr)
            {
                if (!String.IsNullOrWhiteSpace(str))
                {
                    words.Add(str);
                }
            }

            return words.ToArray();
        }

        /// <summary>
        /// Reports whether the line starts with white space; the line must have at least one
        /// character.
        /// </summary>
        private bool StartsWithEmptyChar(string line)
        {
            bool isEmpty;
            isEmpty = Char.IsWhiteSpace(line, 0);

            return isEmpty;

        }

        /// <summary>
        /// Cuts the line at the first ; found after position 0; lines starting with ; are skipped
        /// before this is called, and // has already become ;. Example: a tab, then cmd a ; note
        /// becomes the tab and cmd a followed by a space.
        /// </summary>
        private string RemoveComments(string line)
        {
            int posNextChar = line.IndexOf(';');
            if (posNextChar > 0)
            {
                string newString = line.Substring(0, posNextChar);
                return newString;
            }

            return line;
        }

        /// <summary>
        /// A letter, digit or underscore. Used on a line's first character, it separates
        /// declaration lines from command lines, so command lines must start with white space or
        /// another character.
        /// </summary>
        private bool IsLabelValidChar(char c)
        {
            if (!(Char.IsLetter(c)) && (!Char.IsDigit(c)) && c != '_')
                return false;

            return true;
        }

        /// <summary>
        /// Exact, case-sensitive string comparison.
        /// </summary>
        private bool CheckIsCommandType(string str, string cstr)
        {
            if (str == cstr)
                return true;

            return false;
        }

        /// <summary>
        /// Only the first character is tested: a leading $ marks hex. The value must not be empty.
        /// </summary>
        private bool IsHexValue(string value)
        {
            if (value[0] == '$')
                return true;

            return false;
        }

        /// <summary>
        /// True when every character is a digit from 0 to 9.
        /// </summary>
        private bool IsNumberValue(string value)
        {
            string str = value;

            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                if (ch < '0' || ch > '9')
                    return false;
            }

            return true;
        }


        #endregion
    }
}
