using System;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.GeneralHelpers
{
	/// <summary>
	/// Can be used as a dictionary key to hold object references.  If the Weak property is true, then
	/// the given values will be stored as Weak references.
	/// </summary>
	public class EventKey
	{
		protected object[] Values {get; set;}
		public bool Weak {get; set;}
		/// <summary>
		/// Starts at -1 and XORs each value's hash in, computed before values are wrapped; keys
		/// holding the same values in another order share a hash.
		/// </summary>
		int hashCode = -1;
		
		public EventKey (bool weak, params object[] values)
		{
			Values = values;
			Weak = weak;
			
			for (int ii = 0 ; ii < values.Length ; ii++)
			{
				hashCode ^= values[ii].GetHashCode();
				// When weak, every value is replaced in place in the caller's array, so that array is changed
				// too.
				if (weak)
				{
					values[ii] = values[ii].ToWeakReference();
				}
			}
		}
		
		/// <summary>
		/// False once any weakly held value has been collected; such keys can be pruned from
		/// dictionaries.
		/// </summary>
		public bool IsAlive
		{
			get
			{
				for (int ii = 0 ; ii < Values.Length ; ii++)
				{
					if (this.GetValue<object>(ii) == null)
					{
						return false;
					}
				}
				return true;
			}
		}
		
		public override bool Equals (object obj)
		{
			if (Object.ReferenceEquals(this, obj))
			{
				return true;
			}

			EventKey other = obj as EventKey;
			
			if (other == null)
			{
				return false;
			}
			
			if (other.Values.Length != Values.Length)
			{
				return false;
			}
			
			for (int ii = 0 ; ii < other.Values.Length ; ii++)
			{
				// Compares the live targets, so two keys whose targets were both collected compare
				// equal.
				if (!Object.Equals (other.GetValue<object>(ii), this.GetValue<object>(ii)))
				{
					return false;
				}
			}
                
			return true;
		}
		
		public override int GetHashCode ()
		{
			return hashCode;
		}
		
		public TTargetType GetValue <TTargetType>(int i)
		{
			var wr = Values[i] as IWeakReference;
			
			if (wr != null)
			{
				return (TTargetType)wr.Target;
			}
			else
			{
				return (TTargetType)Values[i];
			}
		}

		public TTargetType GetValueOrNull <TTargetType>(int i) where TTargetType : class
		{
			var wr = Values[i] as IWeakReference;
			
			if (wr != null)
			{
				return wr.Target as TTargetType;
			}
			else
			{
				return Values[i] as TTargetType;
			}
		}
	}
}
