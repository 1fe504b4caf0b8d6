/*
 * Builds two views of the character's attack options from the D20Workspace: one grouped by weapon
 * and one grouped by power. It tracks the chosen weapon and power pairs as "power - weapon"
 * strings. InitWorkspaceList, run by the constructor and by Update, fills both collections and
 * sets each item's Selected flag from the saved list. When that list is empty, it preselects up to
 * two basic attacks or empty slots instead. PopulateWorkspaceSelectionPanel binds both collections
 * to the parent's tree views, SaveSelections reads the flags back into the list, and
 * GetSelectedCombos joins the list with ':'. Each item object sits under both its weapon header
 * and its power header, so the two views share their Selected state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using D20RulesEngine;
using System.Collections.ObjectModel;

namespace CharTracker
{
    /// <summary>
    /// A workspace wrapper object.
    /// 
    /// This class will wrap the underlying workspace object, and handle all the weapon slot selection
    /// logic.
    /// </summary>
    public class WeaponWorkspaceHolder
    {
        /// <summary>
        /// Power names treated as basic attacks when choosing the default preselection.
        /// </summary>
        private static HashSet<string> _basicAttacks = new HashSet<string>(){"Melee Basic Attack", "Ranged Basic Attack", "Magic Missile", "Eldritch Blast"};
        
        /// <summary>
        /// Stores the workspace items in a given weapon category list.
        /// </summary>
        private ObservableCollection<WorkspaceSelectionHeader> ocWorkspaceWeaponsByWeapon;

        /// <summary>
        /// Stores the workspace items in a given power category list.
        /// </summary>
        private ObservableCollection<WorkspaceSelectionHeader> ocWorkspaceWeaponsByPower;

        /// <summary>
        /// Returns only the weapon-grouped collection. SaveSelections reads it, and because every
        /// item also appears here, it sees every selection.
        /// </summary>
        public ObservableCollection<WorkspaceSelectionHeader> GetWorkspaceWeapons
        {
            get { return ocWorkspaceWeaponsByWeapon; }
        }

        public CharSheetPanel workspace_panel;
        private CharacterSheetDisplay _parent;
        private D20Workspace _workspace;

        List<string> _selectedComboList = new List<string>();

        public WeaponWorkspaceHolder(CharacterSheetDisplay parent, List<string> selections)
        {
            _parent = parent;
            _workspace = parent.Workspace;
            // This keeps the caller's list object itself, not a copy, so SaveSelections clears and
            // refills the caller's list.
            _selectedComboList = selections;
            InitWorkspaceList();
        }

        /// <summary>
        /// Rebuilds both collections from the current workspace. They are rebound to the tree views
        /// only if the workspace panel is visible; later, PopulateWorkspaceSelectionPanel finds
        /// them already built and only binds them.
        /// </summary>
        public void Update()
        {
            ocWorkspaceWeaponsByWeapon = null;
            ocWorkspaceWeaponsByPower = null;
            InitWorkspaceList();
            if (_parent.WorkspaceStackPanel.Visibility == Visibility.Visible)
            {
                PopulateWorkspaceSelectionPanel();
            }
        }

        /// <summary>
        /// Collects the CombinedName of each selected item, walking headers in order. Each selected
        /// empty slot adds one " " entry, and InitWorkspaceList counts these back.
        /// </summary>
        public void SaveSelections()
        {
            _selectedComboList.Clear();
            foreach (WorkspaceSelectionHeader wsh in GetWorkspaceWeapons)
            {
                foreach (WorkspaceSelectionItem wsi in wsh.Children)
                {
                    if (wsi != null && wsi.Selected)
                        _selectedComboList.Add(wsi.CombinedName);
                }
            }
        }

        public int GetSelectedCount()
        {
            return _selectedComboList.Count;
        }

        /// <summary>
        /// Example: ["X - Y", " "] gives "X - Y: ". An empty list gives an empty string.
        /// </summary>
        public string GetSelectedCombos()
        {
            string sc = string.Empty;
            int cnt = 0;
            foreach (var item in _selectedComboList)
            {
                if (cnt > 0)
                    sc += ":";
                sc += item;
                cnt++;
            }
            return sc;
        }

        public void OverrideWorkspaceLists(CharacterSheetDisplay display)
        {


        }

        /// <summary>
        /// Binds the weapon and power selection lists to their tree views, building them first if needed
        /// </summary>
        /// <returns>integer count of items</returns>
        public int PopulateWorkspaceSelectionPanel()
        {
            // count stays 0 when both lists already exist. The return value is the number of items
            // only when this call built them.
            int count = 0;
            if (ocWorkspaceWeaponsByWeapon == null || ocWorkspaceWeaponsByPower == null)
            {
                count = InitWorkspaceList();
            }
            _parent.WorkspaceSelectionByWeaponTreeView.ItemsSource = ocWorkspaceWeaponsByWeapon;
            _parent.WorkspaceSelectionByPowerTreeView.ItemsSource = ocWorkspaceWeaponsByPower;
            return count;
        }

        /// <summary>
        /// unsafe because the workspace API hands out raw pointers to loot and elements.
        /// </summary>
        private unsafe int InitWorkspaceList()
        {
            CharLoot* cl = null;
            CharElement* elementChar = null;
            WorkspaceSelectionHeader wsh = null;
            RulesElement* elementPower = null;
            D20PowerStats stats = null;
            int count = 0;
            int basicsFound = 0;

            // only preselect what they had in the past if we have a selected combo list, otherwise only preselect
            // up to 2 likely basic attacks
            bool applySelected = _selectedComboList.Count > 0;

            ocWorkspaceWeaponsByWeapon = new ObservableCollection<WorkspaceSelectionHeader>();
            ocWorkspaceWeaponsByPower = new ObservableCollection<WorkspaceSelectionHeader>();

            // Each IterateWeapons call takes the previous pointer and returns the next one, with
            // null ending the loop. Weapons whose CharLootCount is below 1 are skipped.
            while ((cl = _workspace.IterateWeapons(cl)) != null)
            {
                if (_workspace.CharLootCount(cl) >= 1)
                {
                    wsh = new WorkspaceSelectionHeader(_workspace.CharLootName(cl));
                    elementChar = null;
                    while ((elementChar = _workspace.IterateCharElements(elementChar, _workspace.StockTypePower())) != null)
                    {
                        elementPower = _workspace.CharToRulesElement(elementChar);
                        // A power gets an item under this weapon only if the pair is a valid
                        // combination and PowerStats returns non-null stats.
                        if (_workspace.IsValidPowerCombo(cl, elementPower))
                        {
                            stats = _workspace.PowerStats(cl, elementPower);
                            if (stats != null)
                            {
                                string powerName = _workspace.RulesElementName(elementPower);
                                // The combined string, for example "X - Y" for power X and weapon
                                // Y, is the key stored in the saved selection list.
                                string combinedName = powerName + " - " + wsh.ItemName;
                                WorkspaceSelectionItem item = new WorkspaceSelectionItem(powerName, combinedName);
                                if (applySelected)
                                {
                                    item.Selected = _selectedComboList.Contains(combinedName);
                                }
                                else
                                {
                                    // basicsFound is shared across the weapons, Unarmed and the
                                    // empty slots, so at most two defaults are chosen overall. If
                                    // the first weapon supplies two basic attacks, nothing after
                                    // it is preselected.
                                    if (basicsFound < 2 && _basicAttacks.Contains(powerName))
                                    {
                                        item.Selected = true;
                                        basicsFound++;
                                    }
                                    else
                                    {
                                        item.Selected = false;
                                    }
                                }
                                item.Weapon = cl;
                                item.Power = elementPower;
                                item.Stats = stats;
                                item.WeaponName = wsh.ItemName;
                                item.PowerName = powerName;
                                item.AtkString = stats.attack.ToString();
                                item.DmgString = stats.damage;
                                wsh.Children.Add(item);

                                bool found = false;
                                // Linear search by power name. The same item joins an existing
                                // power header or starts a new one, so power headers appear in the
                                // order first seen.
                                for (int idx = 0; idx < ocWorkspaceWeaponsByPower.Count; idx++)
                                {
                                    if (ocWorkspaceWeaponsByPower[idx].ItemName == powerName)
                                    {
                                        ocWorkspaceWeaponsByPower[idx].Children.Add(item);
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    WorkspaceSelectionHeader wshPower = new WorkspaceSelectionHeader(powerName);
                                    wshPower.Children.Add(item);
                                    ocWorkspaceWeaponsByPower.Add(wshPower);
                                }
                                count++;
                            }
                        }
                    }
                    ocWorkspaceWeaponsByWeapon.Add(wsh);
                }
            }

            // Unarmed is a weapon in its own right apparently
            wsh = new WorkspaceSelectionHeader("Unarmed");
            elementChar = null;
            // Unarmed lists every power whose unarmed stats are non-null, without the combination
            // check used for weapons.
            while ((elementChar = _workspace.IterateCharElements(elementChar, _workspace.StockTypePower())) != null)
            {
                elementPower = _workspace.CharToRulesElement(elementChar);

                // when cl is null we assume unarmed damage for calculating the damage significance
                stats = _workspace.PowerStats(null, elementPower, D20Workspace.UNARMED);
                if (stats != null)
                {
                    string powerName = _workspace.RulesElementName(elementPower);
                    string combinedName = powerName + " - " + wsh.ItemName;
                    WorkspaceSelectionItem item = new WorkspaceSelectionItem(powerName, combinedName);
                    if (applySelected)
                    {
                        item.Selected = _selectedComboList.Contains(combinedName);
                    }
                    else
                    {
                        if (basicsFound < 2 && _basicAttacks.Contains(powerName))
                        {
                            item.Selected = true;
                            basicsFound++;
                        }
                        else
                        {
                            item.Selected = false;
                        }
                    }
                    // cl is null here, because the weapon loop ends only when IterateWeapons
                    // returns null.
                    item.Weapon = cl; //unarmed
                    item.Power = elementPower;
                    item.Stats = stats;
                    item.WeaponName = wsh.ItemName;
                    item.PowerName = powerName;
                    item.AtkString = stats.attack.ToString();
                    item.DmgString = stats.damage;
                    wsh.Children.Add(item);

                    bool found = false;
                    for (int idx = 0; idx < ocWorkspaceWeaponsByPower.Count; idx++)
                    {
                        if (ocWorkspaceWeaponsByPower[idx].ItemName == powerName)
                        {
                            ocWorkspaceWeaponsByPower[idx].Children.Add(item);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        WorkspaceSelectionHeader wshPower = new WorkspaceSelectionHeader(powerName);
                        wshPower.Children.Add(item);
                        ocWorkspaceWeaponsByPower.Add(wshPower);
                    }
                    count++;
                }
            }
            // The Unarmed header is added even when no power qualified.
            ocWorkspaceWeaponsByWeapon.Add(wsh);

            // Empty slots section
            int numSpaces = 0;
            if (applySelected)
            {
                // Each " " entry in the saved list marks one selected empty slot. For example, two
                // such entries select the first two of the four slots.
                foreach (string thestring in _selectedComboList)
                {
                    if (" " == thestring)
                        numSpaces += 1;
                }
            }
            wsh = new WorkspaceSelectionHeader("Empty Slots");
            for (int es = 0; es < 4; es++)
            {
                // Each empty slot uses " " as its combined name, which is what SaveSelections
                // stores for it.
                WorkspaceSelectionItem item = new WorkspaceSelectionItem("<empty slot>", " ");
                if (applySelected)
		        {
                    if (numSpaces > 0)
                    {
                        item.Selected = true;
                        numSpaces--;
                    }
                    else
                    {
		                item.Selected = false;
                    }
                }
                else
                {
                    // With no saved list, empty slots make up the rest of the two default picks.
                    // With one basic attack found, only the first slot is selected; with none
                    // found, the first two are.
                    if (basicsFound < 2)
                    {
                        item.Selected = true;
                        basicsFound++;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                item.Weapon = null;
                item.Power = null;
                item.WeaponName = item.ItemName;
                item.PowerName = item.ItemName;
                item.AtkString = "";
                item.DmgString = "";
                wsh.Children.Add(item);
                // The four empty slots are included in the returned count.
                count++;
            }
            ocWorkspaceWeaponsByWeapon.Add(wsh); // count is done on power slots, leave it alone here 
            // The same header object goes into both collections, so the empty slots appear in both
            // views.
            ocWorkspaceWeaponsByPower.Add(wsh);
            if (!applySelected)
            {
                // Writes the computed defaults into the list, so GetSelectedCount and
                // GetSelectedCombos report them at once.
                SaveSelections(); // save the selection we calculated with minor preselection
            }
            return count;
        }
    }
}
