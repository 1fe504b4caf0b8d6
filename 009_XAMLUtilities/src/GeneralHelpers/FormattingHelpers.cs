/*
 * Extension and attached-property helpers for building WPF flow content: styling by resource key,
 * composing Inline trees, building tables, and filling Sections and inline hosts from bound
 * collections. The BlockContents, IsVisible and ParentSection attached properties work together.
 * Setting BlockContents on a Section subscribes to the collection and rebuilds the Section's
 * Blocks. Each rebuild marks every block with its ParentSection, so a later IsVisible change on a
 * block rebuilds that parent again. BindIsVisible and BindToBoolean supply the bindings that drive
 * IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using XAMLUtilities.Controls;
using XAMLUtilities.Converters;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.WeakReferenceUtilities;

namespace XAMLUtilities.GeneralHelpers {
	public static class FormattingHelpers {

		#region Style / template helpers

		public static TElementType SetStyleReference<TElementType>(this TElementType element, object key)
			where TElementType : DependencyObject => element.SetPropertyReference(FrameworkElement.StyleProperty, key);

		/// <summary>
		/// A null key removes the local value so the property falls back to style or default.
		/// Otherwise a dynamic resource reference is set, which follows later dictionary changes.
		/// Elements that are neither FrameworkElement nor FrameworkContentElement are returned
		/// unchanged.
		/// </summary>
		public static TElementType SetPropertyReference<TElementType>(this TElementType element, DependencyProperty prop, object key)
			where TElementType : DependencyObject {
			if (key == null) {
				element.ClearValue(prop);
				return element;
			}
			if (element is FrameworkElement imp)
				imp.SetResourceReference(prop, key);
			else if (element is FrameworkContentElement ifimp)
				ifimp.SetResourceReference(prop, key);
			return element;
		}

		#endregion

		#region Text formatting helpers

		public static Inline SetFontColor(this Inline inline, Color color) => inline.SetFontColor((Brush) new SolidColorBrush(color));

		/// <summary>
		/// Recurses into Span children, including Bold and Hyperlink since they derive from Span,
		/// so nested runs get the brush too. A null brush leaves everything untouched.
		/// </summary>
		public static Inline SetFontColor(this Inline inline, Brush brush) {
			if (brush == null) return inline;
			var span = inline as Span;
			if (span != null) {
				span.Foreground = brush;
				foreach (var spanInline in span.Inlines) SetFontColor(spanInline, brush);
			}
			var run = inline as Run;
			if (run != null) { run.Foreground = brush; }
			return inline;
		}

		public static TElementType SetFontWeight<TElementType>(this TElementType element, FontWeight weight)
			where TElementType : TextElement {
			element.FontWeight = weight;
			return element;
		}
		
		/// <summary>
		/// Same recursive walk as SetFontColor. A null size is a no-op rather than a reset.
		/// </summary>
		public static Inline SetFontSize(this Inline inline, double? Size) {
			if (Size == null) return inline;
			var span = inline as Span;
			if (span != null) {
				span.FontSize = Size.Value;
				foreach (var spanInline in span.Inlines) SetFontSize(spanInline, Size);
			}
			var run = inline as Run;
			if (run != null) { run.FontSize = Size.Value; }
			return inline;
		}

		/// <summary>
		/// Returns null when there are no inlines or when every entry is dropped by JoinEntries.
		/// Callers therefore get nothing instead of an empty "()".
		/// </summary>
		public static Inline Parenthesize(string separator, params Inline[] inlines) {
			if (inlines.Length > 0) {
				var inner = JoinEntries(() => separator.ToRun(), inlines);
				// The string entries are added to the InlineCollection as Runs.
				if (inner != null) return new Span { Inlines = { "(", inner, ")" } };
			}
			return null;
		}
		
		public static Inline Summary<TValueType>(this TextSummary summary, string header, Func<TValueType, Inline> summaryGetter, params IEnumerable<TValueType>[] values) where TValueType : INotifyPropertyChanged => Summary(header, summaryGetter, values);
		
		/// <summary>
		/// Joins each sequence's items with ", " and the groups with "; ". For header "Tags" and
		/// values [a,b],[c] this yields a bold "Tags " followed by "a, b; c". When everything is
		/// empty the result is null.
		/// </summary>
		public static Inline Summary<TValueType>(string header, Func<TValueType, Inline> summaryGetter,
		                                         params IEnumerable<TValueType>[] values) {
			var vals = JoinEntries(() => new Run("; "),
			                       values.Select(vs => JoinEntries(() => new Run(", "), vs.Select(summaryGetter).ToArray())).ToArray());
			return vals == null ? null : Header(header, vals);
		}

		public static Inline Header(string header, Inline content) => Header($"{header} ".ToRun(), content);

		/// <summary>
		/// A null content gives null, so an empty summary produces no dangling header.
		/// </summary>
		public static Inline Header(Inline header, Inline content) => content == null ? null : new Span { Inlines = { new Bold(header), content } };

		public static Span JoinLines(params Inline[] inlines) => JoinEntries(() => new LineBreak(), inlines);
		public static Span JoinEntries(params Inline[] inlines) => JoinEntries(() => new Run(), inlines);
		/// <summary>
		/// The separator is a factory because each separator must be a new Inline, as one Inline
		/// cannot sit in two parents. An empty result returns null instead of an empty Span, which
		/// is what Parenthesize, Summary and Header test for.
		/// </summary>
		public static Span JoinEntries(Func<Inline> separator, params Inline[] inlines) {
			var span = new Span();
			foreach (var inline in inlines.NonNull().Alternate(separator)) span.Inlines.Add(inline);
			if (span.Inlines.Count == 0) return null;
			return span;
		}

		/// <summary>
		/// A null span stays null, so this can be chained after JoinEntries without a check.
		/// </summary>
		public static Span AddToEnd(this Span span, params Inline[] inlines) {
			span?.Inlines.AddRange(inlines);
			return span;
		}
		#endregion

		#region Table Creation

		public static int GetRowIndex(DependencyObject obj) => (int) obj.GetValue(RowIndexProperty);
		public static void SetRowIndex(DependencyObject obj, int value) => obj.SetValue(RowIndexProperty, value);

		public static readonly DependencyProperty RowIndexProperty =
		  DependencyProperty.RegisterAttached("RowIndex", typeof(int), typeof(FormattingHelpers), new UIPropertyMetadata(0, null, CoerceRowIndex));

		private static FieldInfo rowIndexField = typeof(TableRow).GetField("_parentIndex", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Coercion ignores the requested value and always reports the row's actual position within
		/// its TableRowGroup.
		/// </summary>
		private static object CoerceRowIndex(DependencyObject obj, object newValue) {
			TableRow row = obj as TableRow;
			TableRowGroup group = row.Parent as TableRowGroup;
			return group.Rows.IndexOf(row);
		}

		public static Section GetParentSection(Block obj) => (Section) obj.GetValue(ParentSectionProperty);
		public static void SetParentSection(Block obj, Section value) => obj.SetValue(ParentSectionProperty, value);
		
		public static readonly DependencyProperty ParentSectionProperty =
				DependencyProperty.RegisterAttached("ParentSection", typeof(Section), typeof(FormattingHelpers), new UIPropertyMetadata());
		
		public static bool GetIsVisible(Block obj) => (bool) obj.GetValue(IsVisibleProperty);
		public static void SetIsVisible(Block obj, bool value) => obj.SetValue(IsVisibleProperty, value);

		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached(
			"IsVisible", typeof(bool), typeof(FormattingHelpers), new UIPropertyMetadata(true, IsVisibleChanged));

		/// <summary>
		/// Rebuilds the whole parent section, so a block that becomes visible is inserted and a
		/// hidden one is removed. ParentSection is set by RepopulateBlockContents.
		/// </summary>
		private static void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var block = sender as Block;

			var parentSection = GetParentSection(block);
			if (parentSection != null) RepopulateBlockContents(parentSection, GetBlockContents(parentSection));
		}
		
		public static IEnumerable<Block> GetBlockContents(this Section obj) => (IEnumerable<Block>) obj.GetValue(BlockContentsProperty);
		public static void SetBlockContents(this Section obj, IEnumerable<Block> value) => obj.SetValue(BlockContentsProperty, value);
		
		public static readonly DependencyProperty BlockContentsProperty =
				DependencyProperty.RegisterAttached("BlockContents", typeof(IEnumerable<Block>), typeof(FormattingHelpers), new UIPropertyMetadata(null, BlockContentsChanged));

		/// <summary>
		/// The listener on the previous collection is removed with a key built from the same
		/// section and collection as the one used when adding. Non-observable enumerables are still
		/// rendered once, but they are not tracked afterwards.
		/// </summary>
		private static void BlockContentsChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var section = sender as Section;

			var oldCollection = e.OldValue as IObservableList;
			if (oldCollection != null) {
				oldCollection.RemoveCollectionChangedListener(new EventKey(true, sender, oldCollection));
			}

			var newCollection = e.NewValue as IObservableList;
			if (newCollection != null) {
				newCollection.AddCollectionChangedListener(new EventKey(true, sender, newCollection), BlockContents_CollectionChanged);
			}

			var blocks = e.NewValue as IEnumerable<Block>;
			if(blocks != null)
				RepopulateBlockContents(section, blocks);
		}

		/// <summary>
		/// Clears and refills the section on every call rather than applying incremental changes.
		/// ToArray runs the predicate fully before anything is added.
		/// </summary>
		private static void RepopulateBlockContents(Section section, IEnumerable<Block> blocks) {
			section.Blocks.Clear();
			if (blocks != null)
				section.Blocks.AddRange(blocks.NonNull().Where(b => {
					SetParentSection(b, section);
					if(b.DataContext == null)
						b.DataContext = section.DataContext;
					var be = BindingOperations.GetBindingExpression(b, FormattingHelpers.IsVisibleProperty);
					// Forces an inactive binding to push its value now, so GetIsVisible below
					// reads the bound value and not the default true.
					if (be != null && be.Status != BindingStatus.Active) be.UpdateTarget();
					var mbe = BindingOperations.GetMultiBindingExpression(b, FormattingHelpers.IsVisibleProperty);
					if (mbe != null && mbe.Status != BindingStatus.Active) mbe.UpdateTarget();
					if (!GetIsVisible(b)) return false;
					var s = b as Section;
					// Nested sections that ended up with no visible blocks are dropped as well.
					return s == null || s.Blocks.Count > 0;
				}).ToArray());
		}

		private static void BlockContents_CollectionChanged(object sender, EventKey key, NotifyCollectionChangedEventArgs e) {
			Section section = key.GetValue<Section>(0);
			RepopulateBlockContents(section, GetBlockContents(section));
		}

		
		/// <summary>
		/// The property is typed object, so it accepts either a single Inline or a sequence. A
		/// single Inline is wrapped in a one-element array here.
		/// </summary>
		public static IEnumerable<Inline> GetInlineContents(this Section obj) {
			var value = obj.GetValue(InlineContentsProperty);
			return value is Inline single ? new[] { single } : (IEnumerable<Inline>) value;
		}
		public static void SetInlineContents(this Section obj, IEnumerable<Inline> value) => obj.SetValue(InlineContentsProperty, value);

		public static readonly DependencyProperty InlineContentsProperty =
				DependencyProperty.RegisterAttached("InlineContents", typeof(object), typeof(FormattingHelpers), new UIPropertyMetadata(null, InlineContentsChanged));

		/// <summary>
		/// Replaces all inlines of a Paragraph, Span or TextBlock with the new content. A null value
		/// leaves the current content alone, and other targets are ignored.
		/// </summary>
		private static void InlineContentsChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var single = e.NewValue as Inline;
			// ToArray snapshots the sequence before the target's inlines are cleared.
			var inline = single != null ? new[] { single } : (e.NewValue as IEnumerable<Inline>)?.ToArray();
			if (inline != null) {
				var para = sender as Paragraph;
				if (para != null) { ReplaceInlines(para.Inlines, inline); }
				else {
					var span = sender as Span;
					if (span != null) { ReplaceInlines(span.Inlines, inline); }
					else {
						var tb = sender as TextBlock;
						if (tb != null) { ReplaceInlines(tb.Inlines, inline); }
					}
				}
			}
		}

		private static void ReplaceInlines(InlineCollection collection, Inline inline) {
			collection.Clear();
			collection.Add(inline);
		}

		private static void ReplaceInlines(InlineCollection collection, IEnumerable<Inline> inlines) {
			collection.Clear();
			collection.AddRange(inlines);
		}

		/// <summary>
		/// Returns a hyperlink that opens the info view only when an owning application view model
		/// exists and there is an info object. Otherwise it returns a plain Run bound to Name.
		/// </summary>
		public static Inline GetHeader(this ISupportInfo info) {
			var app = info.GetOwner<XAMLUtilities.Commands.Interfaces.IApplicationViewModel>();
			if (app != null && info.InfoObject != null)
				return new Hyperlink(new BindableRun(info, nameof(INamedObject.Name))) { Command = app.InfoView.ShowInfoCommand, CommandParameter = info };
			return new BindableRun(info, nameof(INamedObject.Name));
		}

		#endregion

		#region Table Helpers

		/// <summary>
		/// Creates one empty row group, so callers add rows to RowGroups[0]. The style is resolved
		/// by resource key at runtime.
		/// </summary>
		public static Table CreateInfoTable() {
			Table table = new Table();
			table.SetResourceReference(FrameworkContentElement.StyleProperty, "InfoTableStyle");
			table.RowGroups.Add(new TableRowGroup());
			return table;
		}

		public static TableRow CreateInfoHeaderRow(params string[] values) {
			TableRow row = CreateInfoRow(values);
			row.SetResourceReference(FrameworkContentElement.StyleProperty, "HeaderRowStyle");
			return row;
		}

		public static TableRow CreateInfoRow(params string[] values) {
			var row = new TableRow();
			row.Cells.AddRange(values.Select(v => CreateInfoCell(v)));
			return row;
		}

		public static TableCell CreateInfoCell(string value) => CreateInfoCell(new Run(value));
		public static TableCell CreateInfoCell(Inline value) => new TableCell(new Paragraph(value));

		public static double MinDpiWidth => 4d / 1000d;

		/// <summary>
		/// Fills width cells per row, taking elements row by row. for_each receives the column
		/// index and the remaining height, which counts down. For width 2, height 2 and elements
		/// a,b,c,d, the rows are [a,b] and [c,d], and for_each sees (0,2),(1,2),(0,1),(1,1).
		/// </summary>
		public static Table CreateTable(int width, int height, Action<Paragraph, int, int> for_each = null, params Inline[] elements) {
			var table = new Table { CellSpacing = 0, LineHeight = MinDpiWidth};
			table.RowGroups.Add(new TableRowGroup());
			var enumerator = elements.GetEnumerator();
			// Moves onto the first element before the loop, because Current is read before each
			// MoveNext.
			enumerator.MoveNext();
			while (height > 0) {
				var row = new TableRow();
				table.RowGroups[0].Rows.Add(row);

				for (int i = 0; i < width; i++) {
					var cell = new Paragraph(enumerator.Current as Inline);
					if (for_each != null) for_each(cell, i, height);
					row.Cells.Add(new TableCell(cell));
					enumerator.MoveNext();
				}
				height -= 1;
			}
			return table;
		}

		#endregion

		#region Binding Helpers

		static IValueConverter booleanConverter = new Converters.BooleanConverter();

		/// <summary>
		/// The value at path is passed through the shared BooleanConverter before reaching the
		/// target property.
		/// </summary>
		public static TObjectType BindToBoolean<TObjectType>(this TObjectType obj, DependencyProperty property, string path) 
			where TObjectType : DependencyObject {
			BindingOperations.SetBinding(obj, property, new Binding(path) {Converter = booleanConverter, IsAsync = false});
			return obj;
		}
		public static TObjectType BindToBoolean<TObjectType>(this TObjectType obj, DependencyProperty property, params string[] paths)
			where TObjectType : DependencyObject {
			// The result is a logical OR: true when any path's value converts to true. For paths
			// "A" and "B" with false and true, the target gets true.
			var binding = new MultiBinding {
				Converter = new DelegateMultiBindingConverter<bool> {DelegateConverter =
				                                                                    values => values.Select(v => (bool)booleanConverter.Convert(v, typeof(bool), null, null)).Any(b => b)
				}
			};
			binding.Bindings.AddRange(paths.Select(s => (BindingBase) new Binding(s)));
			BindingOperations.SetBinding(obj, property, binding);
			return obj;
		}
		
		/// <summary>
		/// The data context is set only when one is given. Otherwise it comes from the tree or from
		/// RepopulateBlockContents.
		/// </summary>
		public static TObjectType BindIsVisible<TObjectType>(this TObjectType obj, INotifyPropertyChanged dataContext, string path) where TObjectType : DependencyObject {
			if (dataContext != null)
				obj.SetValue(FrameworkElement.DataContextProperty, dataContext);
			return obj.BindToBoolean(FormattingHelpers.IsVisibleProperty, path);
		}
		public static TObjectType BindIsVisible<TObjectType>(this TObjectType obj, INotifyPropertyChanged dataContext, params string[] paths) where TObjectType : DependencyObject {
			if (dataContext != null)
				obj.SetValue(FrameworkElement.DataContextProperty, dataContext);
			return obj.BindToBoolean(FormattingHelpers.IsVisibleProperty, paths);
		}

		#endregion

		#region Alignment Helpers

		public static TBlockType SetAlignment<TBlockType>(this TBlockType block, TextAlignment alignment) where TBlockType : Block {
			block.TextAlignment = alignment;
			return block;
		}
		#endregion

		#region Summaries

		public static Section GetSummaryBlock(this UIHelpers.Interfaces.ICreateSummary summary, UIHelpers.Interfaces.SummaryOptions options)
			=> new UIHelpers.SummaryBlockHolder(summary, options).GetSummarySection();

		#endregion

		/// <summary>
		/// Deep-copies the document by serializing it to XAML and parsing it back, so the copy
		/// shares no element instances. The result is null if the parsed root is not a
		/// FlowDocument.
		/// </summary>
		public static FlowDocument CreateCopy(this FlowDocument document) {
			string parsable = XamlWriter.Save(document);
			return XamlReader.Parse(parsable) as FlowDocument;
		}

		public static bool GetWrapInTable(DependencyObject obj) => (bool) obj.GetValue(WrapInTableProperty);
		public static void SetWrapInTable(DependencyObject obj, bool value) => obj.SetValue(WrapInTableProperty, value);

		/// <summary>
		/// The value inherits down the element tree, so setting it on a container applies to its
		/// descendants.
		/// </summary>
		public static readonly DependencyProperty WrapInTableProperty =
				DependencyProperty.RegisterAttached("WrapInTable", typeof(bool), typeof(FormattingHelpers), new FrameworkPropertyMetadata(false, 
					FrameworkPropertyMetadataOptions.Inherits));

		public static Vector GetChildSpacing(DependencyObject obj) => (Vector) obj.GetValue(ChildSpacingProperty);
		public static void SetChildSpacing(DependencyObject obj, Vector value) => obj.SetValue(ChildSpacingProperty, value);

		public static readonly DependencyProperty ChildSpacingProperty =
				DependencyProperty.RegisterAttached("ChildSpacing", typeof(Vector), typeof(FormattingHelpers), new UIPropertyMetadata(new Vector(),
					ChildSpacingChanged));

		/// <summary>
		/// Each time containers are generated, every item after the first gets the vector as its
		/// left and top margin. For example, Vector(4,2) gives Thickness(4,2,0,0), so the spacing
		/// falls only between items.
		/// </summary>
		private static void ChildSpacingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			var items = obj as ItemsControl;
			var val = (Vector)e.NewValue;
			items.ItemContainerGenerator.StatusChanged += (a, b) => {
				if (items.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
					for (int i = 1; i < items.Items.Count; i++) {
						var item = items.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
						if (item != null) item.Margin = new Thickness(val.X, val.Y, 0, 0);
					}
				}
			};
		}
	}
}
