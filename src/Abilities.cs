/*
 * Enumerates abilities; its one member stands for swapping with an object.
 */
namespace Nonsentience
{
    public enum Abilities
    {
        SwapWithObject,
    }
}
