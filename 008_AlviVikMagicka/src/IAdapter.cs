/*
 * Extends the typed value model with a settable Model of a second type.
 */
namespace AlviVik.Magicka
{
    public interface IAdapter<T, U> : IValueModel<T>
    {
        U Model { get; set; }
    }
}
