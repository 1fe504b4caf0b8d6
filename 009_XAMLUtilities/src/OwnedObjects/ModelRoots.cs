/*
 * Holds one instance per model root type, created and registered with ModelRoots on first use.
 */
namespace XAMLUtilities.OwnedObjects
{
    public static class ModelRoots<TModelRootType> where TModelRootType : ModelRoot, new()
    {
        static readonly TModelRootType instance;
        static ModelRoots()
        {
            instance = new TModelRootType();
            ModelRoots.modelRoots.Add(typeof(TModelRootType), instance);
        }
        public static TModelRootType Instance { get { return instance; } }

        /// <summary>
        /// Calling it only forces the static constructor to run.
        /// </summary>
        public static void EnsureInstance() { }
    }

}
