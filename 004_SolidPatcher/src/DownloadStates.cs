/*
 * Lists the stages a download can report; Invalid is zero, so an unset value reads as Invalid.
 */
namespace Solid.Patcher
{
    public enum DownloadStates : int
    {
        Invalid = 0,
        Initialize,
        Prepare,
        Download,
        Complete,
        Failed,
        Abort
    }
}
