/*
 * Callback signature that receives a package list status record along with an integer user handle.
 */
namespace Solid.Patcher
{
    public delegate void PackageListStatusHandler(int userHandle, PatcherPackageListStatusParam packageListStatusParam);
}
