/*
 * A native-layout struct that wraps a text pointer. Assign forwards both struct pointers to
 * AssignStringTableRef.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace D20RulesEngine
{
	[Microsoft.VisualC.MiscellaneousBits(64)]
	[StructLayout(LayoutKind.Sequential), CLSCompliant(false), NativeCppClass, DebugInfoInPDB]
	public unsafe struct StringTableStr
	{
		public char* text;

		public static unsafe void Assign(StringTableStr* p, StringTableStr* t)
		{
			Module1.AssignStringTableRef(p, t);
		}
	}
}
