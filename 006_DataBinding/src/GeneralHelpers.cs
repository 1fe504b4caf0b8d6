/*
 * Extension helpers for a type-filtered action and for signed integer text.
 */
using System;

namespace DataBinding
{
    public static class GeneralHelpers
    {
        public static void ActOnNotNull<TTargetType>(this object obj, Action<TTargetType> action)
            where TTargetType : class
        {
            
            TTargetType target = obj as TTargetType;
            if(target != null)
            {
                action(target);
            }
        }

        public static string BonusFormat(this int i)
        {
            // Negatives keep their own minus sign; zero and positives get a plus. For example, 3
            // gives +3, 0 gives +0 and -2 gives -2.
            if(i <= -1)
            {
                return i.ToString();
            }
            return "+" + i.ToString(); // apparently format strings don't handle signing properly
        }
    }
}
