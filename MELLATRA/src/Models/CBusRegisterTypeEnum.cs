namespace MELLATRA.Models
{
    /// <summary>
    /// Kind of a register step; .crr files store it by name.
    /// </summary>
    public enum CBusRegisterTypeEnum
    {
        WRITE8,
        WRITE16,
        READ8,
        READ16
    }
}
