namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks the method that runs when the module loads; net48 lacks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal class ModuleInitializerAttribute : Attribute
    {
    }
}
