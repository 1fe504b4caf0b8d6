/*
 * Classifies a package as required or optional; zero is reserved for Invalid.
 */
namespace Solid.Patcher
{
    public enum PatcherPackageDescriptorTypes : int
    {
        Invalid = 0,
        Required,
        Optional
    }
}
