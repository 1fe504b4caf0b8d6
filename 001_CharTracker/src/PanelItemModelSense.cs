/*
 * Builds rows for a senses panel. Each PanelItemModelSense looks up a character stat in a
 * D20Workspace by its Name. It shows that stat as a score, a fixed base of 10 and the difference
 * between them, or it blanks all three. The spacer subclass adds nothing, so its inherited Update
 * does nothing and it only takes up a position in the list.
 */
namespace CharTracker
{
    using DataBinding;
    using D20RulesEngine;

    public class PanelItemModelSenseBase : NotifyPropertyChangedBase, IOwnedObject
    {
        public object Owner { get; set; }

        public virtual void Update(D20Workspace ws, bool isBlank) { }
    }

    public class PanelItemModelSenseSpacer : PanelItemModelSenseBase
    {
    }

    public class PanelItemModelSense : PanelItemModelSenseBase
    {
        private string _name;
        private string _score;
        private string _base;
        private string _skillBonus;

        public string Name
        {
            get => _name;
            protected set => _name = value;
        }
        public string Score
        {
            get => _score;
            set => UpdatePropertyValue<PanelModelSpeed, string>(nameof(Score), ref _score, value);
        }
        public string Base
        {
            get => _base;
            set => UpdatePropertyValue<PanelModelSpeed, string>(nameof(Base), ref _base, value);
        }
        public string SkillBonus
        {
            get => _skillBonus;
            set => UpdatePropertyValue<PanelItemModelSense, string>(nameof(SkillBonus), ref _skillBonus, value);
        }

        public PanelItemModelSense(D20Workspace ws, string name, bool isBlank)
        {
            // Name must be set before Update runs, because Update looks the stat up by Name.
            Name = name;
            this.Update(ws, isBlank);
        }

        public override void Update(D20Workspace ws, bool isBlank)
        {
            if (isBlank)
            {
                Score = string.Empty;
                Base = string.Empty;
                SkillBonus = string.Empty;
                return;
            }

            // Example: a stat of 14 gives Score "14", Base "10" and SkillBonus "4"; a stat of 8
            // gives SkillBonus "-2".
            int ss = ws.GetCharStat(Name);
            int bs = 10;
            Score = ss.ToString();
            Base = bs.ToString();
            SkillBonus = (ss - bs).ToString();
        }
    }
}
