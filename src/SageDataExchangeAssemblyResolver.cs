/*
 * Subscribes Module1.ResolveAssembly to the current AppDomain's AssemblyResolve event, which the
 * runtime raises when normal assembly loading fails.
 */
namespace DataExchangeLib.Internal
{
    /// <summary>Registers the resolver of adapter assemblies.</summary>
    internal static class SageDataExchangeAssemblyResolver
    {
        internal static void ResolveAssemblies()
        {
            // Each call adds another subscription, so calling this twice runs the handler twice
            // for each failed load.
            System.AppDomain.CurrentDomain.AssemblyResolve += Module1.ResolveAssembly;
        }
    }
}
