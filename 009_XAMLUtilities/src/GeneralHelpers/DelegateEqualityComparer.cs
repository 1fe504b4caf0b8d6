/*
 * An equality comparer that takes its comparison and hashing from two delegates and serves both
 * the generic and non-generic comparer interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace XAMLUtilities.GeneralHelpers
{
public class DelegateEqualityComparer<TValueType> : IEqualityComparer<TValueType>, IEqualityComparer
{
	/// <summary>
	/// These public fields hide the inherited object methods of the same name. The interface
	/// members below invoke them.
	/// </summary>
	public Func<TValueType, TValueType, bool> Equals;
	public Func<TValueType, int> GetHashCode;
	
	public DelegateEqualityComparer (Func<TValueType, TValueType, bool> equals, Func<TValueType, int> getHashCode)
	{
		this.Equals = equals;
		this.GetHashCode = getHashCode;
	}
	
	bool IEqualityComparer<TValueType>.Equals (TValueType x, TValueType y)
	{
		return this.Equals (x, y);
	}
	                
	int IEqualityComparer<TValueType>.GetHashCode (TValueType obj)
	{
		return this.GetHashCode (obj);
	}

	bool IEqualityComparer.Equals (object x, object y)
	{
		// Both arguments are cast to TValueType, so a non-null argument of another type throws
		// InvalidCastException.
		return this.Equals ((TValueType)x, (TValueType)y);
	}

	int IEqualityComparer.GetHashCode (object obj)
	{
		return this.GetHashCode ((TValueType)obj);
	}
}
}
