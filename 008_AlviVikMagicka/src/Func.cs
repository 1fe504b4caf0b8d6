/*
 * Declares another parameterless, void-returning delegate type, the same shape as Block0.
 */
namespace AlviVik.Magicka
{
    public delegate void Func();
}
