/*
 * Prints an object through the dialog opened by PrintQueue.CreateXpsDocumentWriter. The object is
 * the parameter if given. Otherwise it is the owner's Model when the owner is a wrapper
 * view-model, and failing that the owner's CurrentState. CanExecute is raised again whenever the
 * owner's CurrentState or Model changes. An ICreateSummary is printed as a paginated export
 * document. Anything else goes into a template-selected ContentPresenter with a small footer,
 * which is laid out to the printable area and written.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.Attributes;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.UIHelpers.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.Selectors;
using XAMLUtilities.State;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.UIHelpers;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.GeneralHelpers;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;

namespace XAMLUtilities.Commands {
public class PrintPreviewCommand:CommandBase<Object,IHaveState> {
public static ResourceKey PrintPreviewIconKey = new ComponentResourceKey(typeof(PrintPreviewCommand),0);

static PrintPreviewCommand()
{
// Registers change listening on the owner's CurrentState and Model; the two Owner_…Changed
// handlers below respond by refreshing CanExecute.
OwnerProperty.AddPropertyStores(typeof(PrintPreviewCommand),new ListenForPropertyChangedAttribute("CurrentState"),new ListenForPropertyChangedAttribute("Model"));
}

public PrintPreviewCommand() {
Icon=new IconView(PrintPreviewIconKey);
this.Name=(Description="Print");
}

protected void Owner_CurrentStateChanged()
{
FireCanExecuteChanged();
}
protected void Owner_ModelChanged()
{
FireCanExecuteChanged();
}

protected override void ExecuteOverride(Object parameter) {
// The working directory is captured before the print dialog and put back afterwards, so changes
// made during the dialog do not affect later relative paths.
var d=System.Environment.CurrentDirectory;
var o=GetObjectToPrint(parameter);
System.Printing.PrintDocumentImageableArea pdia=null;
var writer=System.Printing.PrintQueue.CreateXpsDocumentWriter(GeneralHelpers.GeneralHelpers.GetName(o),ref pdia);
if (writer!=null && pdia!=null) {
System.Environment.CurrentDirectory=d;
const int min=25;
// Each side of the margin is the unprintable gap on that side, but never less than 25. For
// example, OriginWidth 10 gives a left margin of 25. MediaSizeWidth 816 with OriginWidth 48 and
// ExtentWidth 720 gives a right margin of 48.
var margin=new Thickness(Math.Max(pdia.OriginWidth,min),Math.Max(pdia.OriginHeight,min),Math.Max(pdia.MediaSizeWidth-(pdia.OriginWidth+pdia.ExtentWidth),min),Math.Max(pdia.MediaSizeHeight-(pdia.OriginHeight+pdia.ExtentHeight),min));
var cs=o as ICreateSummary;
if (cs!=null) {
var fd=ObjectExport.GetExportDocument(cs,new SummaryOptions(SummaryMode.Export));
var dp=((System.Windows.Documents.IDocumentPaginatorSource)fd).DocumentPaginator;
// Pages are sized to the printable extent, and the margin is applied as page padding.
dp.PageSize=new System.Windows.Size(pdia.ExtentWidth,pdia.ExtentHeight);
fd.PagePadding=margin;
fd.ColumnGap=20;
writer.Write(dp);
return;
}
var cp = BuildStandaloneVisual(o);
DockPanel doc = new DockPanel();
TextBlock info=new TextBlock(){FontSize=8,Text=ObjectExport.CopyrightText,TextWrapping=System.Windows.TextWrapping.Wrap};
DockPanel.SetDock(info,Dock.Bottom);
doc.Children.Add(info);
doc.Children.Add(cp);
// Layout must run before writing, because a visual that was never placed in a window has no size.
PrepareStandaloneVisual(doc,pdia.ExtentWidth,pdia.ExtentHeight);
writer.Write(doc);
}
}
protected override bool CanExecuteOverride(Object parameter) {
return GetObjectToPrint(parameter)!=null;
}
private Object GetObjectToPrint(Object parameter)
{
if (parameter!=null)
return parameter;

Object obj=null;
var wvm=Owner as IWrapperViewModel;
if (wvm!=null)
obj=wvm.Model;

if (obj==null && Owner!=null)
obj=Owner.CurrentState;
return obj;
}

public static ContentPresenter BuildStandaloneVisual(Object obj) {
var cp = new ContentPresenter();
// Content is rendered with a template chosen from SummaryTemplates.xaml.
cp.ContentTemplateSelector=new DictionaryTemplateSelector(){
Source=new Uri("SummaryTemplates.xaml",UriKind.Relative)
};
cp.Content=obj;
return cp;
}
public static void PrepareStandaloneVisual(FrameworkElement element,double width,double height) {
// A fixed 24-unit margin is set on every side. The element is measured against the given size and
// arranged at its desired size from the top-left corner.
element.Margin=new System.Windows.Thickness(24);
element.Measure(new System.Windows.Size(width,height));
element.Arrange(new System.Windows.Rect(0,0,element.DesiredSize.Width,element.DesiredSize.Height));
}

}
}
