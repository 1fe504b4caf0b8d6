/*
 * Shared types: a progress callback taking a stage, a current count and a total, and a name paired
 * with an integer.
 */
namespace D20RulesEngine
{
    public delegate void PROGRESS(string stage, uint current, uint total);

    public struct NameIntPair
    {
        public string name;
        public int value;
    }
}
