using System;
using System.IO;
using System.Collections.ObjectModel;

namespace D20RulesEngine
{
    // The rules database half of the workspace: start-up, opening the rules file, and the
    // questions the program asks about rules elements.
    public unsafe partial class D20Workspace
    {
        // The last error, "" when there is none.
        internal string error_text = "";

        /// <summary>
        /// Creates the string table the workspace resolves its strings from, and the journal and
        /// note lists that Reset refreshes. A workspace whose table cannot be made is failed.
        /// </summary>
        private void init(string system, PROGRESS prog_cb)
        {
            journalEntries = new ObservableCollection<JournalEntry>();
            characterNotes = new ObservableCollection<CharacterNote>();
            table = Module1.AllocStringTable();
            if (table == null)
            {
                failed = true;
                error_text = "Out of memory";
                return;
            }
            rules_system = Module1.InternString(table, system);
        }

        /// <summary>
        /// The rules file of a game system lies beside the engine's assembly and is named after
        /// the system, letters and digits only: "A&amp;B1" reads AB1.xml.
        /// </summary>
        public static string RulesFilePath(string system)
        {
            string name = "";
            foreach (char c in system)
            {
                if (char.IsLetterOrDigit(c))
                    name += c;
            }
            string dir = Path.GetDirectoryName(new Uri(typeof(D20Workspace).Assembly.CodeBase).LocalPath);
            return Path.Combine(dir, name + ".xml");
        }

        /// <summary>
        /// Opens the rules database. This workspace decides the user's rights itself, through
        /// Module1's rights functions; a database that cannot be read leaves the workspace failed,
        /// with the reason in Error().
        /// </summary>
        public Boolean InitDatabase(PROGRESS prog_cb)
        {
            if (failed)
                return false;
            if (db_loaded)
                return true;

            rights = Module1.GetRights(Module1.AuthenticateUser(Environment.UserName, null));

            db = Module1.LoadRulesDatabase(this, RulesFilePath(RulesSystem()), prog_cb, out error_text);
            if (db == null)
            {
                failed = true;
                return false;
            }
            error_text = "";
            db_loaded = true;
            return true;
        }

        public String Error()
        {
            return error_text;
        }

        public D20Type* TypeByName(string name)
        {
            if (db == null || name == null)
                return null;
            char* c = Module1.StrdupManaged(name);
            D20Type* type = Module1.LookupTypeByName(this, c, (uint)name.Length);
            char* category;
            if (type == null && name.IndexOf(':') >= 0)
                Module1.ParseTypeWithCategory(this, c, (uint)name.Length, &type, &category);
            Module1.free(c);
            return type;
        }

        /// <summary>
        /// By internal id or by name, ignoring case; a null type matches any type. Null when
        /// there is no such element.
        /// </summary>
        public RulesElement* FindRulesElement(string name, D20Type* type)
        {
            if (name == null)
                return null;
            fixed (char* c = name)
                return Module1.FindElementInDB(db, table, c, (uint)name.Length, type);
        }

        public RulesElement* FindRulesElement(string name)
        {
            return FindRulesElement(name, null);
        }

        /// <summary>
        /// Passing null for prev starts with the first element; a null type walks every type.
        /// </summary>
        public RulesElement* IterateRulesElements(RulesElement* prev, D20Type* type)
        {
            if (db == null)
                return null;
            RulesTypeDB* tdb = (prev == null) ? db->types : prev->type_db;
            uint i = (prev == null) ? 0 : prev->table_index + 1;
            for (; tdb != null; tdb = tdb->next, i = 0)
            {
                if (type != null && tdb->type != type)
                    continue;
                if (i < (uint)tdb->count)
                    return tdb->elements[i];
                if (type != null)
                    return null;
            }
            return null;
        }

        /// <summary>
        /// The field as the character sees it: a per-character override first, then the
        /// element's own value. Never null: "" for an element without the field or for no element.
        /// </summary>
        public String RulesElementField(RulesElement* elem, string field)
        {
            if (elem == null || field == null)
                return "";
            if (character != null)
            {
                StringTableStr key;
                key.text = Module1.LookupString(table, field);
                RulesElementMod* mod = (key.text == null) ? null : Module1.FindRulesElementMod(character, elem, &key);
                if (mod != null)
                    return Module1.GetStringTableValue(&mod->value);
            }
            return RulesElementBaseField(elem, field);
        }

        /// <summary>
        /// The field as the rules file gives it, without the character's overrides.
        /// </summary>
        public String RulesElementBaseField(RulesElement* elem, string field)
        {
            return (elem == null || field == null) ? "" : Module1.SpecificValue(elem, field);
        }

        public String RulesElementSource(RulesElement* elem)
        {
            return RulesElementBaseField(elem, RULE.SOURCE);
        }

        /// <summary>
        /// How often a power can be used per encounter: 0 for an at-will power or an element that
        /// is not a power, otherwise the number in its "Power Usage" text ("Encounter (2/encounter)"),
        /// or 1.
        /// </summary>
        public int RulesElementEncounterUses(RulesElement* elem)
        {
            string usage = RulesElementField(elem, RULE.POWER_USAGE);
            if (usage.Length == 0 || usage.StartsWith("At-Will", StringComparison.OrdinalIgnoreCase))
                return 0;
            foreach (char c in usage)
            {
                if (c >= '1' && c <= '9')
                    return c - '0';
            }
            return 1;
        }

        public String RulesElementFMPID(RulesElement* elem)
        {
            return (elem == null) ? "" : RulesElementID(elem);
        }

        public RulesElement* CharToRulesElement(CharElement* elem)
        {
            return (elem == null) ? null : Module1.GetCharElementRules(elem);
        }

        /// <summary>
        /// The character's element whose rules element has this name or internal id (of the type,
        /// when given).
        /// </summary>
        public CharElement* FindCharElement(string name, D20Type* type)
        {
            StringTableStr key;
            if (name == null)
                return null;
            key.text = Module1.LookupString(table, name);
            return Module1.FindCharElementByName(character, table, &key, type);
        }
    }
}
