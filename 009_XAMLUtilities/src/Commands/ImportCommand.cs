/*
 * Lets the user pick one or more files with a given extension and passes all chosen paths to a
 * view-model's AcceptFileDrop. A null parameter falls back to the nearest IViewModel owner. If
 * neither exists, no dialog is shown.
 */
using System;
using System.Windows;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;
using Interfaces=XAMLUtilities.Commands.Interfaces;

namespace XAMLUtilities.Commands {
public class ImportCommand:CommandBase<IViewModel> {
public String Extension { get; set; }
public String FileDescription { get; set; }

public ImportCommand(String extension, String filedescription)
{
Extension=extension;
FileDescription=filedescription;
Icon=new IconView(StandardIconKeys.ImportIconKey);
Description="Import XML";
}

protected override void ExecuteOverride(IViewModel parameter) {
if (parameter==null)
parameter = this.GetOwner<IViewModel>();
if (parameter!=null) {
var of=new System.Windows.Forms.OpenFileDialog();
of.RestoreDirectory=true;
of.DefaultExt=Extension;
// The filter is built as "description|*" + Extension. For example, "XML files" and ".xml" give
// "XML files|*.xml", so the extension needs its own leading dot.
of.Filter=FileDescription+"|*"+Extension;
of.Multiselect=true;
if (of.ShowDialog()==System.Windows.Forms.DialogResult.OK)
parameter.AcceptFileDrop(of.FileNames);

}
}
}
}
