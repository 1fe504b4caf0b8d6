/*
 * Describes an encumbrance load level for display: a short name, a longer description and a brush,
 * each raising change notification through UpdatePropertyValue. Four shared static instances cover
 * the normal, heavy, drag and overloaded loads.
 */
using System.Windows.Media;
using DataBinding;

namespace RulesEngineCommon
{
	public class EncumbranceLoadDescription : NotifyPropertyChangedBase
	{
		private string description;
		private string name;
		private Brush brush;
		public string Description
		{
			get { return this.description; }
			set { this.UpdatePropertyValue("Description", ref this.description, value); }
		}
		public string Name
		{
			get { return this.name; }
			set { this.UpdatePropertyValue("Name", ref this.name, value); }
		}
		public Brush Brush
		{
			get { return this.brush; }
			set { this.UpdatePropertyValue("Brush", ref this.brush, value); }
		}
		public bool ShowName
		{
			// This compares by reference, so only the shared Normal instance hides its name; a
			// separate object built with the same values would still show it.
			get { return this != Normal; }
		}
		/// <summary>
		/// Normal has no name and a black brush, while the three heavier loads share an orange-red
		/// brush.
		/// </summary>
		public static readonly EncumbranceLoadDescription
			Normal = new EncumbranceLoadDescription
			{
				Name = null,
				Description = "Normal Load",
				Brush = Brushes.Black
			},
			Heavy = new EncumbranceLoadDescription
			{
				Name = "Heavy Load",
				Description = "Heavy Load - you are slowed",
				Brush = Brushes.OrangeRed
			},
			Drag = new EncumbranceLoadDescription
			{
				Name = "Drag Load",
				Description = "Drag Load - you are slowed and cannot move through difficult terrain",
				Brush = Brushes.OrangeRed
			},
			Overloaded = new EncumbranceLoadDescription
			{
				Name = "Overloaded",
				Description = "Overloaded - you cannot move with this much weight!",
				Brush = Brushes.OrangeRed
			};
	}
}
