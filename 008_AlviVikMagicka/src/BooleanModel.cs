namespace AlviVik.Magicka
{
	/// <summary>
	/// Common base of the boolean value models; the subclasses declare Value and ValueChanged.
	/// </summary>
	public abstract class BooleanModel
	{
	}
}
