/*
 * NONE (-1) stands for a mode that could not be read or set.
 */
namespace DormeTix.Unity.EmbeddedSystem.Bluetooth
{
    public enum ModuleMode
    {
        NONE = -1,
        SLAVE = 0,
        MASTER = 1
    }
}
