/*
 * Uploads queued files to a Facebook photo album over HTTP and stores its own settings as XML.
 * DoAction first checks the saved access token by asking the server for the user id. If that
 * fails, it signs in on a separate STA thread through AuthenticationForm. It then works out the
 * target album with CreateTargetAlbum and posts each file as a multipart request, reporting
 * progress after each one. AccessToken, AlbumId, AlbumName, the file list and the cancel flag are
 * shared across these steps. The network helpers swallow errors and return empty strings or
 * arrays, and WriteXml and ReadXml save and restore the settings, with the token encrypted through
 * EncryptUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivolix.Action;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.ComponentModel;
using LitJson;
using System.Threading;
using System.Windows.Forms;
using System.Windows;
using FacebookAction;
using FacebookAction.Properties;


namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// XmlSerializer wraps the output of WriteXml in a root element with this name.
    /// </summary>
    [XmlRootAttribute("FacebookAction")]

    public class FacebookActionImpl : IAction ,IXmlSerializable
    {
        private string m_AccessToken;

        public string AccessToken
        {
            get { return m_AccessToken; }
            set { m_AccessToken = value; }
        }
        private string m_Folder;

        public string Folder
        {
            get { return m_Folder; }
            set { m_Folder = value; }
        }
        /// <summary>
        /// Set by Cancel, cleared at the start of DoAction, and checked before each file is
        /// uploaded.
        /// </summary>
        private bool m_bCancel;
        /// <summary>
        /// Filled by AddFile. Nothing here empties it, so a later DoAction on the same instance
        /// uploads the same files again.
        /// </summary>
        private List<Mivolix.Action.IFileInfo> m_FileList = new List<Mivolix.Action.IFileInfo>();

        /// <summary>
        /// Each new instance gets a fresh Id. Name and Folder stay null, and WriteXml writes them
        /// as empty elements.
        /// </summary>
        public FacebookActionImpl()
        {
            Id = Guid.NewGuid();            
            AlbumId = string.Empty;
            AlbumName = string.Empty;
            AccessToken = string.Empty;
        }

     

        /// <summary>
        /// Copies the Id as well, so the copy and the source share one identity. Folder and the
        /// queued files are not copied.
        /// </summary>
        public FacebookActionImpl (FacebookActionImpl action)
        {
            Name = action.Name;
            Id = action.Id;
            AccessToken = action.AccessToken;
            AlbumName = action.AlbumName;
            AlbumId = action.AlbumId;
        }
        /// <summary>
        /// Sets the method, keeps the connection alive, turns off chunking and skips the Expect:
        /// 100-continue handshake.
        /// </summary>
        public static HttpWebRequest MakeRequest(string method,string accessToken, string url)
        {            
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.KeepAlive = true;
            req.SendChunked = false;
            req.ServicePoint.Expect100Continue = false;
          
            return req;
        }
        /// <summary>
        /// The request body is the header text, then the raw file bytes, then a closing boundary
        /// line. Because write buffering is off, ContentLength must equal the exact byte count: a
        /// 300-byte header, a 10,000-byte file and a 40-byte trailer give 10,340. The boundary ends
        /// in the current tick count. The buffer holds at most 4096 bytes, and an empty file gets a
        /// zero-length buffer whose first Read returns 0. Opening the response finishes the
        /// request. An HTTP error status makes GetResponse throw, and DoAction turns that into an
        /// ActionException.
        /// </summary>
        private void Upload(string fileName)
        {
            string boundary = StringTable.aa(2041195656) + DateTime.Now.Ticks.ToString(StringTable.aa(2041195754));

            HttpWebRequest uploadRequest = GetUploadRequest(boundary);
            string beforeData = GetBeforeData(fileName, boundary);
            byte[] delimiterBytes = System.Text.Encoding.UTF8.GetBytes(beforeData);
            byte[] trailerLine = System.Text.Encoding.UTF8.GetBytes(StringTable.aa(2041195730) + boundary + StringTable.aa(2041195741));
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                long dataLen = fileStream.Length;
                long totalLen = delimiterBytes.Length + dataLen + trailerLine.Length;
                uploadRequest.ContentLength = totalLen;
                uploadRequest.AllowWriteStreamBuffering = false;
                using (Stream outputStream = uploadRequest.GetRequestStream())
                {
                    outputStream.Write(delimiterBytes, 0, delimiterBytes.Length);

                    byte[] tempBuffer = new byte[Math.Min(4096, (int)dataLen)];
                    int readBytesCount = 0;
                    int accumulatingBytesCount = 0;
                    fileStream.Seek(0, SeekOrigin.Begin);
                    while ((readBytesCount = fileStream.Read(tempBuffer, 0, tempBuffer.Length)) != 0)
                    {
                        outputStream.Write(tempBuffer, 0, readBytesCount);
                        accumulatingBytesCount += readBytesCount;
                    }
                    outputStream.Write(trailerLine, 0, trailerLine.Length);
                }
            }

            using (HttpWebResponse webResponse = uploadRequest.GetResponse() as HttpWebResponse)
            {
            }
        }

        /// <summary>
        /// The first format call adds the form field carrying the URI-escaped token. The second
        /// adds the headers for the file part, using only the file name without its directory.
        /// </summary>
        private string GetBeforeData(string fileName, string boundary)
        {
            var builder = new StringBuilder();

            builder.AppendFormat(StringTable.aa(2041195720), boundary, StringTable.aa(2041195397),Uri.EscapeUriString( AccessToken));
            builder.AppendFormat(StringTable.aa(2041195785), boundary, StringTable.aa(2041195944) , Path.GetFileName(fileName ),StringTable.aa(2041195925));

            return builder.ToString();
        }

        /// <summary>
        /// Without an AlbumId, the request goes to one fixed address. Otherwise the address is
        /// built around the id. The connection is closed after each upload.
        /// </summary>
        private HttpWebRequest GetUploadRequest(string boundary)
        {
            HttpWebRequest uploadRequest = null;
            if (String.IsNullOrEmpty(AlbumId))
            {
                uploadRequest = (HttpWebRequest)WebRequest.Create(StringTable.aa(2041196020));
            }
            else
            {
                uploadRequest = (HttpWebRequest)WebRequest.Create(StringTable.aa(2041195999) + AlbumId + StringTable.aa(2041192993));
            }
            uploadRequest.ServicePoint.Expect100Continue = false;
            uploadRequest.Method = StringTable.aa(2041193007);
            uploadRequest.ContentType = StringTable.aa(2041192986) + boundary;
            uploadRequest.KeepAlive = false;
            return uploadRequest;
        }

        /// <summary>
        /// Posts the URL-escaped album name as form data and returns the response's JSON field
        /// named by StringTable.aa(2041193100). Any failure returns an empty string.
        /// CreateTargetAlbum then leaves AlbumId empty, and uploads use the address that has no
        /// album id.
        /// </summary>
        private string createAlbum(string albumName)
        {
            string url = StringTable.aa(2041193087) + AccessToken;
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            string albumid = String.Empty;

            try
            {
                req.Method = StringTable.aa(2041193007);
                req.SendChunked = false;
                req.ServicePoint.Expect100Continue = false;
                req.ContentType = StringTable.aa(2041193144);

                string param = StringTable.aa(2041193088) + Uri.EscapeDataString( albumName);
                
                byte[] paramByte = System.Text.Encoding.UTF8.GetBytes(param);

                
                req.ContentLength = paramByte.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(paramByte, 0, paramByte.Length);
                    reqStream.Close();

                    using (StreamReader inst = new StreamReader(req.GetResponse().GetResponseStream()))
                    {

                        JsonData albums = LitJson.JsonMapper.ToObject(inst.ReadToEnd());
                        albumid = (string)albums[StringTable.aa(2041193100)];
                    }
                }
            }
            catch { }
            return albumid;
        }

        /// <summary>
        /// Returns the id field of the user-info response. Any failure, including an HTTP error for
        /// a token the server rejects, returns an empty string, which CanLogin treats as not signed
        /// in.
        /// </summary>
        private string getLoggedInUserId()
        {
            string url = StringTable.aa(2041193205) + AccessToken;
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            string id = string.Empty;
            try
            {
                req.Method = StringTable.aa(2041193159);
                req.SendChunked = false;
                req.ServicePoint.Expect100Continue = false;

                using (StreamReader inst = new StreamReader(req.GetResponse().GetResponseStream()))
                {

                    JsonData json = JsonMapper.ToObject(inst.ReadToEnd());
                    id= (string)json[StringTable.aa(2041193100)] ;
                    
                }
            }
            catch { }
            return id;
        }

        /// <summary>
        /// Expects the response's first member to be an array of objects, each with a name field
        /// and an id field. Any other shape gives an empty array. If an entry fails partway
        /// through, the albums read so far are still returned.
        /// </summary>
        public AlbumInfo[] GetAlbums()
        {
            string url = StringTable.aa(2041193087) + AccessToken;
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            List<AlbumInfo> results = new List<AlbumInfo>();
            try
            {
                req.Method = StringTable.aa(2041193159);
                req.SendChunked = false;
                req.ServicePoint.Expect100Continue = false;

                using (StreamReader inst = new StreamReader(req.GetResponse().GetResponseStream()))
                {

                    JsonData albums = JsonMapper.ToObject(inst.ReadToEnd());
                    if (albums[0].IsArray)
                    {
                        for (int i = 0; i < albums[0].Count; i++)
                        {                            
                            string name = (string)albums[0][i][StringTable.aa(2041193265)];
                            string albumid = (string)albums[0][i][StringTable.aa(2041193100)];
                            results.Add(new AlbumInfo(name, albumid));
                        }
                    }
                }
            }
            catch { }
            return results.ToArray();
        }



        #region IAction メンバ

        /// <summary>
        /// Makes a network call each time and is true only when the token is non-empty and the
        /// server returns a non-empty user id.
        /// </summary>
        public bool CanLogin()
        {                        
                try
                {                    
                    if (String.IsNullOrEmpty(this.AccessToken))
                    {
                        return false;
                    }

                    if (String.IsNullOrEmpty(getLoggedInUserId()))
                    {
                        return false;
                    }

                    return true;
                }
                catch { }
            return false;
        }

        /// <summary>
        /// Shows the sign-in dialog over the given window and returns the token, or an empty string
        /// if the dialog is cancelled. The token is not stored in AccessToken, so the caller must
        /// assign it.
        /// </summary>
        public string ShowAuthenticationDialog(System.Windows.Forms.IWin32Window window)
        {
            using (AuthenticationForm form = new AuthenticationForm())
            {
                if (form.ShowDialog(window) == DialogResult.OK)
                {
                    return form.AccessToken;
                }
            }
            return string.Empty;
        }        

        public void AddFile(Mivolix.Action.IFileInfo fileInfo)
        {
            m_FileList.Add(fileInfo);
        }

        /// <summary>
        /// Takes effect only between files, so an upload already running completes. It always
        /// returns true.
        /// </summary>
        public bool Cancel()
        {
            m_bCancel = true;
            return true;
        }

        /// <summary>
        /// Runs on the worker thread started by DoAction. It swallows every exception, including
        /// the cancel thrown by Login, so DoAction's second CanLogin decides the outcome.
        /// </summary>
        [STAThreadAttribute]
        private void LoginAction(Object obj)
        {
            try
            {
                FacebookActionImpl action = (FacebookActionImpl)obj;
                action.Login();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Any exception, including an ActionException thrown inside this method, is rethrown as a
        /// new ActionException that keeps only the message.
        /// </summary>
        public void DoAction()
        {
            m_bCancel = false;

            try
            {
                //Login
                if (!CanLogin())
                {
                    try
                    {
                        // The WebBrowser in the dialog needs a single-threaded apartment, so the
                        // sign-in runs on its own STA thread. Join blocks the caller until the
                        // dialog closes.
                        Thread th = new Thread(new ParameterizedThreadStart(LoginAction));
                        th.SetApartmentState(ApartmentState.STA);
                        th.Start(this);
                        th.Join();
                    }
                    catch
                    {
                    }
                    // The login thread swallows a cancelled or failed sign-in, so the token is
                    // checked again before anything is sent.
                    if (!CanLogin())
                    {
                        throw new Mivolix.Action.ActionException(Resources.canceled());
                    }
                }
 
                // The album is resolved once, before the loop, so every file in this run goes to
                // the same album.
                CreateTargetAlbum();

                int index = 0;

                foreach (Mivolix.Action.IFileInfo info in m_FileList)
                {
                    if (m_bCancel) break;

                    Upload(info.FileName);

                    if (ProgressChanged != null)
                    {
                        // The value is the percentage completed with this file. With 4 files it
                        // reports 25, 50, 75 and 100.
                        ProgressChanged.Invoke(this, new ProgressChangedEventArgs(100 * (index + 1) / m_FileList.Count, null));
                    }
                    index++;
                    // Waits 50 ms between uploads.
                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                throw new Mivolix.Action.ActionException(ex.Message);
            }
        }

        /// <summary>
        /// If the stored AlbumId is not on the server and AlbumName is empty, AlbumId is kept
        /// unchanged. If both are empty, nothing changes and uploads use the address without an
        /// album id. Because GetAlbums returns an empty array on any error, a stored id that is
        /// valid can also go unmatched here. When a name is set, it is then looked up again or
        /// created.
        /// </summary>
        private void CreateTargetAlbum()
        {
            AlbumInfo[] albums = GetAlbums();

            //check have id
            if (!string.IsNullOrEmpty(AlbumId))
            {
                foreach (AlbumInfo info in albums)
                {
                    if (info.Id == AlbumId)
                    {
                        return;
                    }
                }
            }

            //have name create or find
            if (!string.IsNullOrEmpty(AlbumName))
            {
                // The stored id is gone from the server, so it is found again by name.
                AlbumId = string.Empty;

                foreach (AlbumInfo info in albums)
                {
                    if (info.Name == AlbumName)
                    {
                        AlbumId = info.Id;
                        break;
                    }
                }


                if (string.IsNullOrEmpty(AlbumId))
                {
                    AlbumId = createAlbum(AlbumName);
                }
            }
        }

        /// <summary>
        /// Throws ActionException unless the dialog returns OK. On OK it stores the form's token,
        /// which may be null if the expected query entry was missing.
        /// </summary>
        private void Login()
        {
            using (AuthenticationForm form = new AuthenticationForm())
            {
                form.TopMost = true;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    //login error
                    throw new Mivolix.Action.ActionException(Resources.canceled());
                }
                AccessToken = form.AccessToken;
            }
        }

        public Guid Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        private Guid m_id;

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        string m_name;

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Creates or overwrites the file. XmlSerializer calls WriteXml, and ActionFactory.Create
        /// reads the file back.
        /// </summary>
        public void Save(string fileName)
        {
            XmlSerializer xs = new XmlSerializer(typeof(FacebookActionImpl));            
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                xs.Serialize(sw, this);
            }
        }


        /// <summary>
        /// This action takes no parameters, and every call throws.
        /// </summary>
        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built from the same string as the id in ActionFactory, so saved files of this action are
        /// accepted by that factory.
        /// </summary>
        public Guid TypeId
        {
            get { return new Guid(StringTable.aa(2041195608)); }
        }

        #endregion

        #region IXmlSerializable メンバ

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Elements are matched by name, so their order in the file does not matter. The version
        /// element is skipped; nothing is checked against it.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            Version currentVersion = new Version(StringTable.aa(2041193358));


            Dictionary<string, XmlElementFoundEventHandler> table = new Dictionary<string, XmlElementFoundEventHandler>();
            {
                table.Add(StringTable.aa(2041193464), () => { reader.Skip(); }); //version
                table.Add(StringTable.aa(2041193446), () => { Name = reader.ReadElementContentAsString(); });
                // Guid.Parse throws FormatException for an id element that is not a valid GUID.
                table.Add(StringTable.aa(2041193425), () => { Id = Guid.Parse(reader.ReadElementContentAsString()); });
                table.Add(StringTable.aa(2041193434), () => { AlbumId = (reader.ReadElementContentAsString()); });
                table.Add(StringTable.aa(2041193416), () => { AlbumName = (reader.ReadElementContentAsString()); });
                // The token is decrypted with the same fixed password that WriteXml uses to
                // encrypt it.
                table.Add(StringTable.aa(2041192504), () => { AccessToken = EncryptUtility.DecryptString(reader.ReadElementContentAsString(), StringTable.aa(2041195685)); });
                table.Add(StringTable.aa(2041192490), () => { Folder = reader.ReadElementContentAsString(); });
                
            }
            // Reads up to and including the end tag of the root element given here, calling the
            // handler for each matching child element and skipping the others.
            SerializationUtility.ParseTree(reader, table,StringTable.aa(2041192471));
        }

        /// <summary>
        /// A null writer writes nothing.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }


            writer.WriteElementString(StringTable.aa(2041193464), StringTable.aa(2041193358));
            writer.WriteElementString(StringTable.aa(2041193446), Name);
            writer.WriteElementString(StringTable.aa(2041193425), Id.ToString(StringTable.aa(2041192458)));
            // The token is written encrypted unless it is empty. A null for any other field here
            // writes an empty element.
            EncryptUtility.WriteEncodeTextToXml(writer, StringTable.aa(2041192504), AccessToken, StringTable.aa(2041195685));
            writer.WriteElementString(StringTable.aa(2041193416), AlbumName);
            writer.WriteElementString(StringTable.aa(2041193434), AlbumId);
            writer.WriteElementString(StringTable.aa(2041192490), Folder);
        }

        #endregion

        /// <summary>
        /// Only the token is cleared. The next DoAction fails CanLogin and so opens the sign-in
        /// dialog.
        /// </summary>
        public void Logout()
        {
            AccessToken = String.Empty;
        }

        public string AlbumName
        {
            get { return m_AlbumName; }
            set { m_AlbumName = value; }
        }
        private string m_AlbumName;

        /// <summary>
        /// May be replaced by CreateTargetAlbum during DoAction, either with the id of an album
        /// found by name or with the id of a new album.
        /// </summary>
        public string AlbumId
        {
            get { return m_AlbumId; }
            set { m_AlbumId = value; }
        }
        private string m_AlbumId;
    }
}
