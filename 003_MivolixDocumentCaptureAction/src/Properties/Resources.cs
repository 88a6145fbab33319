using System;

namespace PicasaAction.Properties
{
    /// <summary>
    /// Stand-in for the plug-in's hidden resource texts, read as methods: it holds no strings and
    /// returns String.Empty.
    /// </summary>
    internal static class Resources
    {
        internal static string Failed()
        {
            return String.Empty;
        }
    }
}
