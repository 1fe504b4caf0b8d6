/*
 * Resets its ICanReset owner, by default only after a Yes/No/Cancel prompt that shows the owner's
 * confirmation text. The description follows the owner's ResetDescription, or becomes null without
 * an owner. The command is enabled when it has no owner or when the owner's SameAfterReset is
 * false.
 */
using System;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.Attributes;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.ViewModel;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;

namespace XAMLUtilities.Commands {
public class ResetCommand:CommandBase<Object,ICanReset> {
private bool _ConfirmReset=true;
public bool ConfirmReset {
get { return ConfirmResetProperty.GetPropertyValue<bool>(this,ref _ConfirmReset); }
set { ConfirmResetProperty.UpdatePropertyValue<bool>(this,ref _ConfirmReset, value); }
}
public static PropertyUpdatePropertyData ConfirmResetProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ResetCommand),"ConfirmReset");

static ResetCommand()
{
// Registers listening on the owner's SameAfterReset and ResetDescription, which drives the two
// handlers below.
OwnerProperty.AddPropertyStores(typeof(ResetCommand),new ListenForPropertyChangedAttribute("SameAfterReset"){Weak=true},new ListenForPropertyChangedAttribute("ResetDescription"){Weak=true});
}

public ResetCommand() {
Icon=new IconView(StandardIconKeys.ResetIconKey);
Description="Reset";
}

protected void Owner_ResetDescriptionChanged()
{
if (Owner!=null)
Description=Owner.ResetDescription;
else
Description=null;
}
protected void Owner_SameAfterResetChanged()
{
FireCanExecuteChanged();
}
protected override void ExecuteOverride(Object parameter) {
if (Owner!=null) {
bool? result=true;
if (ConfirmReset) {
// The prompt result is nullable; only true leads to a reset, so No and Cancel both leave the owner
// untouched.
result=PromptPopupView.ShowPrompt("Confirm reset",Owner.ResetConfirmationString,"Yes","No","Cancel");
}
if (result==true)
Owner.Reset();
}
}
protected override void AttachToOwner() {
base.AttachToOwner();
// Enablement depends on the owner, so CanExecute is raised as soon as one is attached.
FireCanExecuteChanged();
}

protected override bool CanExecuteOverride(Object parameter) {
return Owner==null || !Owner.SameAfterReset;
}
}
}
