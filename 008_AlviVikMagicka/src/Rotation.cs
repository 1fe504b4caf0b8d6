/*
 * Names the two turn directions; VectorMathBase.RotationSign maps them to -1 and +1.
 */
namespace AlviVik.Magicka
{
    public enum Rotation
    {
        Clockwise,
        CounterClockwise
    }
}
