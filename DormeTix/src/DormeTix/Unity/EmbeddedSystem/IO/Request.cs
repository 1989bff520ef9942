/*
 * Abstract payload whose bytes SimpleSerialPort.Send writes to the port unchanged.
 */
namespace DormeTix.Unity.EmbeddedSystem.IO
{
    public abstract class Request
    {
        public byte[] bytes { get; set; }
    }
}
