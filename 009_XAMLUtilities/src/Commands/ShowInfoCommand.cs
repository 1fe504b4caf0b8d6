/*
 * Makes its InfoView owner the CurrentState of the nearest IHaveState owner, if there is one, and
 * then asks the InfoView to show the parameter.
 */
using System;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.ResourceKeys;
using XAMLUtilities.State;
using XAMLUtilities.State.Interfaces;
using XAMLUtilities.ViewModel;
using StandardIconKeys=XAMLUtilities.ResourceKeys.StandardIconKeys;

namespace XAMLUtilities.Commands {
public class ShowInfoCommand:CommandBase<Object,InfoView> {

protected override void ExecuteOverride(Object parameter) {
var o=this.GetOwner<IHaveState>();
if (o!=null)
o.CurrentState=Owner;
Owner.ShowObject(parameter);
}
}
}
