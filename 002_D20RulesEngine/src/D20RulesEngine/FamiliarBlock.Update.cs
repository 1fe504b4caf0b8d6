/*
 * Builds a familiar's block by keeping the workspace and running Update with the type element;
 * Speed is looked up through that workspace.
 */
namespace D20RulesEngine
{
    public partial class FamiliarBlock
    {
        public unsafe FamiliarBlock(D20Workspace ws, RulesElement* typeElem)
        {
            this.ws = ws;
            Update(ws, typeElem);
        }

        public unsafe string Speed
        {
            get
            {
                string answer = ws.RulesElementField(elem, "Speed");
                return answer;
            }
        }
    }
}
