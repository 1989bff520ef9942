/*
 * Identifies the module family a controller talks to, reported through its type property.
 */
namespace DormeTix.Unity.EmbeddedSystem.Bluetooth
{
    public enum ModuleType
    {
        RAYSON,
        SHENZHEN,
        MICROCHIP,
        ACKME
    }
}
