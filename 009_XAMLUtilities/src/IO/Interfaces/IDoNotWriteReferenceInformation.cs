namespace XAMLUtilities.IO.Interfaces
{
    /// <summary>
    /// Marks an object that references write by id alone, without the referenced object's data.
    /// </summary>
    public interface IDoNotWriteReferenceInformation
    {
    }
}
