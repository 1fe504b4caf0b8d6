/*
 * Shows a familiar's stats by reading them from a stored rules element each time they are
 * requested, rather than copying values. Update swaps in a new element and raises notifications
 * for each displayed property so that listeners read them again. ToXML writes a <Familiar> element
 * from the same getters.
 */
using System.ComponentModel;

namespace D20RulesEngine
{
    public partial class FamiliarBlock : CompanionStatBlock
    {
        // properties
        private unsafe RulesElement* elem;
        private D20Workspace ws;

        /// <summary>
        /// Each tag value comes from a getter, so the XML reflects whichever element Update stored
        /// most recently.
        /// </summary>
        public override string ToXML(int indent)
        {
            string indentString = Indent(indent);
            string xml = indentString + "<Familiar>\n" +
                         ChildTag("Description", Description, indentString) +
                         ChildTag("Name", Name, indentString) +
                         ChildTag("Senses", Senses, indentString) +
                         ChildTag("Speed", Speed, indentString) +
                         ChildTag("ConstantBenefits", ConstantBenefits, indentString) +
                         ChildTag("ActiveBenefits", ActiveBenefits, indentString) +
                         indentString + "</Familiar>\n";
            return xml;
        }

        #region Properties
        /// <summary>
        /// Returns an empty string when no element is stored; Name does the same.
        /// </summary>
        public unsafe string Description
        {
            get 
            {
                string answer = (elem == null) ? "" : ws.RulesElementDescription(elem);
                return answer;
            }
        }

        public unsafe string Name
        {
            get
            {
                string answer = (elem == null) ? "" : ws.RulesElementName(elem);
                return answer;
            }
        }

        /// <summary>
        /// Looks up the element's "Senses" field through the workspace.
        /// </summary>
        public unsafe string Senses
        {
            get
            {
                string answer = ws.RulesElementField(elem, "Senses");
                return answer;
            }
        }

        public unsafe string ConstantBenefits
        {
            get
            {
                string answer = ws.RulesElementField(elem, "Constant Benefits");
                return answer;
            }
        }

        public unsafe string ActiveBenefits
        {
            get
            {
                // Reads the "Power" field whole, the same field that BeastBlock splits into a
                // title and text.
                string answer = ws.RulesElementField(elem, "Power");
                return answer;
            }
        }

        /// <summary>
        /// Stores only the pointer and copies no values, so later reads return the element's data
        /// as it is at that time.
        /// </summary>
        public override unsafe void Update(D20Workspace ws, RulesElement* typeElem)
        {
            elem = typeElem;
            OnPropertyChanged("Description");
            OnPropertyChanged("Name");
            OnPropertyChanged("Senses");
            OnPropertyChanged("Speed");
            OnPropertyChanged("ConstantBenefits");
            OnPropertyChanged("ActiveBenefits");
        }
        #endregion
    }
}
