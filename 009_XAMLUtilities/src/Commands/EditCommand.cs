/*
 * Edits a stored model in place and keeps a clone of it in Backup. Entering edit state clones the
 * model. Commit passes the edited model to the backup's Copy. Revert passes the backup to the
 * model's Copy, or assigns the backup as Model when the model is not ICopyable. RevertState clears
 * the backup.
 */
using System.Windows;
using XAMLUtilities.ViewModel.Interfaces;
using XAMLUtilities.GeneralHelpers;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel;
using XAMLUtilities.NotificationProperties;

namespace XAMLUtilities.Commands {
public class EditCommand:EditingCommand {
public static ResourceKey EditIconKey = new ComponentResourceKey(typeof(EditCommand), 0);

private object backup;
public object Backup {
get { return backup; }
set { this.UpdatePropertyValue("Backup",ref backup,value); }
}

public EditCommand() {
this.Name="Edit This";
Description = "Edit this content";
Icon = new IconView(EditIconKey);
}

public override void CommitChanges() {
var cop=Backup as OwnedObjects.Interfaces.ICopyable;
if (cop!=null)
cop.Copy(CurrentObject.Model);
base.CommitChanges();
}
public override void RevertChanges() {
var cop=CurrentObject.Model as OwnedObjects.Interfaces.ICopyable;
if (cop!=null)
cop.Copy(Backup);
else
CurrentObject.Model=Backup;

base.RevertChanges();
}

protected override void EnterEditState(IWrapperViewModel parameter) {
base.EnterEditState(parameter);
// The clone is taken after the base has entered edit state, so Backup holds the model as it was
// when editing began.
Backup = ListHelpers.Clone(parameter.Model);
}

protected override bool CanExecuteOverride(IWrapperViewModel parameter) {
if (parameter==null)
return false;
if (AlreadyInEditMode(parameter))
return false;
var mod = parameter.Model as IStoredModelObject;
// When CreateCopy is true, any stored model qualifies. When it is false, only a non-official model
// qualifies, because IsOfficial must equal false. A model that is not IStoredModelObject never
// qualifies.
return (mod!=null && (CreateCopy || mod.IsOfficial==CreateCopy));
}

public override void RevertState() {
Backup=null;
base.RevertState();
}


}
}
