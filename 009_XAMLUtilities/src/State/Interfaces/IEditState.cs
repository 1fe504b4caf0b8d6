namespace XAMLUtilities.State.Interfaces
{
    /// <summary>
    /// Marks a state that edits a model; the edit command is available only while the host's current
    /// state is one of these.
    /// </summary>
    public interface IEditState
    {
    }
}
