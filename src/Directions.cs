/*
 * Names the four directions: up, down, left and right.
 */
namespace Nonsentience
{
    public enum Directions
    {
        Up,
        Down,
        Left,
        Right
    }
}
