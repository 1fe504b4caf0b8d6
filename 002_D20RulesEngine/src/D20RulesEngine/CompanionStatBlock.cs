/*
 * Base class for companion stat blocks. Subclasses must implement Update and ToXML. The base
 * supplies a change notification that ignores null names, a companion stat sum keyed by the
 * block's specificType, and helpers that build indented, escaped XML child tags.
 */
using System;
using System.ComponentModel;

namespace D20RulesEngine
{
    public abstract class CompanionStatBlock : INotifyPropertyChanged
    {
        public abstract unsafe void Update(D20Workspace ws, RulesElement* elem);

        public abstract string ToXML(int indent);

        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e) { if (this.PropertyChanged != null) this.PropertyChanged(sender, e); }

        protected unsafe int GetCompanionStat(D20Workspace ws, char* stat)
        {
            int value = GetCompanionStat(ws, stat, specificType);
            return value;
        }

        /// <summary>
        /// Adds up to three workspace stats for a stat S: "ALLY.S", "COMPANION.S" and, when a type
        /// T is given, "T.S". If these are 2, 0 and 3, the result is 5. With a null type only the
        /// first two are added.
        /// </summary>
        public static unsafe int GetCompanionStat(D20Workspace ws, char* stat, char* companionType)
        {
            int total = 0;
            total += ws.GetCharStat("ALLY." + new string(stat));
            total += ws.GetCharStat("COMPANION." + new string(stat));
            if (companionType != null)
                total += ws.GetCharStat(new string(companionType) + "." + new string(stat));
            return total;
        }

        protected void OnPropertyChanged(String propertyName)
        {
            if (propertyName != null)
                raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns number spaces; zero or a negative count gives an empty string.
        /// </summary>
        protected string Indent(int number)
        {
            string indent = "";
            while (number-- > 0)
                indent += " ";
            return indent;
        }

        /// <summary>
        /// Escapes XML special characters in value and puts spaces on both sides of it. With indent
        /// "  ", tag Size and value "Large", the result is "     &lt;Size&gt; Large &lt;/Size&gt;"
        /// plus a newline.
        /// </summary>
        protected string ChildTag(string tag, string value, string indent)
        {
            string child = indent + "   <" + tag + "> " + System.Security.SecurityElement.Escape(value) + " </" + tag + ">\n";
            return child;
        }

        protected unsafe char* specificType;
    }
}
