/*
 * Callback signature that receives a package's maintenance options along with an integer user
 * handle.
 */
namespace Solid.Patcher
{
    public delegate void MaintenanceHandler(string packageName, int userHandle, PatcherMaintenanceOptionsParam maintenanceOptionsParam);
}
