// Stand-in for the outside MDX library (not available here), written from its callers in
// AlviVik.Magicka: a colour built from R, G, B, A bytes, and named colours found by reflection.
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
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
    }
}
