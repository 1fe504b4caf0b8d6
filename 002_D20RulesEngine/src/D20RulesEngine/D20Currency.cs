using System;
using System.ComponentModel;

namespace D20RulesEngine
{
    /// <summary>
    /// An amount of money in five coins: astral diamonds, platinum, gold, silver and copper
    /// pieces. 1 ad = 100 pp, 1 pp = 100 gp, 1 gp = 10 sp, 1 sp = 10 cp. The text form, kept in the
    /// "Carried Money" and "Stored Money" per-level strings, lists the coins that are not zero,
    /// e.g. "1 pp 20 gp 5 sp"; zero is "0 gp". A change of the amount is announced, so a property
    /// holding it with [InvalidateOnPropertyChange] is recomputed.
    /// </summary>
    public class D20Currency : IComparable<D20Currency>, INotifyPropertyChanged
    {
        public int ad, pp, gp, sp, cp;

        public event PropertyChangedEventHandler PropertyChanged;

        // Coin names from the largest down, with the worth of each in copper pieces.
        static readonly string[] names = { "ad", "pp", "gp", "sp", "cp" };
        static readonly long[] worth = { 1000000, 10000, 100, 10, 1 };

        public static readonly D20Currency Zero = new D20Currency();

        public D20Currency()
        {
        }

        public D20Currency(D20Currency other)
        {
            if (other != null)
                Set(other.Coins());
        }

        public int Astral { get { return ad; } }
        public int Platinum { get { return pp; } }
        public int Gold { get { return gp; } }
        public int Silver { get { return sp; } }
        public int Copper { get { return cp; } }

        int[] Coins()
        {
            return new int[] { ad, pp, gp, sp, cp };
        }

        void Set(int[] c)
        {
            ad = c[0]; pp = c[1]; gp = c[2]; sp = c[3]; cp = c[4];
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        // The whole amount in copper pieces.
        public long Value()
        {
            long total = 0;
            int[] c = Coins();
            for (int i = 0; i < c.Length; i++)
                total += c[i] * worth[i];
            return total;
        }

        /// <summary>
        /// Reads "12 gp 5 sp", "12gp, 5sp" or a bare number (gold pieces); coin names ignore case.
        /// An empty text is zero. On false (null or unreadable text) the amount is unchanged.
        /// </summary>
        public bool FromString(string text)
        {
            if (text == null)
                return false;

            int[] c = new int[5];
            string[] parts = text.Replace(",", " ").Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                int digits = 0;
                while (digits < part.Length && (char.IsDigit(part[digits]) || (digits == 0 && part[0] == '-')))
                    digits++;
                string unit = part.Substring(digits);
                if (unit.Length == 0 && i + 1 < parts.Length && !char.IsDigit(parts[i + 1][0]) && parts[i + 1][0] != '-')
                    unit = parts[++i];
                int n;
                if (!int.TryParse(part.Substring(0, digits), out n))
                    return false;
                int k = (unit.Length == 0) ? 2 : Array.IndexOf(names, unit.ToLowerInvariant());
                if (k < 0)
                    return false;
                c[k] += n;
            }
            Set(c);
            return true;
        }

        public override string ToString()
        {
            string s = "";
            int[] c = Coins();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] != 0)
                    s += ((s.Length > 0) ? " " : "") + c[i] + " " + names[i];
            }
            return (s.Length > 0) ? s : "0 gp";
        }

        public void Add(D20Currency other)
        {
            int[] c = Coins(), o = other.Coins();
            for (int i = 0; i < c.Length; i++)
                c[i] += o[i];
            Set(c);
        }

        public void Subtract(D20Currency other)
        {
            int[] c = Coins(), o = other.Coins();
            for (int i = 0; i < c.Length; i++)
                c[i] -= o[i];
            Set(c);
        }

        public void Multiply(int n)
        {
            int[] c = Coins();
            for (int i = 0; i < c.Length; i++)
                c[i] *= n;
            Set(c);
        }

        public bool IsLess(D20Currency other)
        {
            return CompareTo(other) < 0;
        }

        // Any amount is greater than null.
        public int CompareTo(D20Currency other)
        {
            return (other == null) ? 1 : Value().CompareTo(other.Value());
        }

        /// <summary>
        /// Turns the coins into a set with no count below zero and the same worth: from the
        /// largest coin down, each kind is kept as far as the amount still allows, and the rest
        /// becomes gold, silver and copper. A negative amount gets the same coins, all negative.
        /// Example: 1 pp -20 gp 5 sp becomes 80 gp 5 sp.
        /// </summary>
        public void CashIn()
        {
            long total = Value();
            int sign = (total < 0) ? -1 : 1;
            int[] c = Coins();
            total *= sign;
            for (int i = 0; i < 4; i++)
            {
                c[i] = (int)Math.Max(0, Math.Min(c[i] * sign, total / worth[i]));
                total -= c[i] * worth[i];
            }
            c[2] += (int)(total / 100);
            c[3] += (int)(total / 10 % 10);
            c[4] = (int)(total % 10);
            Set(c);
            Multiply(sign);
        }
    }
}
