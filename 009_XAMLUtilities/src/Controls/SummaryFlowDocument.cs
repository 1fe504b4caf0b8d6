/*
 * A FlowDocument whose contents follow its DataContext. Each change passes the new value, if it is
 * an ICreateSummary, to a SummaryBlockHolder and replaces all blocks with the section that holder
 * builds, or leaves the document empty when the DataContext is null.
 */
namespace XAMLUtilities.Controls
{
	using System.Windows;
	using System.Windows.Documents;
	using XAMLUtilities.GeneralHelpers;
	using XAMLUtilities.UIHelpers;
	using XAMLUtilities.UIHelpers.Interfaces;

	public class SummaryFlowDocument : FlowDocument
	{
		public SummaryFlowDocument()
		{
			this.DataContextChanged += SummaryFlowDocument_DataContextChanged;
			this.SummaryBlockHolder = new SummaryBlockHolder();
			this.TextAlignment = TextAlignment.Left;
		}

		public SummaryBlockHolder SummaryBlockHolder { get; private set; }

		public Section MainSection { get; set; }

		public SummaryOptions SummaryOptions
		{
			get { return SummaryBlockHolder.SummaryOptions; }
			set { SummaryBlockHolder.SummaryOptions = value; }
		}

		private void SummaryFlowDocument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SummaryBlockHolder.Model = e.NewValue as ICreateSummary;
			Blocks.Clear();
			if (e.NewValue != null)
			{
				if (MainSection != null)
				{
					// The previous section's BlockContents value is cleared before that section is
					// dropped.
					MainSection.ClearValue(FormattingHelpers.BlockContentsProperty);
				}
				MainSection = SummaryBlockHolder.GetSummarySection();
				Blocks.Add(MainSection);
			}
			else
			{
				MainSection = null;
			}
		}
	}
}
