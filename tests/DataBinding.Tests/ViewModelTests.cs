/*
 * Exercises the view-model helpers: ViewModelBase detaching from and attaching to its model as the
 * model changes, factories that choose a view model from an attribute on the context or on the
 * model's type, and CommandView's CanExecute following its command and parameter. TextView logs
 * each detach and attach, WrapAnyAttribute wraps any model in a ViewModelBase<object>, and Toggle
 * allows execution only while On and given a non-null parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DataBinding;
using DataBinding.ViewModelFactories;
using Xunit;

public class TextView : ViewModelBase<string>
{
    public List<string> Log = new List<string>();
    public TextView(string model) : base(model) { }
    protected override void DetachFromModel(string oldValue) { Log.Add("-" + oldValue); }
    protected override void AttachToModel() { Log.Add("+" + Model); }
}

public class WrapAnyAttribute : ViewModelAttribute
{
    public override object CreateViewModel(object model, IViewModelOwnershipContext context) => new ViewModelBase<object>(model);
    public override bool IsViewModel(object model, IViewModelOwnershipContext context) => model is ViewModelBase<object>;
}

[WrapAny] public class Note { }
[WrapAny] public class NoteContext : ViewModelBase<object> { }

public class Toggle : ICommand
{
    public bool On;
    public event EventHandler CanExecuteChanged;
    public bool CanExecute(object parameter) => On && parameter != null;
    public void Execute(object parameter) { }
    public void Flip() { On = !On; CanExecuteChanged(this, EventArgs.Empty); }
}

public class ViewModelTests
{
    [Fact]
    public void ViewModelBaseSwapsItsModelAndOwnsTheViewModelsItIsGiven()
    {
        var v = new TextView("a");
        ((IWrapperViewModel)v).Model = "b";
        // The constructor attaches "a"; swapping the model detaches the old one, which is passed
        // in, and then attaches "b".
        Assert.Equal(new[] { "+a", "-a", "+b" }, v.Log);
        Assert.True(v.CanWrapModel("c"));
        // Only models of the view model's own type argument, string here, can be wrapped.
        Assert.False(v.CanWrapModel(3));
        var child = new TextView("c");
        v.AssignOwnership(child);
        Assert.Same(v, child.Owner);
    }

    [Fact]
    public void FactoriesTakeTheContextsAttributeThenTheModelsOrTheViewModelType()
    {
        var f = new DefaultViewModelFactory();
        var note = new Note();
        var vm = (ViewModelBase<object>)f.CreateViewModel(note, null);
        Assert.Same(note, vm.Model);
        Assert.True(f.IsViewModel(vm, new NoteContext()));
        // A string has no attribute and there is no context, so no view model is made; the
        // NoteContext's attribute then wraps it anyway.
        Assert.Null(f.CreateViewModel("plain", null));
        Assert.NotNull(f.CreateViewModel("plain", new NoteContext()));
        // The type factory builds the named view model type around the given model.
        Assert.Equal("s", ((ViewModelBase<string>)new ViewModelTypeFactory<ViewModelBase<string>>().CreateViewModel("s", null)).Model);
    }

    [Fact]
    public void CommandViewCanExecuteFollowsTheCommandAndTheParameter()
    {
        var cmd = new Toggle();
        var view = new CommandView(cmd) { Parameter = 1 };
        Assert.False(view.CanExecute);
        cmd.Flip();
        Assert.True(view.CanExecute);
        view.Parameter = null;
        Assert.False(view.CanExecute);
        // Replacing the command through Model makes CanExecute follow the new command once the
        // parameter is non-null again.
        view.Model = new Toggle { On = true };
        view.Parameter = 2;
        Assert.True(view.CanExecute);
    }
}
