// Stand-in for the string table that the code's string hiding left behind. Hidden strings are not
// decoded: each id only names itself, so registry names are placeholders and the activation client
// can't name its SOAP operation.
using System.Reflection;

namespace StringTable
{
    internal static class LicenseSettings
    {
        internal static string GetAssemblyPath(Assembly assembly)
        {
            return assembly.Location;
        }

        internal static string GetString(int id)
        {
            return "s" + id;
        }

        internal static string soB8ZMlHO(int id)
        {
            return GetString(id);
        }
    }
}
