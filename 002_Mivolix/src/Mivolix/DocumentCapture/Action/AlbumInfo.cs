/*
 * Holds the name and id of one album, as built by FacebookActionImpl.GetAlbums. The parameterless
 * constructor sets both to empty strings, and the other stores its arguments as given, including
 * null.
 */
using System;

namespace Mivolix.DocumentCapture.Action
{
    public class AlbumInfo
    {
        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        private string m_Id;

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public AlbumInfo()
        {
            Name = Id = String.Empty;
        }
        public AlbumInfo(string name,string id) 
        {
            Name = name;
            Id = id;
        }
    }
}
