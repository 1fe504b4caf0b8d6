/*
 * Pairs a companion name with a tier string and sorts companions by name; CompareTo expects the
 * other object to be a CompanionType.
 */
using System;
using System.Windows.Controls;

namespace RulesEngineCommon
{
    public class CompanionType : IComparable
    {
        public CompanionType(string n, string t)
        {
            Name = n;
            Tier = t;
        }

        public string Tier { get; set; }
        public string Name { get; set; }

        public int CompareTo(object other) {
            return this.Name.CompareTo((other as CompanionType).Name);
        }
    }
}
