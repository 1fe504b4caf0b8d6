/*
 * Declares the flag holder TransactionParameter and two abstract shortcuts over
 * TransactionCommand<TParameter,TOwner>. One shortcut fixes the owner type to object. The other
 * fixes both types to object and holds the save and cancel icon keys.
 */
using System;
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
public class TransactionParameter {
public bool EndTransaction {get;set;}
public bool ShowPrompt {get;set;}
public bool Save {get;set;}
}

public abstract class TransactionCommand<TParameterType>:TransactionCommand<TParameterType,object> 
			where TParameterType:class {

}
public abstract class TransactionCommand:TransactionCommand<Object,Object> {
/// <summary>
/// Both keys are built on the same type and are told apart by their ids, 0 and 1.
/// </summary>
public static ResourceKey SaveIconKey = new ComponentResourceKey(typeof(TransactionCommand),0);
public static ResourceKey CancelIconKey = new ComponentResourceKey(typeof(TransactionCommand),1);
}
}
