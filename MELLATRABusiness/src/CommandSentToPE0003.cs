/*
 * Message IDs of the PE0003 link, sent as the byte after the start byte 126. The board answers a
 * script command with a packet whose ID is that command's opcode (disp 7, dialog 8, cls 9, ...),
 * so those IDs equal the opcodes in ScriptParserTables and the ones shared with
 * ScriptParserTables.CMDASCISCRIPTMSG carry the same numbers. The requests the host sends are
 * numbered from 0x80, above every opcode.
 */
namespace MELLATRA.Business
{
    public enum CommandSentToPE0003
    {
        // board to host
        MSGSTREAMMORE       = 5,
        MSGSTORE            = 6,
        MSGDIALOGBOX        = 8,
        MSGCLEARDISPLAY     = 9,
        MSGSCRIPTFINISHED   = 53,
        MSGSTOREMANY        = 85,
        DIALOGYESNO         = 87,
        DIALOGENTRY         = 88,
        MSGFILECLOSE        = 98,
        MSGSCRIPTERROR      = 99,

        // host to board
        MSGEXECCOMMAND      = 0x80,
        MSGSENDCOMMAND      = 0x81,
        MSGRUN              = 0x82,
        MSGSTOP             = 0x83,
        MSGRESUME           = 0x84,
        MSGCHECKTRACE       = 0x85,
        MSGREADTRACE        = 0x86,
        MSGWRITEREG8        = 0x87,
        MSGWRITEREG16       = 0x88,
        MSGREADREG8         = 0x89,
        MSGREADREG16        = 0x8A,
        MSGGENRESET         = 0x8B,
    }
}
