/*
 * Abstract result whose bytes SimpleSerialPort.Read fills after reading the port.
 */
using DormeTix.CSharp.System;

namespace DormeTix.Unity.EmbeddedSystem.IO
{
    public abstract class Response
    {
        public virtual byte[] bytes { get; set; }
    }
}
