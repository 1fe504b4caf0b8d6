// Stand-in for the outside MDX library (not available here), written from its callers in
// AlviVik.Magicka: only the members they use.
namespace MDX
{
    public struct Vector2
    {
        public float X;
        public float Y;
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    public struct Point
    {
        public int X;
        public int Y;
    }
}
