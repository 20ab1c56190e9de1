using System;

namespace DevelToolsNamespace
{
    /// <summary>
    /// Debug-build trace output used under #if DEBUG.
    /// </summary>
    static class CommonDebug
    {
        public static void DebugString(string str)
        {
            System.Diagnostics.Debug.WriteLine(str);
        }
    }
}
