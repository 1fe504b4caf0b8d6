/*
 * Removes a wrapped view-model from a bound list, either at once or after a confirmation prompt,
 * and can save the application afterwards. Before removing the item it walks up the chain of
 * IHaveState owners. Along the way it clears any CurrentState, or any state tracker's
 * CurrentState, that still points at the item. CanExecute refuses a null item, a root editable
 * view-model that is being edited, and an official stored model while RespectOfficialItems is on.
 */
using System;
using System.Collections;
using System.Windows;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.Editing;
using XAMLUtilities.Editing.Interfaces;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.State;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel;
using XAMLUtilities.ViewModel.Interfaces;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;

namespace XAMLUtilities.Commands {
public class DeleteCommand:CommandBase<IWrapperViewModel,object> {
/// <summary>
/// Icon key for this command; the parameterless constructor builds its icon from it.
/// </summary>
public static ResourceKey DeleteIconKey = new ComponentResourceKey(typeof(DeleteCommand) , 0);

private IList list;

public IList List {
get { return list; }
set { this.UpdatePropertyValue("List",ref list,value); }
}

/// <summary>
/// Defaults to true, so official stored models cannot be deleted unless this is switched off.
/// </summary>
private bool respectOfficialItems = true;
public bool RespectOfficialItems {
get { return respectOfficialItems; }
set { this.UpdatePropertyValue("RespectOfficialItems",ref respectOfficialItems,value); }
}

private bool save;
public bool Save {
get { return save; }
set { this.UpdatePropertyValue("Save",ref save, value) ;}
}

private bool prompt;
public bool Prompt {
get { return prompt; }
set { this.UpdatePropertyValue("Prompt",ref prompt, value); }
}

public DeleteCommand() {
Description = "Delete";
Icon = new IconView(DeleteIconKey);
}

public DeleteCommand(IList list) {
List = list;
}


protected override bool CanExecuteOverride(IWrapperViewModel parameter) {
if (parameter == null)
return false;

var par=parameter as IRootEditableViewModel;
if (par!=null && par.IsEditing)
return false;
var mod=parameter.Model as IStoredModelObject;
if (mod != null && RespectOfficialItems && mod.IsOfficial)
return false;

return base.CanExecuteOverride(parameter);
}
protected override void ExecuteOverride(IWrapperViewModel parameter) {
if (Prompt) {
var Title = "Confirm Delete";
var Content = "If you continue, the selected item will be permanently deleted. This action can not be undone.";
var Yes = "Delete it anyway";
var No = "Never mind";
// Runs when the prompt closes. Only an explicit true (the "Delete it anyway" answer) clears state
// and removes the item. False or null leaves everything untouched.
Action<bool?> whendone = b =>
{
if (b==true) {

IHaveState o=this.GetOwner<IHaveState>();
while (o != null) {
if (o.CurrentState==parameter) { o.CurrentState=null; }
var iht=o.CurrentState as IHaveStateTracker;
if (iht!=null && iht.StateTracker.CurrentState== parameter) { iht.StateTracker.CurrentState=null; }

o=o.GetOwner<IHaveState>();
}

RemoveItem(parameter);
}};
PromptPopupView.ShowPrompt(Title,Content,Yes,No,null,whendone);
// Returns before anything is removed; with a prompt, deletion happens only inside the callback.
return;
}

// State is cleared before removal so no owner is left showing an item that is no longer in the
// list.
IHaveState ihs=this.GetOwner<IHaveState>();
while (ihs!=null) {
if (ihs.CurrentState==parameter) { ihs.CurrentState=null; }
var iht=ihs.CurrentState as IHaveStateTracker;
if (iht!=null && iht.StateTracker.CurrentState== parameter) { iht.StateTracker.CurrentState=null; }
ihs=ihs.GetOwner<IHaveState>();
}

RemoveItem(parameter);
}
private void RemoveItem(IWrapperViewModel parameter)
{
List.Remove(parameter);
if (Save) {
// Saving goes through the nearest IApplicationViewModel owner and happens only after the item is
// gone from List.
this.GetOwner<Interfaces.IApplicationViewModel>().Save();
}
}
}
}
