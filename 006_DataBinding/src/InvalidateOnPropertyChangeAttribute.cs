/*
 * Makes any PropertyChanged raised by the stored value invalidate the declaring property on the
 * data source. Changes inside the value then surface as changes of the property that holds it.
 */
using System.ComponentModel;

namespace DataBinding
{
    public class InvalidateOnPropertyChangeAttribute : AttachToPropertyAttribute
    {
        protected override void Attach(object owner, IDataSource dataSource, object newValue)
        {
            INotifyPropertyChanged iNotify = newValue as INotifyPropertyChanged;
            iNotify.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
                {
                    dataSource.InvalidateProperty(this.DeclaringProperty.Name);
                };
        }

        protected override void Detach(object owner, IDataSource dataSource, object oldValue)
        {
        }
    }
}
