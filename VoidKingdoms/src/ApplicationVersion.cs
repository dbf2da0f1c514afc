/*
 * Exposes the assembly's informational version with a "v" prefix and anything after "+" cut off,
 * so 1.2.0+abc reads v1.2.0.
 */
using System.Reflection;

namespace VoidKingdoms
{
    public static class ApplicationVersion
    {
        public static string String => "v" + typeof(ApplicationVersion)
            .Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            .InformationalVersion
            .Split('+')[0];
    }
}
