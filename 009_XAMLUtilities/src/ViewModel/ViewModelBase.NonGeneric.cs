/*
 * Closes ViewModelBase over object for both model and owner, and forwards both constructors.
 */
namespace XAMLUtilities.ViewModel
{
    public class ViewModelBase : ViewModelBase<object, object>
    {
        public ViewModelBase()
        {
        }

        public ViewModelBase(object model) : base(model)
        {
        }
    }
}
