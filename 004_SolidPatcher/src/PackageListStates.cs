/*
 * Lists the states a package list can report; zero is Invalid, so unset values read as Invalid.
 */
namespace Solid.Patcher
{
    public enum PackageListStates : int
    {
        Invalid = 0,
        Initializing,
        Updating,
        UpdateComplete,
        Failure
    }
}
