namespace AlviVik.Magicka
{
    /// <summary>
    /// Marks a class whose properties PropertyAdapter can follow: for a property P it raises a
    /// "PChanged" event of type ValueChangedEvent&lt;T&gt;.
    /// </summary>
    public interface IPropertiedAdaptable
    {
    }
}
