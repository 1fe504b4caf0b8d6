/*
 * An edit view model that exposes a reset command for its model. When the view model is attached,
 * the command's owner is set to that model, so the reset acts on it.
 */
using System.ComponentModel;
using System.Windows.Controls;
using XAMLUtilities.Commands;
using XAMLUtilities.OwnedObjects;
using XAMLUtilities.OwnedObjects.Interfaces;
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.Editing
{
public class ValueResetView : EditableViewModel
{
	private CommandView resetCommand;
	
	public ValueResetView (INotifyPropertyChanged model) 
		: base (model)
	{
	}
	
	public CommandView ResetCommand
	{
		get
		{
			// Built on first use with ConfirmReset off. AttachToModel reads this property, so
			// attaching also creates the command.
			if (resetCommand == null)
			{
				resetCommand = new CommandView (new ResetCommand{ConfirmReset = false});
			}
			
			return resetCommand;
		}
	}
	
	protected override void AttachToModel ()
	{
		base.AttachToModel();
		
		((IOwnedObject)ResetCommand.Model).Owner = Model;
	}
}
}
