/*
 * A native-layout struct with no managed fields. Assign forwards both pointers to
 * Module1.AssignIterator.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
	[Microsoft.VisualC.MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
	internal struct AssignableValue
	{
		public static unsafe void Assign(AssignableValue* p, AssignableValue* t)
		{
			Module1.AssignIterator(p, t);
		}
	}
}
