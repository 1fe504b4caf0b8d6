/*
 * Declares a typed value model that raises ValueChanged with the old and new values.
 */
namespace AlviVik.Magicka
{
    public delegate void ValueChangedEvent<T>(T oldValue, T newValue);

    public interface IValueModel<T>
    {
        T Value { get; set; }

        event ValueChangedEvent<T> ValueChanged;
    }
}
