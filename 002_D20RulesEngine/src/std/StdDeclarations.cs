// Declarations only. The decompiled C++ standard-library internals in Module1 (std::list, std::set,
// std::map, their iterators, allocators and nodes, locale facets, exceptions) are called by nothing
// present, so they are not ported: these types and the functions in StdFunctions.cs exist only so
// that code compiles. Calling any of it does nothing useful.
namespace std
{
	public unsafe partial struct BonusList
	{
		public struct ListIterator { }
		public struct ListIteratorBase { }
	}

	public struct AllocatorBase { }
	public struct DkIterator { }
	public struct DrIterator { }
	public struct ErrorMessage { }
	public struct ForwardIterator { }
	public struct HeapBlock { }
	public struct HeapChunk { }
	public struct IndexedContainer
	{
		public struct const_iterator { }
		public struct iterator { }
	}
	public struct IteratorAdapter { }
	public struct IteratorWrapper { }
	public struct ListBase { }
	public struct ListIterator { }
	public struct ListNodeAllocator { }
	public struct ListNodeList { }
	public struct ListNodeMapping { }
	public struct ListState
	{
		public struct dd { }
	}
	public struct MapBase { }
	public struct MapIterator { }
	public struct MapNodeList { }
	public struct MemoryBlock { }
	public struct MemoryChunk { }
	public struct NodeCursor { }
	public struct NodeHandle { }
	public struct PointerNodeAllocator { }
	public struct SetBase { }
	public struct SetIterator { }
	public struct SetNodeList { }
	public struct TreeHandle { }
	public struct TreeHeader { }
	public struct TreeNodeAllocator { }
	public struct TreeNodeBlock
	{
		public struct _Node { }
	}
	public struct _Aux_cont { }
	public struct _Container_base_aux { }
	public struct _Fac_node { }
	public struct _Iterator_base_aux { }
	public struct df
	{
		public struct dg { }
	}
	public struct dz
	{
		public struct _Node { }
	}
	public struct ea
	{
		public struct _Node { }
	}
	public struct eg { }
	public struct eh { }
	public struct ei { }
	public struct ej { }
	public struct hk
	{
		public struct _Node { }
	}
	public struct hl
	{
		public struct _Node { }
	}
	public struct hm
	{
		public struct _Node { }
	}
	public struct iv { }
	public struct iw { }
	public struct ix { }
	public struct iy { }
	public struct iz { }
	public struct ja { }
	public struct jb { }
	public struct jc { }
	public struct jd { }
	public struct locale
	{
		public struct facet { }
	}
	public struct logic_error { }
	public struct runtime_error { }
}

namespace std
{
	public struct EntryBase { }
	public struct IteratorCore { }
	public struct PointerHeader { }
	public struct keywordSetCompare { }
}
