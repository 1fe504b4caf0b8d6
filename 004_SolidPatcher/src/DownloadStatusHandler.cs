/*
 * Callback signature that receives a named download's status snapshot along with an integer user
 * handle.
 */
namespace Solid.Patcher
{
    public delegate void DownloadStatusHandler(string name, int userHandle, DownloadStatus downloadStatus);
}
