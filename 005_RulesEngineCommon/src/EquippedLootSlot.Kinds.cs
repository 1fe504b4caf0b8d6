/*
 * Helpers and slot kinds for equipped gear. The helpers flatten an owner's EquippedLoot,
 * descending into MultiEquippedLootSlot groups, and find slots by name or by the item they can
 * hold. DependentEquippedLootSlot pairs two slots by name, so equipping one rearranges both, and a
 * two-handed item clears the partner. EquippedHandSlot adds versatile two-hand options, and
 * MultiEquippedLootSlot groups slots and forwards updates to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataBinding;
using D20RulesEngine;

namespace RulesEngineCommon
{
	public static class EquippedLootHelpers
	{
		/// <summary>
		/// Plain slots are yielded in list order and multi-slots are expanded recursively; entries
		/// of any other wrapper type are skipped.
		/// </summary>
		public static IEnumerable<EquippedLootSlot> GetLootSlots(this IEquippedLootSlotOwner owner)
		{
			foreach (var o in owner.EquippedLoot)
			{
				var slot = o as EquippedLootSlot;
				if (slot != null)
					yield return slot;
				else
				{
					var multiSlot = o as MultiEquippedLootSlot;
					if (multiSlot != null)
						foreach (var nestedSlot in multiSlot.GetLootSlots())
							yield return nestedSlot;
				}
			}
		}
		public static IEnumerable<EquippedLootSlot> GetLootSlots(this IEquippedLootSlotOwner owner, params string[] names)
		{
			foreach (var slot in owner.GetLootSlots())
				if (names.Any(n => n.EqualsInvariant( slot.Name)))
					yield return slot;
		}
		public static EquippedLootSlot FindLootSlot(this IEquippedLootSlotOwner owner, params string[] names)
		{
			return owner.GetLootSlots(names).FirstOrDefault();
		}
		/// <summary>
		/// A slot already holding this item is returned at once. Otherwise, among slots named in
		/// loot.Slots, the last empty one wins, then the last matching one, else null. For example,
		/// with allowed slots A (filled) and B (empty), B is returned.
		/// </summary>
		public static EquippedLootSlot FindLootSlot(this IEquippedLootSlotOwner owner, CharacterLootItem loot)
		{
			EquippedLootSlot emptySlot = null, assignedSlot = null;
			foreach (var slot in owner.GetLootSlots())
				if (slot.CurrentEquipment != null && slot.CurrentEquipment.EquippedItem == loot)
					return slot;
				else if (loot.Slots.Any(n => n.EqualsInvariant( slot.Name)))
				{
					if (slot.CurrentEquipment == null)
						emptySlot = slot;
					assignedSlot = slot;
				}
			return emptySlot ?? assignedSlot;
		}
	}
	public class DependentEquippedLootSlot : EquippedLootSlot
	{
		private string otherSlotName;
		private DependentEquippedLootSlot otherSlot;
		private bool isFirst;
		public DependentEquippedLootSlot(string name, string otherName, bool first) : base(name)
		{
			OtherSlotName = otherName;
			IsFirst = first;
		}
		public override void InitializeInternal()
		{
			base.InitializeInternal();
			var otherSlots = Owner.Builder.CharacterData.GearPageData.GetLootSlots(OtherSlotName);
			// The partner is the first slot with OtherSlotName, excluding this one; if it is not a
			// DependentEquippedLootSlot, OtherSlot stays null.
			OtherSlot = otherSlots.Except(this).FirstOrDefault() as DependentEquippedLootSlot;
		}
		public string OtherSlotName
		{
			get { return this.otherSlotName; }
			set { this.UpdatePropertyValue("OtherSlotName", ref this.otherSlotName, value); }
		}
		public DependentEquippedLootSlot OtherSlot
		{
			get { return this.otherSlot; }
			set { this.UpdatePropertyValue("OtherSlot", ref this.otherSlot, value); }
		}
		public bool IsFirst
		{
			get { return this.isFirst; }
			set { this.UpdatePropertyValue("IsFirst", ref this.isFirst, value); }
		}
		/// <summary>
		/// First is equipped before second, and a null description is skipped.
		/// </summary>
		protected void DoEquip(EquipDescriptionBase first, EquipDescriptionBase second)
		{
			if (first != null)
				first.Equip(null);
			if (second != null)
				second.Equip(null);
		}
		protected override void Equip(EquipDescriptionBase equip)
		{
			// Unequip requests, and any change while the owner suspends dirty tracking, take the
			// base path; everything else is rearranged across the pair.
			if (!(equip is UnequipDescription) && !Owner.SuspendDirty)
			{
				var thisEquip = CurrentEquipment as EquipDescription;
				EquipDescriptionBase otherEquip = OtherSlot.CurrentEquipment;
				// A two-handed item here fills both slots, so removing it leaves nothing for the
				// partner to get back.
				if (thisEquip != null && thisEquip.IsTwoHanded)
				{
					thisEquip.Unequip();
					otherEquip = null;
					Workspace.TallyLoot();
				}
				else
				{
					if (otherEquip != null)
					{
						otherEquip.Unequip();
						Workspace.TallyLoot();
					}
					if (thisEquip != null)
					{
						thisEquip.Unequip();
						Workspace.TallyLoot();
					}
					// The partner's previous item is kept so it can be equipped again. If the
					// partner was empty and can take the item just removed from here, that item
					// moves over.
					if (otherEquip == null && OtherSlot.CandidateItems.Contains(thisEquip))
						otherEquip = thisEquip;
				}
				thisEquip = equip as EquipDescription;
				// The new item clears the partner when it is two-handed, or when it matches the
				// partner's description and fewer than two are owned.
				if (thisEquip.IsTwoHanded)
					otherEquip = null;
				else if (Equals(otherEquip, thisEquip) && thisEquip.EquippedItem.Quantity < 2)
					otherEquip = null;
				// Whichever side is being set, the first slot of the pair receives its item before
				// the second.
				if (IsFirst)
					DoEquip(equip, otherEquip);
				else
					OtherSlot.DoEquip(otherEquip, equip);
			}
			else
				base.Equip(equip);
		}
	}
	public class EquippedHandSlot : DependentEquippedLootSlot
	{
		public EquippedHandSlot(string name, string otherName, bool first) : base(name, otherName, first)
		{}

		protected override void AddCandidate(CharacterLootItem item)
		{
			var weapon = item.Item as WeaponItem;
			// A versatile weapon, found by a case-insensitive search of its Properties, gets an
			// extra two-hand candidate ahead of the normal one.
			if (weapon != null && weapon.Properties.IndexOf("versatile", StringComparison.InvariantCultureIgnoreCase) != -1)
				CandidateItems.Add(new VersatileTwoHandEquipDescription(item) { Owner = Owner });
			base.AddCandidate(item);
		}

		protected override bool IsItemEquippedInThisSlot(CharacterLootItem item)
		{
			// An item displayed as two-hands counts as equipped in each hand slot whenever it is
			// equipped at all.
			if (item.DisplaySlot.EqualsInvariant("two-hands"))
				return item.IsEquipped;
			return base.IsItemEquippedInThisSlot(item);
		}
	}
	public class MultiEquippedLootSlot : RulesEnginePropertyWrapperBase, IEquippedLootSlotOwner
	{
		/// <summary>
		/// Holds the constructor's slots only until InitializeInternal moves them into
		/// EquippedLoot.
		/// </summary>
		private EquippedLootSlot[] tempSlots;
		private string name;
		private ObservableList<IRulesEnginePropertyWrapper> equippedLoot;

		public MultiEquippedLootSlot(string name, params EquippedLootSlot[] slots)
		{
			Name = name;
			this.tempSlots = slots;
		}
		public override void InitializeInternal()
		{
			base.InitializeInternal();
			EquippedLoot = new ObservableList<IRulesEnginePropertyWrapper>(tempSlots);
			tempSlots = null;
		}
		protected override void UpdateInternal()
		{
			foreach (var slot in EquippedLoot)
				slot.Update();
		}
		public string Name
		{
			get { return this.name; }
			set { this.UpdatePropertyValue("Name", ref this.name, value); }
		}
		[OwnedList]
		public ObservableList<IRulesEnginePropertyWrapper> EquippedLoot
		{
			get { return this.equippedLoot; }
			set { this.UpdatePropertyValue("EquippedLoot", ref this.equippedLoot, value); }
		}
	}
}
