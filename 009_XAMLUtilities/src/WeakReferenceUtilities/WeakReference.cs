/*
 * Typed weak reference that keeps the target's hash code from construction, so it stays a stable
 * dictionary key after the target is collected; equality compares the current targets. The helper
 * extensions wrap objects in one.
 */
using System;

namespace XAMLUtilities.WeakReferenceUtilities
{
    public class WeakReference<TTargetType> : WeakReference,IWeakReference
        where TTargetType : class
    {
        int hashCode;

        public WeakReference(TTargetType target)
            : base(target)
        {
            // Target must not be null here, because its hash code is read.
            hashCode = target.GetHashCode();
        }

        public TTargetType Target
        {
            get
            {
                return base.Target as TTargetType;
            }
            set
            {
                base.Target = value;
            }
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        /// <summary>
        /// Two references whose targets were both collected compare equal, because both Targets
        /// read null. Anything that is not an IWeakReference is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            IWeakReference weakReference = obj as IWeakReference;
            if (weakReference == null)
            {
                return false;
            }
            var x = this.Target;
            var y = weakReference.Target;

            return object.Equals(x, y);
        }
    }

    public static class WeakReferenceHelpers
    {
        public static WeakReference ToWeakReference(this object target)
        {
            // An existing WeakReference is returned as it is rather than wrapped again.
            WeakReference wr = target as WeakReference;
            if (wr != null)
            {
                return wr;
            }
            return new WeakReference<object>(target);
        }

        public static WeakReference<TTargetType> ToWeakReference<TTargetType>(this TTargetType target)
            where TTargetType : class
        {
            return new WeakReference<TTargetType>(target);
        }
    }

}
