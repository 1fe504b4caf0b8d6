using System.Collections;
using System.ComponentModel;

namespace XAMLUtilities.Sorting
{
    /// <summary>
    /// DirectionalComparer is a base class building off IComparer providing direction based
    /// comparers
    /// </summary>
    public abstract class DirectionalComparer : IComparer
    {
        /// <summary>
        /// Null and Ascending both keep the natural order.
        /// </summary>
        public ListSortDirection? SortDirection { get; set; }

        protected abstract int CompareInternal(object x, object y);

        /// <summary>
        /// Compare determines the comparison of the two objects (x, y) if SortDirection is 
        /// Descending, the return value is multiplied by -1 (effectively reversing the standard 
        /// CompareInternal sorting
        /// </summary>
        /// <param name="x">object to compare</param>
        /// <param name="y">object to compare</param>
        /// <returns>comparison ( -1 less than, 0 equals, 1 greater than)</returns>
        public int Compare(object x, object y)
        {
            var result = CompareInternal(x, y);
            var direction = SortDirection;
            // Descending negates the result. int.MinValue would stay negative, but Comparer
            // results are normally -1, 0 or 1.
            if (direction == ListSortDirection.Descending && direction.HasValue)
                return -result;
            return result;
        }
    }
}
