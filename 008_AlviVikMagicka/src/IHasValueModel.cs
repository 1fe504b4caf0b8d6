/*
 * Declares a settable typed value model for objects that hold one.
 */
namespace AlviVik.Magicka
{
    public interface IHasValueModel<T>
    {
        IValueModel<T> Model { get; set; }
    }

}
