using System;

namespace DevelToolsNamespace
{
    /// <summary>
    /// Debug-build trace output used under #if DEBUG (no file of the first commit holds it).
    /// </summary>
    static class CommonDebug
    {
        public static void DebugString(string str)
        {
            System.Diagnostics.Debug.WriteLine(str);
        }
    }
}
