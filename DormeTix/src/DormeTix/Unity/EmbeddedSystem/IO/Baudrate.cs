/*
 * Serial speeds whose values equal their bits per second; NONE is zero.
 */
namespace DormeTix.Unity.EmbeddedSystem.IO
{
    public enum Baudrate
    {
        NONE = 0,
        _9600 = 9600,
        _19200 = 19200,
        _57600 = 57600,
        _115200 = 115200
    }
}
