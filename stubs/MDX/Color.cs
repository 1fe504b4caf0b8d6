// Stand-in for the outside MDX library (not available here), written from its callers in
// AlviVik.Magicka: a colour built from R, G, B, A bytes, and the named colour Transparent, found by
// reflection (the converter hands other names to System.Drawing's converter).
namespace MDX
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
    }
}
