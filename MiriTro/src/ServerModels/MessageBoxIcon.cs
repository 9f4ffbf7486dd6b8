/*
 * Icon codes where aliases share values: Stop, Error and Hand are all 0x10, and so on.
 */
namespace MiriTro.ServerModels
{
    public enum MessageBoxIcon
    {
        None = 0,
        Stop = 0x10,
        Error = 0x10,
        Hand = 0x10,
        Question = 0x20,
        Warning = 0x30,
        Exclamation = 0x30,
        Asterisk = 0x40,
        Information = 0x40
    }
}
