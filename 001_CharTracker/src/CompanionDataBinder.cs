namespace CharTracker
{
    /// <summary>
    /// The companion's stat block as display strings, shown by the subpanelUserObjTypedTemplate
    /// template. PowerVisible holds a Visibility name ("Visible" or "Collapsed").
    /// </summary>
    public class CompanionDataBinder
    {
        public string Name { get; set; }
        public string Str { get; set; }
        public string Con { get; set; }
        public string Dex { get; set; }
        public string Int { get; set; }
        public string Wis { get; set; }
        public string Cha { get; set; }
        public string Size { get; set; }
        public string Speed { get; set; }
        public string Vision { get; set; }
        public string AC { get; set; }
        public string Fort { get; set; }
        public string Reflex { get; set; }
        public string Will { get; set; }
        public string HP { get; set; }
        public string Surge { get; set; }
        public string Attack { get; set; }
        public string Damage { get; set; }
        public string BasicAttack { get; set; }
        public string Power { get; set; }
        public string PowerVisible { get; set; }
        public string Skills { get; set; }
    }
}
