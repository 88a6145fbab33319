using System;

/// <summary>
/// Stand-in for the plug-in's hidden string table: it holds no strings and returns String.Empty
/// for every id, so whatever needs one of these strings (addresses, keys, element names, the type
/// id) stops there. PicasaAction links this file for its copy of EncryptUtility.
/// </summary>
internal static partial class StringTable
{
    internal static string aa(int id)
    {
        return String.Empty;
    }
}
