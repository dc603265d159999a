/*
 * Names the rates TimeTickSystem can tick at; PerSecond is the only one.
 */
namespace SelviNia.TickSystem
{
    public enum TickType
    {
        PerSecond
    }
}
