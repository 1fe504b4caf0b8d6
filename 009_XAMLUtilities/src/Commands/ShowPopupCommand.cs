/*
 * Opens a modal popup for the parameter. A PopupView is used as it is, and anything else is
 * wrapped in a new PopupView. OnComplete is handed to PopupWindow.ShowDialog and receives the
 * dialog's nullable result.
 */
using System;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.NotificationProperties.Interfaces;
using XAMLUtilities.ViewModel;

namespace XAMLUtilities.Commands {
public class ShowPopupCommand:CommandBase<Object> {
public static PropertyUpdatePropertyData OnCompleteProperty = PropertyUpdateData.GetPropertyUpdateData(typeof(ShowPopupCommand),"OnComplete");

private Action<bool?> _OnComplete;
public Action<bool?> OnComplete {
get { return OnCompleteProperty.GetPropertyValue<Action<bool?>>(this,ref _OnComplete); }
set { OnCompleteProperty.UpdatePropertyValue<Action<bool?>>(this,ref _OnComplete, value); }
}

public ShowPopupCommand() {
}

protected override void ExecuteOverride(Object parameter) {
var m=parameter as PopupView;
if (m==null)
m=new PopupView(parameter);
Controls.PopupWindow.ShowDialog(m,OnComplete);
}
}
}
