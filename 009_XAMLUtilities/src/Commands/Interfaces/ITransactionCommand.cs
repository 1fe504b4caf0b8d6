/*
 * Named command that wraps another ActionCommand and exposes a CreateCopy flag.
 */
namespace XAMLUtilities.Commands.Interfaces
{
    public interface ITransactionCommand : INamedCommand
    {
        INamedCommand ActionCommand { get; set; }
        bool CreateCopy { get; }
    }
}
