/*
 * Holds the static methods found in loaded assemblies, grouped by the entry point each one serves.
 */
using System.Collections.Generic;
using System.Reflection;

internal class LoaderData
{
    public static readonly List<MethodInfo> InitMethods = new List<MethodInfo>();
    public static readonly List<MethodInfo> TickMethods = new List<MethodInfo>();
    public static readonly List<MethodInfo> KeyboardMethods = new List<MethodInfo>();
}
