/*
 * Lets an object supply the binding for a path, given the previous binding.
 */
using System.Windows.Data; 

namespace XAMLUtilities.Extensions.Interfaces
{
    public interface ICustomizeBindings
    {
        BindingBase GetBinding(string path, BindingBase lastBinding);
    }
}
