namespace PicasaActionUI.Properties
{
    /// <summary>
    /// The texts of the Google Photos settings UI, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("PicasaActionUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string String_DefaultAlbum
        {
            get { return ResourceManager.GetString("String_DefaultAlbum"); }
        }

        internal static string String_OriginalSize
        {
            get { return ResourceManager.GetString("String_OriginalSize"); }
        }

        internal static string String_Pixel2048
        {
            get { return ResourceManager.GetString("String_Pixel2048"); }
        }

        internal static string String_Pixel1600
        {
            get { return ResourceManager.GetString("String_Pixel1600"); }
        }

        internal static string String_Pixel1024
        {
            get { return ResourceManager.GetString("String_Pixel1024"); }
        }

        internal static string String_Pixel800
        {
            get { return ResourceManager.GetString("String_Pixel800"); }
        }

        internal static string String_LoginFailed
        {
            get { return ResourceManager.GetString("String_LoginFailed"); }
        }

        internal static string String_AppName
        {
            get { return ResourceManager.GetString("String_AppName"); }
        }

        internal static string MESSAGE_ERROR_INSUFFICIENT_SCOPE
        {
            get { return ResourceManager.GetString("MESSAGE_ERROR_INSUFFICIENT_SCOPE"); }
        }
    }
}
