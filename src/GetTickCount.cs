/*
 * An internal delegate type for a parameterless function that returns a long.
 */
namespace JalviRel
{
    internal delegate long GetTickCountDelegate();
}
