namespace AlviVik.Magicka
{
    /// <summary>
    /// A value of T at one end, joined to a model of U at the other.
    /// </summary>
    public interface IValueChannel<T, U> : IValueModel<T>, IHasValueModel<U>
    {
    }
}
