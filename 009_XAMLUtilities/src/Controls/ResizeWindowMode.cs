/*
 * Compass edges and corners, plus None, that identify a window resize direction.
 */
namespace XAMLUtilities.Controls
{
    public enum ResizeWindowMode
    {
        None,
        W,
        E,
        N,
        NW,
        NE,
        S,
        SW,
        SE,
    }
}
