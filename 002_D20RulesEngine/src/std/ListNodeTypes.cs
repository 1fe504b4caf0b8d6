// Declaration only: a node of the decompiled std::list of StatMax* that BonusList holds. The
// std container code in Module1 is not ported (nothing present calls it); see StdDeclarations.cs.
namespace std
{
	public unsafe struct ListNodeTypes
	{
		public unsafe struct _Node
		{
			public _Node* next;
			public _Node* prev;
			public D20RulesEngine.StatMax* value;
		}
	}
}
