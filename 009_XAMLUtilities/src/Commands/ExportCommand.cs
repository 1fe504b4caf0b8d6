/*
 * Writes an IExportable to a file chosen in a Windows Forms save dialog. The command is enabled
 * only for a stored model that is not official; a wrapper view-model is unwrapped to its Model
 * first. The target is searched in order: the parameter, then the current state of the nearest
 * IHaveState owner, then the nearest IExportable owner. If none is found, no dialog opens.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.State;
using XAMLUtilities.State.Interfaces;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;

namespace XAMLUtilities.Commands {

public class ExportCommand : CommandBase<Object> {
public String FileDescription { get; set; }

public ExportCommand(String desc)
{
FileDescription=desc;
Icon=new IconView(StandardIconKeys.ExportIconKey);
Description="Export XML";
}

protected override bool CanExecuteOverride(Object parameter) {
var wvm=parameter as IWrapperViewModel;
if (wvm!=null)
parameter=wvm.Model;
var so=parameter as IStoredModelObject;
return so!=null && !so.IsOfficial;
}

private static String InvalidCharacters = "?:\\\\/*\"<>|";

protected override void ExecuteOverride(Object parameter) {

var par=parameter as IExportable;
if (par==null) {
var o=this.GetOwner<IHaveState>();
if (o!=null)
par=o.CurrentState as IExportable;
}
if (par==null) {
par=this.GetOwner<IExportable>();
}
if (par!=null) {
var sfd=new System.Windows.Forms.SaveFileDialog();
sfd.RestoreDirectory=true;
// Every character in InvalidCharacters becomes "_". The name is then cut to 200 characters before
// the extension is added, so a 250-character name keeps its first 200.
var pc=Regex.Replace(par.DefaultFilename,String.Format("[{0}]",InvalidCharacters),"_");
sfd.FileName=pc.Substring(0,Math.Min(200,pc.Length))+par.DefaultExtension;
sfd.DefaultExt=par.DefaultExtension;
sfd.Filter=FileDescription+"|*"+par.DefaultExtension;
sfd.AddExtension=true;
sfd.ValidateNames=true;
// Export runs only when the dialog returns OK; cancelling writes nothing.
if (sfd.ShowDialog()==System.Windows.Forms.DialogResult.OK)
par.Export(sfd.FileName);
}

}
}
}
