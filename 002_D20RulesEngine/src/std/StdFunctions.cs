// Declarations only: the std container internals (and _invalid_parameter_noinfo, ejd, eju) that the
// decompiled std code in Module1 calls. Nothing present calls that code (see StdDeclarations.cs), so
// these are not ported; they exist so it compiles and do nothing.
using D20RulesEngine;
using std;

using TreeNode = std.TreeNodeBlock._Node;
using ListNode = std.ListNodeTypes._Node;

internal unsafe partial class Module1
{
	/// <summary>
	/// Has an empty body, so reaching it neither throws nor stops the caller.
	/// </summary>
	internal static void _invalid_parameter_noinfo() { }
	/// <summary>
	/// The node accessors here return null for any pointer given, so their results cannot be
	/// dereferenced.
	/// </summary>
	internal static _Container_base_aux* dae(_Iterator_base_aux* p) => null;
	internal static void* dgt(int node) => null;
	internal static hk._Node** dfh(hk._Node* p) => null;
	internal static hk._Node** dhe(hk._Node* p) => null;
	internal static hl._Node** dfm(hl._Node* p) => null;
	internal static hl._Node** dhk(hl._Node* p) => null;
	internal static hm._Node** dfr(hm._Node* p) => null;
	internal static hm._Node** dhq(hm._Node* p) => null;
	/// <summary>
	/// Both arguments are ignored, and each of these returns a null pointer for any count, zero
	/// included.
	/// </summary>
	internal static hk._Node* dke(uint count, int unused) => null;
	internal static hl._Node* dki(uint count, int unused) => null;
	internal static hm._Node* dkm(uint count, int unused) => null;
	internal static _Aux_cont* dks(uint count, int unused) => null;
	internal static void dkr(StringTableStr* ptr, StringTableStr* val) { }
	/// <summary>
	/// These release and clear methods have empty bodies, so the container passed in keeps whatever
	/// nodes it points at.
	/// </summary>
	internal static void dol(MapBase* p) { }
	internal static void don(SetBase* p) { }
	internal static void dop(ListBase* p) { }
	internal static void dpb(jb* p) { }
	internal static void dpf(jc* p) { }
	internal static void dpj(jd* p) { }
	internal static void ClearMapNodes(MapBase* p) { }
	internal static void ClearSetNodes(SetBase* p) { }
	internal static void ClearListNodes(ListBase* p) { }
	/// <summary>
	/// Returns null for any count and ignores the second pointer.
	/// </summary>
	internal static ListNode* AllocateListNodeArray(uint count, ListNode* unused) => null;
	internal static TreeNode* AllocateTreeNodeArray(uint count, TreeNode* unused) => null;
	internal static TreeNode* BuyHeadNode(IndexedContainer* p) => null;
	internal static void InitIteratorCore(IteratorCore* p) { }
	/// <summary>
	/// Returns false for every pair, so an ordering built on it finds neither string less and
	/// treats all keys as equivalent.
	/// </summary>
	internal static bool IsStringLess(keywordSetCompare* p, StringTableStr* left, StringTableStr* right) => false;
	internal static void ReleaseEntryBase(EntryBase* p) { }
	internal static void ReleasePointerHeader(PointerHeader* p) { }
	/// <summary>
	/// Both bodies are empty, so the stat or bonus list is left untouched.
	/// </summary>
	internal static void ejd(D20Stat* p) { }
	internal static void eju(BonusList* p) { }
}
