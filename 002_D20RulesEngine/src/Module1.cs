/*
 * Handles module startup and shutdown bookkeeping, keeps load-failure messages in GC handle slots,
 * and supplies small native helpers for locks, exit lists, facet lists, string-table references,
 * choices, ability scores and loot. LoadNativeModule stores a message in the slot, counts itself
 * in nx and calls cvi. If that fails, FinishFailedLoad undoes the count before emc reports the
 * slot's message. OnProcessExit decrements the same nx counter, and only the call that brings it
 * to zero reaches cvl. The loot helpers read the "Carried Money" per-level string, subtract the
 * cost and turn down any result below zero. The rest of the helpers work on raw pointers with
 * fixed field offsets.
 */
using D20RulesEngine;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// uint.MaxValue in __native_dllmain_reason means the reason is unset; every other value,
	/// including 0 and 1, counts as set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSet()
	{
		bool result;
		if ((__native_dllmain_reason == uint.MaxValue))
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Reason value 1 counts as attach here and value 0 as detach in IsProcessDetach; the unset
	/// value uint.MaxValue matches neither.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		return 1 == __native_dllmain_reason;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return 0 == __native_dllmain_reason;
	}

	/// <summary>
	/// Uses the same uint.MaxValue sentinel as IsDllMainReasonSet, but tests
	/// __native_vcclrit_reason.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsVcclritReasonSet()
	{
		bool result;
		if ((__native_vcclrit_reason == uint.MaxValue))
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Returns true if the dllmain reason is unset, if the vcclrit reason is set, or if the dllmain
	/// reason is neither 1 nor 0. For example, dllmain reason 1 with the vcclrit reason unset gives
	/// false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldSkipShutdown()
	{
		bool result;
		if (__native_dllmain_reason == uint.MaxValue)
		{
			result = true;
		}
		else
		{
			if (__native_vcclrit_reason != uint.MaxValue)
			{
				result = true;
			}
			else
			{
				result = __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns 0 for any cookie; the only other step is a GC.KeepAlive on a boxed constant.
	/// </summary>
	internal unsafe static int NoOpExitCallback(void* cookie)
	{
		GC.KeepAlive((object)int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, this reads as (cuq() &amp;&amp; !nu) || (cur()
	/// &amp;&amp; !nw &amp;&amp; state is uninitialized). The startup-state test joins only the
	/// cur() branch.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunShutdown()
	{
		bool result;
		if (((cuq()) && ((nu == false))) || ((cur()) && ((nw == false))) && ((__native_startup_state == __enative_startup_state.__uninitialized)))
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsShutdownRequested()
	{
		return nv;
	}

	internal static void ResetExitCounter()
	{
		nm = 0;
	}

	internal static void ResetExitGuard()
	{
		nc = 0;
	}

	internal static void ClearHandlerFlag()
	{
		nh = false;
	}

	/// <summary>
	/// Each of these four resets puts one field (np, nk, ns or nf) back to Uninitialized and
	/// touches nothing else.
	/// </summary>
	internal static void ResetProgressStateP()
	{
		np = b.Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateK()
	{
		nk = b.Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateS()
	{
		ns = b.Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateF()
	{
		nf = b.Progress.State.Uninitialized;
	}

	/// <summary>
	/// Replaces the slot's message, so a later GetNativeHandleMessage returns this text, then calls
	/// cuu. The slot must already hold a handle from AllocateNativeHandle.
	/// </summary>
	internal unsafe static void OnDefaultAppDomainLoadFailed(b.LanguageSupport* p)
	{
		SetNativeHandleMessage((NativeHandleSlot*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		cuu();
	}

	/// <summary>
	/// Sets the unload-registration message, then passes OnProcessExit to emf as an EventHandler.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void OnUnloadRegistrationFailed(b.LanguageSupport* p)
	{
		SetNativeHandleMessage((NativeHandleSlot*)p, "The C++ module failed to load during registration for the unload events.\n");
		emf(new EventHandler(OnProcessExit));
	}

	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback first and clears nu. _cexit runs and the startup state is reset only
	/// while of is set, and of is then cleared so that branch runs once. nw is cleared last.
	/// </summary>
	internal unsafe static int RunExitCallbacks(void* cookie)
	{
		_exit_callback();
		nu = false;
		if (of != false)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			of = false;
		}
		nw = false;
		return 0;
	}

	/// <summary>
	/// Acts only when nm is nonzero and this call is the one that swaps nc from 0 to 1; later calls
	/// do nothing until ResetExitGuard sets nc back to 0. _app_exit_callback always runs inside the
	/// branch, but cvl runs only when the decrement takes nx to zero.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnProcessExit(object source, EventArgs arguments)
	{
		if ((0 != nm) && ((Interlocked.Exchange(ref nc, 1) == 0)))
		{
			bool lastref = Interlocked.Decrement(ref nx) == 0;
			_app_exit_callback();
			if (lastref)
			{
				cvl();
			}
		}
	}

	/// <summary>
	/// Reverses the nx increment that LoadNativeModule made. An exception thrown during this
	/// cleanup goes to eme together with the original load exception, and the catch for
	/// non-Exception throws passes null instead.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void FinishFailedLoad(b.LanguageSupport* p, Exception innerException)
	{
		try
		{
			bool lastref = Interlocked.Decrement(ref nx) == 0;
			RunAppExitCallback();
			if (lastref)
			{
				cvl();
			}
		}
		catch (Exception exception)
		{
			eme(innerException, exception);
		}
		catch
		{
			eme(innerException, null);
		}
	}

	/// <summary>
	/// The generic failure message is stored first, so any failure before cvi finishes has text to
	/// report. The increment and isConstructor are set together in a finally inside a constrained
	/// region, so an asynchronous exception cannot split them. The catch blocks rely on
	/// isConstructor to know whether there is a count to undo.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void LoadNativeModule(b.LanguageSupport* p)
	{
		bool isConstructor = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetNativeHandleMessage((NativeHandleSlot*)p, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref nx);
				isConstructor = true;
			}
			cvi(p);
		}
		catch (Exception exception)
		{
			if (isConstructor)
			{
				FinishFailedLoad(p, exception);
			}
			// The message read back is whatever the slot holds at this point, and it goes to emc
			// after the count has been undone.
			emc(GetNativeHandleMessage((NativeHandleSlot*)p), exception);
		}
		catch
		{
			if (isConstructor)
			{
				FinishFailedLoad(p, null);
			}
			emc(GetNativeHandleMessage((NativeHandleSlot*)p), (Exception)null);
		}
	}

	/// <summary>
	/// Treats the LanguageSupport block as a handle slot and forwards to AllocateNativeHandle.
	/// </summary>
	internal unsafe static b.LanguageSupport* AllocateNativeContext(b.LanguageSupport* p)
	{
		AllocateNativeHandle((NativeHandleSlot*)p);
		return p;
	}

	internal unsafe static void FreeNativeContext(b.LanguageSupport* p)
	{
		FreeNativeHandle((NativeHandleSlot*)p);
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and writes its IntPtr into the slot's first
	/// pointer-sized field. SetNativeHandleMessage and GetNativeHandleMessage convert that field
	/// back into the handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static NativeHandleSlot* AllocateNativeHandle(NativeHandleSlot* p)
	{
		GCHandle gchandle = GCHandle.Alloc((object)null);
		IntPtr value = (IntPtr)gchandle;
		*(void**)p = value.ToPointer();
		return p;
	}

	/// <summary>
	/// Frees the handle stored in the slot and nulls the field, so the slot no longer refers to a
	/// live handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeNativeHandle(NativeHandleSlot* p)
	{
		IntPtr intptr = new IntPtr(*(void**)p);
		GCHandle gchandle = (GCHandle)intptr;
		gchandle.Free();
		*(void**)p = null;
	}

	/// <summary>
	/// Retargets the existing handle to the new string; no new handle is allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static NativeHandleSlot* SetNativeHandleMessage(NativeHandleSlot* p, string str)
	{
		IntPtr intptr = new IntPtr(*(void**)p);
		GCHandle gchandle = (GCHandle)intptr;
		gchandle.Target = str;
		return p;
	}

	/// <summary>
	/// If the target was never set, this returns null, because AllocateNativeHandle starts the
	/// handle with a null target.
	/// </summary>
	internal unsafe static string GetNativeHandleMessage(NativeHandleSlot* p)
	{
		IntPtr intptr = new IntPtr(*(void**)p);
		GCHandle gchandle = (GCHandle)intptr;
		return (string)gchandle.Target;
	}

	/// <summary>
	/// Returns p without reading source; AssignIterator, AssignDk and AssignDr behave the same way.
	/// </summary>
	internal unsafe static std._Container_base_aux* AssignContainerBase(std._Container_base_aux* p, std._Container_base_aux* source)
	{
		return p;
	}

	/// <summary>
	/// Hands the ErrorMessage member, found 12 bytes into the exception object, to emk;
	/// GetRuntimeErrorWhat uses the same offset.
	/// </summary>
	internal unsafe static sbyte* GetLogicErrorWhat(std.logic_error* p)
	{
		return emk((std.ErrorMessage*)((nint)p + 12));
	}

	internal unsafe static sbyte* GetRuntimeErrorWhat(std.runtime_error* p)
	{
		return emk((std.ErrorMessage*)((nint)p + 12));
	}

	/// <summary>
	/// Registers pf in the app-domain exit list, and any nonzero result from that registration ends
	/// the process through abort.
	/// </summary>
	internal unsafe static void _AtModuleExit_m(delegate*<void> pf)
	{
		if ((_atexit_m_appdomain(pf) != 0))
		{
			abort();
		}
	}

	internal unsafe static std._Fac_node* InitFacetNode(std._Fac_node* p, std._Fac_node* _Nextarg, std.locale.facet* _Facptrarg)
	{
		*(std._Fac_node**)p = _Nextarg;
		*(std.locale.facet**)((nint)p + 4) = _Facptrarg;
		return p;
	}

	/// <summary>
	/// With the emm/emn lock held for thread id 0, pops each node off the head of qf and destroys
	/// it with flag 1 so its memory is deleted; qf ends as null. isLocked is set in a finally, so
	/// emn runs only if emm completed.
	/// </summary>
	internal unsafe static void _Fac_tidy_m()
	{
		int threadId;
		std._Fac_node* @fac;
		bool isLocked = false;
		threadId = 0;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				emm(threadId);
				isLocked = true;
			}
			while ((qf != null))
			{
				@fac = qf;
				qf = *(std._Fac_node**)qf;
				DestroyFacetNode(@fac, 1u);
			}
		}
		finally
		{
			if (isLocked)
			{
				emn(threadId);
			}
		}
	}

	/// <summary>
	/// cwo always runs; bit 0 of flags then decides whether the node's memory is also deleted. The
	/// pointer is returned in both cases.
	/// </summary>
	internal unsafe static void* DestroyFacetNode(std._Fac_node* p, uint flags)
	{
		cwo(p);
		if ((flags & 1u) != 0u)
		{
			delete((void*)p);
		}
		return (void*)p;
	}

	/// <summary>
	/// When the list is empty, _Fac_tidy_m is scheduled for module exit, so this happens again
	/// after a tidy leaves qf null. Each new node is pushed at the head: registering A and then B
	/// gives B then A.
	/// </summary>
	internal unsafe static void RegisterFacet(std.locale.facet* p)
	{
		if (qf == null)
		{
			_AtModuleExit_m((delegate*<void>)(&_Fac_tidy_m));
		}
		std._Fac_node* ptr = (std._Fac_node*)@new(8u);
		bool constructed = false;
		std._Fac_node* result;
		try
		{
			if (ptr != null)
			{
				*(std._Fac_node**)ptr = qf;
				*(std.locale.facet**)((nint)ptr + 4) = p;
				result = ptr;
			}
			else
			{
				result = null;
			}
			constructed = true;
		}
		finally
		{
			// delete runs only if the try body did not reach constructed = true.
			if (!constructed)
			{
				delete((void*)ptr);
			}
		}
		qf = result;
	}

	internal unsafe static std.AssignableValue* AssignIterator(std.AssignableValue* p, std.AssignableValue* source)
	{
		return p;
	}

	/// <summary>
	/// Converts ru into a GCHandle and returns that handle boxed as a ValueType, not the handle's
	/// target; a null ru gives null.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetStoredValue()
	{
		if (ru != null)
		{
			IntPtr handle = new IntPtr(ru);
			return (ValueType)GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	/// <summary>
	/// Clears ru before passing the value to cwv.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void SetStoredValue(object value)
	{
		ru = null;
		cwv(value);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockObjectCreated()
	{
		bool result;
		if (cww() == null)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// On the first use, creates the lock object, stores it through cwv and resets rv to 0. Every
	/// call then adds 1 to rv: two calls on fresh state leave rv at 2.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void EnsureLockObject()
	{
		if (!IsLockObjectCreated())
		{
			object lockObject = new object();
			ru = null;
			cwv(lockObject);
			rv = 0;
		}
		rv = rv + 1;
	}

	/// <summary>
	/// Must balance EnsureLockObject. cwx runs only when rv drops to exactly 0, so with rv at 2 it
	/// takes two calls. ReleaseLockScope does the same thing.
	/// </summary>
	[DebuggerStepThrough]
	internal static void ExitLockScope()
	{
		rv = rv - 1;
		if (rv == 0)
		{
			cwx();
		}
	}

	/// <summary>
	/// EnterLock and ExitLock use cww() without checking it; TryEnterLock and TryExitLock check
	/// first and report whether Monitor was used.
	/// </summary>
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		Monitor.Enter(cww());
	}

	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(cww());
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		if (IsLockObjectCreated())
		{
			Monitor.Enter(cww());
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (IsLockObjectCreated())
		{
			Monitor.Exit(cww());
			exited = true;
		}
		return exited;
	}

	/// <summary>
	/// EnsureLockObject raises rv whether or not the check succeeds, so a release is needed to
	/// balance it in both cases.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLockAndCheck()
	{
		EnsureLockObject();
		return IsLockObjectCreated();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockScope()
	{
		rv = rv - 1;
		if (rv == 0)
		{
			cwx();
		}
	}

	/// <summary>
	/// Allocates 128 bytes for 32 entries of 4 bytes each and stores the encoded start in rs. End
	/// equals start, which marks an empty list. Returns 0 if the lock check fails, while the
	/// app-domain version below returns 1 in every case.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLockAndCheck())
		{
			IntPtr memory = Marshal.AllocHGlobal(128);
			rs = (delegate*<void>*)_encode_pointer(memory.ToPointer());
			rt = rs;
			rr = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLockAndCheck())
		{
			IntPtr memory = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(memory.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The argument carries a metadata method token, not a callable address. It is cast to int,
	/// resolved in this module's metadata, and the method's real function pointer is returned.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Returns null when _Ch does not occur in _Str.
	/// </summary>
	internal unsafe static char* FindCharInString(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
	{
		char* found = wcschr(_Str, _Ch);
		return found;
	}

	internal unsafe static GrowingString* InitGrowingString(GrowingString* p)
	{
		p->borrowed = 0;
		p->buffer = null;
		p->length = 0;
		p->capacity = 0;
		return p;
	}

	internal unsafe static void FreeGrowingString(GrowingString* p)
	{
		// The buffer is freed only when the borrowed flag is zero and a buffer pointer is
		// present.
		if (p->borrowed == 0 && p->buffer != null)
		{
			free(p->buffer);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AppendToGrowingString(GrowingString* p, char* str)
	{
		bool result;
		if (str == null)
		{
			result = false;
		}
		else
		{
			result = AppendGrowingChars(p, str, wcslen(str));
		}
		return result;
	}

	/// <summary>
	/// Makes a temporary native copy with StrdupManaged, looks it up through GetEntryString and
	/// frees the copy right after. Returns null if the copy could not be made.
	/// </summary>
	internal unsafe static char* InternString(StringTableStruct* table, string @string)
	{
		char* ptr = StrdupManaged(@string);
		char* result;
		if (ptr == null)
		{
			result = null;
		}
		else
		{
			char* result2 = GetEntryString(table, ptr);
			free((void*)ptr);
			result = result2;
		}
		return result;
	}

	/// <summary>
	/// These reference helpers copy only the text pointer, never the characters, so
	/// StringTableRefEquals compares table strings by address.
	/// </summary>
	internal unsafe static char* GetStringTableText(StringTableStr* p)
	{
		return p->text;
	}

	internal unsafe static string GetStringTableValue(StringTableStr* p)
	{
		// Copies the characters up to the null terminator into a new managed string.
		return new string(p->text);
	}

	internal unsafe static StringTableStr* CopyStringTableRef(StringTableStr* p, StringTableStr* source)
	{
		p->text = source->text;
		return p;
	}

	internal unsafe static StringTableStr* AssignStringTableRef(StringTableStr* p, StringTableStr* source)
	{
		p->text = source->text;
		return p;
	}

	internal unsafe static StringTableStr* SetStringTableFromString(StringTableStr* p, string str, StringTableStruct* table)
	{
		p->text = InternString(table, str);
		return p;
	}

	internal unsafe static StringTableStr* SetStringTableFromChars(StringTableStr* p, char* str, StringTableStruct* table)
	{
		// A null str stores a null text instead of calling GetEntryString; the length variant
		// below does the same and passes len through.
		char* value = str != null ? GetEntryString(table, str) : null;
		p->text = value;
		return p;
	}

	internal unsafe static StringTableStr* SetStringTableFromCharsLength(StringTableStr* p, char* str, uint len, StringTableStruct* table)
	{
		char* value = str != null ? GetEntryString(table, str, len) : null;
		p->text = value;
		return p;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsCategoryMatchEmpty(CategoryMatch* p)
	{
		bool result;
		// The entry counts as empty only when all five flags and the category's count are
		// zero.
		if (p->flags[0] == 0 && p->flags[1] == 0 && p->flags[3] == 0 && p->flags[2] == 0 && p->flags[4] == 0 && p->category.count == 0)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal unsafe static RulesElement* GetCharElementRules(CharElement* p)
	{
		return p->rules;
	}

	internal unsafe static void SetCharElementRules(CharElement* p, RulesElement* new_elem)
	{
		p->rules = new_elem;
	}

	internal unsafe static void SetChoiceIndex(D20Choice* ch, int index)
	{
		ch->element = null;
		// MarkChoiceOwnerDirty runs only when the index actually changes, before the new index is stored.
		if (ch->index != index)
		{
			MarkChoiceOwnerDirty(ch);
		}
		ch->index = index;
		// SyncChoiceSlot runs on every call, even when the index did not change.
		SyncChoiceSlot(ch);
	}

	internal unsafe static void SetChoiceElement(D20Choice* p, RulesElement* elem)
	{
		// When existing is set, the element is applied directly and mirrored into the
		// linked CharElement; otherwise the choice is driven by the element's index, or -1 for
		// null.
		if (p->existing != 0)
		{
			StoreChoiceElement(p, elem);
			SetCharElementRules(p->chelem, ResolveChosenElement(p));
		}
		else if (elem == null)
		{
			SetChoiceIndex(p, -1);
		}
		else
		{
			SetChoiceIndex(p, (int)elem->table_index);
		}
	}

	/// <summary>
	/// Adds up point-buy costs. A score whose cost is -1 makes the whole result -1, and so does
	/// having more than one cost below 2; otherwise the result is the total minus 10. For example,
	/// costs 5,5,4,3,3,2 give 22 - 10 = 12, while costs 9,5,5,2,1,0 give -1 because two costs are
	/// below 2.
	/// </summary>
	internal unsafe static int ComputeAbilityTotal(AbilityBlock* abilities)
	{
		int lowScores = 0;
		int total = 0;
		// count is the entry count; the scores are the first count entries of score.
		uint count = (uint)abilities->count;
		for (uint i = 0u; i < count; i++)
		{
			int value = GetPointBuyCost(abilities->score[i]);
			if (value == -1)
			{
				return -1;
			}
			if (value < 2)
			{
				lowScores = lowScores + 1;
			}
			total = total + value;
		}
		int result;
		if (lowScores > 1)
		{
			result = -1;
		}
		else
		{
			result = total - 10;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasQualifyingAbility(AbilityBlock* abilities)
	{
		bool result;
		if (HasZeroAbility(abilities))
		{
			result = true;
		}
		else
		{
			result = ComputeAbilityTotal(abilities) == 22;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasZeroAbility(AbilityBlock* block)
	{
		uint count = (uint)block->count;
		for (uint i = 0u; i < count; i++)
		{
			if (block->score[i] == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A score of 0 maps to 0. Otherwise integer division truncates: 18 gives 4, 9 gives -1 and 1
	/// gives -5.
	/// </summary>
	internal static int AbilityModifier(int score)
	{
		int result;
		if (score == 0)
		{
			result = 0;
		}
		else
		{
			result = score / 2 - 5;
		}
		return result;
	}

	internal unsafe static std.DkIterator* AssignDk(std.DkIterator* p, std.DkIterator* source)
	{
		return p;
	}

	internal unsafe static std.DrIterator* AssignDr(std.DrIterator* p, std.DrIterator* source)
	{
		return p;
	}

	internal unsafe static StringTableStr* ClearStringTableRef(StringTableStr* p)
	{
		p->text = null;
		return p;
	}

	internal unsafe static StringTableStr* SetStringTableFromPointer(StringTableStr* p, StringTableStruct* table, char* str)
	{
		char* value = str != null ? GetEntryString(table, str) : null;
		p->text = value;
		return p;
	}

	/// <summary>
	/// Returns silently on a null base, invalid loot, loot already held with a positive count,
	/// unreadable money, a failed cost lookup, or too little money; nothing is added in
	/// those cases.
	/// </summary>
	internal unsafe static void AddOrPayForLoot(D20Workspace ws, [MarshalAs(UnmanagedType.U1)] bool pay, RulesElement* base_elem, RulesElement* enchant_elem, int count)
	{
		if (base_elem == null)
		{
			return;
		}
		if (!ws.IsValidLoot(base_elem, enchant_elem))
		{
			return;
		}
		// An entry already held with a positive count stops the add; an entry with count 0 or
		// below does not.
		CharLoot* loot = ws.FindLoot(base_elem, enchant_elem);
		if (loot != null && loot->count > 0)
		{
			return;
		}
		if (pay)
		{
			D20Currency cost = new D20Currency();
			if (!ws.LootCost(base_elem, enchant_elem, cost))
			{
				return;
			}
			D20Currency money = new D20Currency();
			if (!money.FromString(ws.GetPerLevelString("Carried Money", null)))
			{
				return;
			}
			// The cost is scaled by count before subtracting, so buying 3 items at 5 each needs 15
			// in carried money.
			cost.Multiply(count);
			// Subtracting and then comparing with a default D20Currency accepts an exact zero
			// balance.
			money.Subtract(cost);
			D20Currency zero = new D20Currency();
			if (money.IsLess(zero))
			{
				return;
			}
			// The new balance is saved before AddEquippedLoot runs.
			ws.SetPerLevelString("Carried Money", null, money.ToString());
		}
		ws.AddEquippedLoot(base_elem, enchant_elem, count);
		// Update runs before FindLoot so that the lookup sees the newly added entry.
		ws.Update();
		loot = ws.FindLoot(base_elem, enchant_elem);
		// When several items were requested but the entry shows an equip_count of 1, one
		// more unenchanted copy is added.
		if (count > 1 && loot != null && loot->equip_count == 1)
		{
			ws.AddLoot(base_elem, null, 0, 1);
			ws.Update();
		}
	}

	/// <summary>
	/// Runs the same checks as the paying path of AddOrPayForLoot, but for a single item with no
	/// count scaling and without the already-held check; a balance of exactly zero after paying
	/// counts as affordable.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CanAffordLoot(D20Workspace ws, RulesElement* base_elem, RulesElement* enchant_elem)
	{
		bool result;
		if (base_elem == null)
		{
			result = false;
		}
		else if (!ws.IsValidLoot(base_elem, enchant_elem))
		{
			result = false;
		}
		else
		{
			D20Currency cost = new D20Currency();
			if (!ws.LootCost(base_elem, enchant_elem, cost))
			{
				result = false;
			}
			else
			{
				D20Currency money = new D20Currency();
				if (!money.FromString(ws.GetPerLevelString("Carried Money", null)))
				{
					result = false;
				}
				else
				{
					money.Subtract(cost);
					D20Currency zero = new D20Currency();
					result = !money.IsLess(zero);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Adds one unenchanted copy of whatever FindPendingStartingLoot returns; nothing happens if it
	/// returns null.
	/// </summary>
	internal unsafe static void ApplyPendingLoot(D20Workspace ws, [MarshalAs(UnmanagedType.U1)] bool pay)
	{
		RulesElement* ptr = FindPendingStartingLoot(ws, pay);
		if (ptr != null)
		{
			AddOrPayForLoot(ws, pay, ptr, null, 1);
		}
	}

	/// <summary>
	/// GetFirstListItem runs only on non-null text; GetDefaultLootText calls this with flags 2.
	/// </summary>
	internal unsafe static char* GetLootText(D20Workspace ws, int flags)
	{
		char* ptr = GetClassImplementsText(ws, flags);
		if (ptr != null)
		{
			ptr = GetFirstListItem(ws, ptr);
		}
		return ptr;
	}

	internal unsafe static char* GetDefaultLootText(D20Workspace ws)
	{
		return GetLootText(ws, 2);
	}

	internal unsafe static RulesElementArray* InitRulesElementArray(RulesElementArray* p)
	{
		p->capacity = 0;
		p->count = 0;
		p->items = null;
		return p;
	}

	/// <summary>
	/// Frees items but leaves capacity, count and the pointer unchanged.
	/// </summary>
	internal unsafe static void FreeRulesElementArray(RulesElementArray* p)
	{
		if (p->items != null)
		{
			free(p->items);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreLootElementsValid(D20Workspace ws, RulesElement* @base, RulesElement* ench)
	{
		bool result;
		// Null elements pass; only non-null ones are checked with IsValidLootElementType.
		if (@base != null && !IsValidLootElementType(ws, @base))
		{
			result = false;
		}
		else if (ench != null && !IsValidLootElementType(ws, ench))
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	internal unsafe static void SelectChoiceIndex(D20Workspace ws, D20Choice* ch, int index)
	{
		SetChoiceIndex(ch, index);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ValidateChoice(D20Choice* p, D20Workspace ws)
	{
		// A choice with an element already set is valid; otherwise TryAutoCompleteChoice decides, non-strict here
		// and strict in ValidateChoiceStrict.
		return ResolveChosenElement(p) != null || TryAutoCompleteChoice(p, ws, false);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ValidateChoiceStrict(D20Choice* p, D20Workspace ws)
	{
		return ResolveChosenElement(p) != null || TryAutoCompleteChoice(p, ws, true);
	}

	/// <summary>
	/// Returns true for every workspace and element.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAllowElement(D20Workspace ws, RulesElement* elem)
	{
		return true;
	}

	internal unsafe static StringTableStr* GetFirstCharacterText(StringTableStr* p, D20Workspace ws)
	{
		CharElement* ptr = null;
		// Elements of the db's type_epicdestiny, type_paragonpath and type_class are tried in that
		// order; the first match wins, and if none matches the reference is cleared.
		ptr = ws.IterateCharElements(ptr, ws.db->type_epicdestiny);
		StringTableStr* result;
		if (ptr != null)
		{
			// ptr is still null at each later IterateCharElements call, because the previous
			// search has just returned null.
			CopyElementNameRef(p, ws, GetCharElementRules(ptr));
			result = p;
		}
		else
		{
			ptr = ws.IterateCharElements(ptr, ws.db->type_paragonpath);
			if (ptr != null)
			{
				CopyElementNameRef(p, ws, GetCharElementRules(ptr));
				result = p;
			}
			else
			{
				ptr = ws.IterateCharElements(ptr, ws.db->type_class);
				if (ptr != null)
				{
					CopyElementNameRef(p, ws, GetCharElementRules(ptr));
					result = p;
				}
				else
				{
					ClearStringTableRef(p);
					result = p;
				}
			}
		}
		return result;
	}

	internal unsafe static char* FindCarriedLootText(D20Workspace ws)
	{
		CharLoot* ptr = ws.character->cloot_tmp;
		while (ptr != null)
		{
			// Returns the text of the first carried loot with a count of at least 1 whose rules
			// type is the db's type_weapon; null if there is none.
			if (ptr->equip_count >= 1 && GetCharElementRules(ptr->base_elem)->type == ws.db->type_weapon)
			{
				return GetStringTableText(&GetCharElementRules(ptr->base_elem)->name);
			}
			// Walks the cloot_tmp list through next until it reaches null.
			ptr = ptr->next;
		}
		return null;
	}

	internal unsafe static void FreeXmlParseBuffer(D20XML.XMLParse* p)
	{
		// buffer is from AllocHGlobal; null means none was allocated.
		if (p->buffer != null)
		{
			IntPtr buffer = new IntPtr(p->buffer);
			Marshal.FreeHGlobal(buffer);
		}
	}

	/// <summary>
	/// FreeXmlParseBuffer always runs; bit 0 of flags decides whether the parser object itself is
	/// deleted, the same pattern as DestroyFacetNode.
	/// </summary>
	internal unsafe static void* DestroyXmlParser(D20XML.XMLParse* p, uint flags)
	{
		FreeXmlParseBuffer(p);
		if ((flags & 1u) != 0u)
		{
			delete((void*)p);
		}
		return (void*)p;
	}

	/// <summary>
	/// Ignores size and returns _Where; the two-argument delete below does nothing.
	/// </summary>
	internal unsafe static void* PlacementNew(uint size, void* _Where)
	{
		return _Where;
	}

	internal unsafe static void delete(void* p, void* place)
	{
	}

	/// <summary>
	/// Stores the container pointer at offset 0, and GetAuxContainer reads it back from there.
	/// </summary>
	internal unsafe static std._Aux_cont* InitAuxContainer(std._Aux_cont* p, std._Container_base_aux* _Pcont)
	{
		*(std._Container_base_aux**)p = _Pcont;
		return p;
	}

	internal unsafe static std._Container_base_aux* GetAuxContainer(std._Aux_cont* p)
	{
		return *(std._Container_base_aux**)p;
	}

	internal unsafe static std._Container_base_aux* GetContainerBase(std._Container_base_aux* p)
	{
		return p;
	}

	internal unsafe static void ResetContainerBase(std._Container_base_aux* p)
	{
	}

	/// <summary>
	/// The first int of an iterator base is 0 when unbound. Binding copies the container's first
	/// int, IteratorEquals compares those ints, and IteratorIsValid treats any nonzero value as
	/// valid.
	/// </summary>
	internal unsafe static std._Iterator_base_aux* InitIteratorBase(std._Iterator_base_aux* p)
	{
		*(int*)p = 0;
		return p;
	}

	internal unsafe static void BindIteratorToContainer(std._Iterator_base_aux* p, std._Container_base_aux* _Pcont)
	{
		*(int*)p = *(int*)_Pcont;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEquals(std._Iterator_base_aux* p, std._Iterator_base_aux* _Other)
	{
		bool result;
		if ((*(int*)p == *(int*)_Other))
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorIsValid(std._Iterator_base_aux* p)
	{
		bool result;
		if ((*(int*)p != 0))
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringTableRefEquals(D20RulesEngine.StringTableStr* p, D20RulesEngine.StringTableStr* source)
	{
		bool result;
		if ((p->text == source->text))
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal unsafe static D20RulesEngine.StringTableEntryStruct* GetStringTableEntry(D20RulesEngine.StringTableStr* p)
	{
		// The entry header sits right before the string text, so this is valid only for
		// pointers returned by the string table.
		return (D20RulesEngine.StringTableEntryStruct*)p->text - 1;
	}
}
