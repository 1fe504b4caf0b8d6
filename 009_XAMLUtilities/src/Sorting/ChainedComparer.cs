using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XAMLUtilities.Sorting
{
    /// <summary>
    /// ChainedComparer provides the ability to create composite comparers
    /// that will evaluate a chain of IComparer
    /// </summary>
    public class ChainedComparer : DirectionalComparer
    {
        public ChainedComparer()
        {
            Comparers = new List<IComparer>();
        }

        public List<IComparer> Comparers { get; private set; }

        protected override int CompareInternal(object x, object y)
        {
            // The first non-zero result decides, and all equal gives 0. Each chained comparer
            // applies its own direction, and this comparer's direction is applied on top.
            return Comparers.Where(c => c != null).Select(c => c.Compare(x, y)).FirstOrDefault(i => i != 0);
        }
    }
}
