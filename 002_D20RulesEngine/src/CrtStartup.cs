// Declarations only. Module1's first block (Module1.cs, the methods before FindCharInString) is the
// decompiled C++/CLI module start-up and shutdown code of the C runtime (DllMain reasons, atexit
// lists, locale facet cleanup, the module lock). Module1 has no static constructor, so nothing runs
// it, and nothing present calls it: it is not ported. The fields, types and helpers below exist only
// so that block compiles; the helpers do nothing.
using System;
using System.Runtime.InteropServices;

internal static class b
{
	internal struct LanguageSupport { }
	internal struct ThisModule { }
	internal static class Progress
	{
		internal enum State { Uninitialized }
	}
}

internal struct NativeHandleSlot { }

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

internal unsafe partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static delegate*<void>* __onexitbegin_app_domain;
	internal static delegate*<void>* __onexitend_app_domain;
	internal static uint __exit_list_size_app_domain;
	internal static int nc, nm, nx, rv;
	internal static bool nh, nu, nv, nw, of;
	internal static b.Progress.State nf, nk, np, ns;
	internal static std._Fac_node* qf;
	internal static uint rr;
	internal static delegate*<void>* rs, rt;
	internal static void* ru;

	internal static bool cuq() => false;
	internal static bool cur() => false;
	internal static void cuu() { }
	internal static void cvi(b.LanguageSupport* p) { }
	internal static void cvl() { }
	internal static void cwo(std._Fac_node* p) { }
	internal static void cwv(object value) { }
	internal static object cww() => null;
	internal static void cwx() { }
	internal static void emc(string message, Exception inner) { }
	internal static void eme(Exception inner, Exception outer) { }
	internal static void emf(EventHandler handler) { }
	internal static sbyte* emk(std.ErrorMessage* p) => null;
	internal static void emm(int threadId) { }
	internal static void emn(int threadId) { }
	internal static void _app_exit_callback() { }
	internal static int _atexit_m_appdomain(delegate*<void> pf) => 0;
	internal static void _cexit() { }
	internal static void* _encode_pointer(void* p) => p;
	internal static void _exit_callback() { }
}
