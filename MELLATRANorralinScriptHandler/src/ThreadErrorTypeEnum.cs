/*
 * Failure kinds a running thread may report; their values run from 0 to 2 in declared order.
 */
namespace MELLATRA.NorralinScriptHandler
{
    /// <summary>
    /// Enum type for active threads that may fail
    /// </summary>
    public enum ThreadErrorTypeEnum
    {
        USB_FAILED,
        MAX_QUEUE_RX,
        WRONG_COMMAND_MESSAGE
    };

}
