/*
 * Declares a parameterless, void-returning delegate type for passing code blocks around.
 */
using System.Runtime.CompilerServices;

namespace AlviVik.Magicka
{
    using System.Runtime.CompilerServices;

    public delegate void Block0();
}
