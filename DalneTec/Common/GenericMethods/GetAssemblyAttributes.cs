/*
 * Reads attribute T from the entry assembly and passes it to the selector, which receives null
 * when T is absent.
 */
using System.Reflection;

namespace DalneTec.Common.GenericMethods;

public static class GetAssemblyAttributes
{
    public static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
    {
        var attribute = (T)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(T));
        return value(attribute);
    }
}
