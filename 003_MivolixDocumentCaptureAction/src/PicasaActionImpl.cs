/*
 * Uploads image files to an online photo album service with OAuth tokens, and stores the action's
 * settings as XML. DoAction checks the stored token through CanLogin, and if it fails, runs the
 * browser sign-in on an STA thread that waits for AuthenticateEvent or Cancel. It then settles
 * AlbumId through FindOrCreateAlbum, shrinks each queued file into a per-process temp folder when
 * needed, and uploads it with retries while raising ProgressChanged. PageToken is state shared
 * between GetAllAlbum, which sets it, and the paging loop in GetAlbumList, which reads it. Token
 * fields pass through EncryptUtility in WriteXml and ReadXml, and they are dropped after loading
 * if the stored scopes lack any required one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using Mivolix.Action;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using LitJson;

namespace Mivolix.DocumentCapture.Action
{
	/// <summary>
	/// Holds one upload action's settings, tokens and queued files. The copy constructor copies the
	/// persisted settings, while the file queue and cancel flag start fresh in the new instance.
	/// </summary>
	[XmlRoot("PicasaAction")]
	public class PicasaActionImpl : IAction, IXmlSerializable
	{
		#region Properity

		/// <summary>
		/// Bounding-box choice read by ResizeBeforeUpload, GetSizeBeforeUpload and
		/// IsNecessaryResizeBeforeUpload; the default constructor sets Size_2048.
		/// </summary>
		ImageSize imageSize_;
		public ImageSize ImageSize
		{
			get { return imageSize_; }
			set { imageSize_ = value; }
		}
		string albumName_;
		string albumId_;
		string grantedScopes_;
		string accessToken_;
		string refreshToken_;
		string tokenType_;
		/// <summary>
		/// Continuation marker for album paging, written by GetAllAlbum; an empty string ends the
		/// loop in GetAlbumList.
		/// </summary>
		string pageToken_;
		string folder_;
		Guid id_;
		string name_;

		public string AlbumName
		{
			get { return albumName_; }
			set { albumName_ = value; }
		}

		public string AlbumId
		{
			get { return albumId_; }
			set { albumId_ = value; }
		}

		public string GrantedScopes
		{
			get { return grantedScopes_; }
			set { grantedScopes_ = value; }
		}

		public string AccessToken
		{
			get { return accessToken_; }
			set { accessToken_ = value;}
		}

		public string RefreshToken
		{
			get { return refreshToken_; }
			set { refreshToken_ = value; }
		}

		public string TokenType
		{
			get { return tokenType_; }
			set { tokenType_ = value; }
		}

		public string PageToken
		{
			get { return pageToken_; }
			set { pageToken_ = value; }
		}

		public string Folder
		{
			get { return folder_; }
			set { folder_ = value; }
		}

		#endregion Properity

		/// <summary>
		/// Files queued by AddFile, which DoAction uploads in insertion order; progress percentages
		/// are computed against its Count.
		/// </summary>
		List<IFileInfo> files_ = new List<IFileInfo>();
		/// <summary>
		/// Set by Cancel and reset at the start of DoAction; both the sign-in wait loop and the
		/// per-file upload loop poll it.
		/// </summary>
		bool isCancel_ = false;

		/// <summary>
		/// Every string setting starts empty except Name and Folder, which stay null; a fresh Guid
		/// identifies the action.
		/// </summary>
		public PicasaActionImpl()
		{
			this.Id = Guid.NewGuid();
			this.ImageSize = ImageSize.Size_2048;
			this.TokenType = string.Empty;
			this.RefreshToken = string.Empty;
			this.AccessToken = string.Empty;
			this.GrantedScopes = string.Empty;
			this.AlbumId = string.Empty;
			this.AlbumName = string.Empty;
			this.PageToken = string.Empty;
		}

		public PicasaActionImpl(PicasaActionImpl action)
		{
			this.Name = action.Name;
			this.Id = action.Id;
			this.AccessToken = action.AccessToken;
			this.RefreshToken = action.RefreshToken;
			this.GrantedScopes = action.GrantedScopes;
			this.TokenType = action.TokenType;
			this.AlbumId = action.AlbumId;
			this.AlbumName = action.AlbumName;
			this.ImageSize = action.ImageSize;
			this.PageToken = action.PageToken;
			this.Folder = action.Folder;
		}


		#region IAction メンバ

		/// <summary>
		/// Both scopes are requested together in the browser URL, and CheckScope requires both to
		/// be present in GrantedScopes.
		/// </summary>
		static readonly string GrantedScope_1 = StringTable.Get(1299739559);
		static readonly string GrantedScope_2 = StringTable.Get(1299739494);
		static readonly string[] ScopesRequired = new string[] { GrantedScope_1, GrantedScope_2 };

		/// <summary>
		/// Keep-alive with chunking and 100-continue disabled, so every caller must set
		/// ContentLength to the exact byte count it writes.
		/// </summary>
		public static System.Net.HttpWebRequest MakeRequest(string method, string url)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = method;
			req.KeepAlive = true;
			req.SendChunked = false;
			req.ServicePoint.Expect100Continue = false;
			return req;
		}

		/// <summary>
		/// スキャンしたデータをアップロードする
		/// </summary>
		/// <param name="fileName"></param>
		public void Upload(string fileName)
		{
			HttpWebRequest request = null;
			// First of two requests: the raw file bytes are posted, and the response text
			// (strFeed) is embedded in the body of the second request.
			request = MakeRequest(StringTable.Get(1299741202), StringTable.Get(1299741209));
			request.Proxy = HttpWebRequest.DefaultWebProxy;
			FileInfo fileInfo = new FileInfo(fileName);
			// ContentLength comes from the file on disk, so the bytes written below must be
			// exactly that file's full contents.
			request.ContentLength = fileInfo.Length;
			request.Headers.Add(StringTable.Get(1299741651), TokenType + StringTable.Get(1299741679) + AccessToken);
			request.ContentType = StringTable.Get(1299741687);
			// The file name is URI-escaped because it travels in a header, where raw non-ASCII
			// characters cannot be sent.
			request.Headers.Add(StringTable.Get(1299741590), System.Uri.EscapeUriString(Path.GetFileName(fileName)));

			request.Headers.Add(StringTable.Get(1299741608), StringTable.Get(1299741517));

			Encoding encoding = Encoding.UTF8;
			string strFeed = string.Empty;

			using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
			{
				// The whole file is read into a single buffer before the request stream is opened.
				byte[] fileStreamByte = new byte[fileStream.Length];
				fileStream.Read(fileStreamByte, 0, (int)fileStream.Length);

				using (Stream requestStream = request.GetRequestStream())
				{
					requestStream.Write(fileStreamByte, 0, fileStreamByte.Length);

					// The response is requested only after the full body has been written; its
					// entire text becomes strFeed.
					using (WebResponse webResponse = request.GetResponse())
					{
						using (Stream stream = webResponse.GetResponseStream())
						{
							using (StreamReader streamReader = new StreamReader(stream, encoding))
							{
								strFeed = streamReader.ReadToEnd();
							}
						}
					}
				}
			}

			request = null;
			request = MakeRequest(StringTable.Get(1299741202), StringTable.Get(1299741523));
			request.Headers.Add(StringTable.Get(1299741651), TokenType + StringTable.Get(1299741679) + AccessToken);
			request.ContentType = StringTable.Get(1299741468);
			string uploadData = string.Empty;
			// With an AlbumId, the second body includes it; with none, a body without an album id
			// is used, which happens when CreateAlbum returned empty.
			if(!string.IsNullOrEmpty(AlbumId))
			{
				uploadData = StringTable.Get(1299741495) + AlbumId + StringTable.Get(1299739843) + string.Empty + StringTable.Get(1299739890) + strFeed + StringTable.Get(1299739812);
			}
			else
			{
				uploadData = StringTable.Get(1299739828) + string.Empty + StringTable.Get(1299739890) + strFeed + StringTable.Get(1299739812);
			}
			
			byte[] byteArray = Encoding.UTF8.GetBytes(uploadData);
			request.ContentLength = byteArray.Length;
			using (Stream requestStream = request.GetRequestStream())
			{
				requestStream.Write(byteArray, 0, byteArray.Length);

				using (WebResponse webResponse = request.GetResponse())
				{
					using (Stream stream = webResponse.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(stream, encoding))
						{
							// The body is read and discarded. Success means GetResponse did not
							// throw, since HttpWebRequest raises WebException on an error status,
							// and DoAction retries on that.
							string responseFromServer = streamReader.ReadToEnd();
							return;
						}
					}
				}
			}
		}

		public bool CanLogin()
		{
			// if login OK return true; else return false;
			try
			{
				// Returns true only when a non-empty token passes IsTokenValid, either at once or
				// after one refresh attempt. Any exception yields false.
				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}

				// 现access token是否还有效
				if (!IsTokenValid(AccessToken))
				{
					// The bool result of the refresh is ignored here; whether the refresh worked
					// is decided by the second validity check, which reads the overwritten
					// AccessToken.
					RefreshAccessToken(RefreshToken);
					if (!IsTokenValid(AccessToken))
					{
						return false;
					}
				}

				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// 获取相册列表
		/// </summary>
		public AlbumInfo[] GetAlbumList()
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StringTable.Get(1299739737));
				request.Method = StringTable.Get(1299739700);
				request.KeepAlive = true;
				request.SendChunked = false;
				request.ServicePoint.Expect100Continue = false;

				// The single-argument Headers.Add expects a complete "name: value" line, which is
				// built here from a string-table prefix and the token.
				request.Headers.Add(StringTable.Get(1299739706) + AccessToken);

				request.ContentLength = 0;
				// Allows six attempts in total. The waits after failures 1 to 5 are 2, 4, 6, 8 and
				// 10 seconds (30 s overall), and the sixth failure rethrows.
				int iRetryCount = 5;
				int iRetryWaitRatio = 1;
				int i = 0;
				System.Net.WebResponse wr = null;
				while (true)
				{
					try
					{
						wr = request.GetResponse();
						break;
					}
					catch (WebException ex)
					{
						if (i++ >= iRetryCount)
						{
							throw ex;
						}

						System.Threading.Thread.Sleep(iRetryWaitRatio * 2000);
						iRetryWaitRatio++;
					}
				}
				using (StreamReader sr = new StreamReader(wr.GetResponseStream()))
				{
					string strResult = sr.ReadToEnd();
					List<AlbumInfo> nlist = GetAllAlbum(strResult);
					// GetAllAlbum has just set PageToken from the first page. Each CombineNextPage
					// fetches the next page and updates it again, and the loop stops when a page
					// carries no token.
					while (!PageToken.Equals(string.Empty))
					{
						nlist = CombineNextPage(nlist);
					}
					return nlist.ToArray();
				}
			}
			catch
			{
				// Any failure resets paging so the next call starts from page one. It also returns
				// an empty array, which FindOrCreateAlbum cannot tell apart from an account with
				// no albums.
				PageToken = string.Empty;
			}
			return new AlbumInfo[] { };
		}

		/// <summary>
		/// Fetches the page named by PageToken with the same six-attempt retry schedule. It appends
		/// to the caller's list and returns that same instance.
		/// </summary>
		public List<AlbumInfo> CombineNextPage(List<AlbumInfo> list)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StringTable.Get(1299740127) + PageToken + StringTable.Get(1299740063));
			request.Method = StringTable.Get(1299739700);
			request.KeepAlive = true;
			request.SendChunked = false;
			request.ServicePoint.Expect100Continue = false;

			request.Headers.Add(StringTable.Get(1299739706) + AccessToken);

			request.ContentLength = 0;
			List<AlbumInfo> childAlbumList = null;
			int iRetryCount = 5;
			int iRetryWaitRatio = 1;
			int i = 0;
			while (true)
			{
				try
				{
					using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
					{
						string strResult = sr.ReadToEnd();
						childAlbumList = GetAllAlbum(strResult);
					}
				}
				catch (WebException ex)
				{
					// Clearing the result and continuing repeats the request after the wait; only
					// a WebException leads here, and any other exception propagates.
					childAlbumList = null;
					if (i++ >= iRetryCount)
					{
						throw ex;
					}

					System.Threading.Thread.Sleep(iRetryWaitRatio * 2000);
					iRetryWaitRatio++;
					continue;
				}
				break;
			}
			list.AddRange(childAlbumList);
			return list;
		}

		/// <summary>
		/// Parses one page of JSON. Entries under the list key that lack an id or title throw when
		/// read and are skipped by the empty catch. As a side effect, PageToken is set from the
		/// next-page key, or emptied when that key is absent.
		/// </summary>
		private List<AlbumInfo> GetAllAlbum(String content)
		{
			List<AlbumInfo> nlist = new List<AlbumInfo>();
			JsonData jd = JsonMapper.ToObject(content);
			if (jd.ContainsKey(StringTable.Get(1299740088)))
			{
				foreach (JsonData jdItem in (IEnumerable)jd[StringTable.Get(1299740088)])
				{
					try
					{
						string albumId = jdItem[StringTable.Get(1299739981)].ToString();
						string strTitle = jdItem[StringTable.Get(1299739985)].ToString();
						AlbumInfo info = new AlbumInfo(strTitle, albumId);
						if (info != null)
						{
							nlist.Add(info);
						}
					}
					catch { }
				}
			}
			try
			{
				if (jd.ContainsKey(StringTable.Get(1299740006)))
				{
					PageToken = jd[StringTable.Get(1299740006)].ToString();
				}
				else
				{
					PageToken = string.Empty;
				}
			}
			catch
			{
				PageToken = string.Empty;
				return nlist;
			}
			return nlist;
		}

		private static bool IsTokenValid(string access_token)
		{
			try
			{
				// The token goes in the query string of a request with no body, so ContentLength
				// is 0.
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StringTable.Get(1299740018) + access_token);
				request.Method = StringTable.Get(1299741202);
				request.KeepAlive = true;
				request.SendChunked = false;
				request.ServicePoint.Expect100Continue = false;

				request.ContentLength = 0;

				using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					JsonData jd = JsonMapper.ToObject(sr.ReadToEnd());
					// With LitJson, reading a missing key throws. That throw, like a non-success
					// status or unparsable JSON, lands in the catch and makes the token count as
					// invalid.
					jd[StringTable.Get(1299739953)].ToString();
				}
				return true;
			}
			catch { }
			return false;
		}

		public enum AuthenticateResult
		{
			Success,
			Failure,
			/// <summary>
			/// Returned when the token exchange succeeded, but the granted scopes lack one of
			/// ScopesRequired; no tokens are stored in that case.
			/// </summary>
			InsufficientScope
		}

		// Authenticates the user and saves the token.
		public AuthenticateResult Authenticate(string authorization_code, string redirectURI, string code_verifier)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StringTable.Get(1299740352));
				request.Method = StringTable.Get(1299741202);
				request.ContentType = StringTable.Get(1299740401);

				// Tokens are cleared first, so a failed exchange leaves nothing usable, and
				// DoAction then throws because AccessToken is empty.
				AccessToken = string.Empty;
				RefreshToken = string.Empty;
				TokenType = string.Empty;
				GrantedScopes = string.Empty;

				// The redirect URI and code_verifier must be the same values used to build the
				// browser request in ShowAuthenticationWebBrowser.
				string content = string.Format(StringTable.Get(1299740313), authorization_code, StringTable.Get(1299740169), StringTable.Get(1299740632), redirectURI, code_verifier);

				byte[] postData = System.Text.Encoding.UTF8.GetBytes(content);
				// Add the post data to the web request

				request.ContentLength = postData.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(postData, 0, postData.Length);
				}

				using (StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					JsonData jd = JsonMapper.ToObject(streamReader.ReadToEnd());
					// Scopes are stored before CheckAuthOK because it reads GrantedScopes from the
					// instance. On InsufficientScope, the scopes stay set while all tokens stay
					// empty.
					GrantedScopes = jd[StringTable.Get(1299740667)].ToString();
					if (CheckAuthOK())
					{
						TokenType = jd[StringTable.Get(1299740559)].ToString();
						RefreshToken = jd[StringTable.Get(1299740572)].ToString();
						AccessToken = jd[StringTable.Get(1299740584)].ToString();
					}
					else
					{
						return AuthenticateResult.InsufficientScope;
					}
				}

				return AuthenticateResult.Success;
			}
			catch (Exception ex)
			{
				// 認証失敗
				return AuthenticateResult.Failure;
			}
		}
		/// <summary>
		/// Posts the refresh token and replaces TokenType and AccessToken; RefreshToken itself is
		/// kept. It returns false on any exception.
		/// </summary>
		private bool RefreshAccessToken(string refresh_token)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StringTable.Get(1299740352));
				request.Method = StringTable.Get(1299741202);
				request.ContentType = StringTable.Get(1299740401);

				string strContent = string.Concat(StringTable.Get(1299740487), refresh_token, StringTable.Get(1299738838));

				byte[] postData = System.Text.Encoding.UTF8.GetBytes(strContent);
				// Add the post data to the web request

				request.ContentLength = postData.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(postData, 0, postData.Length);
				}

				using (StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					JsonData jd = JsonMapper.ToObject(streamReader.ReadToEnd());
					TokenType = jd[StringTable.Get(1299740559)].ToString();

					AccessToken = jd[StringTable.Get(1299740584)].ToString();
				}
				// LOGIN OK
				return true;
			}
			catch { }
			return false;
		}
		/// <summary>
		/// Shows the modal AuthenticationForm and returns its AuthenticationCode, or an empty
		/// string when the dialog does not end with OK.
		/// </summary>
		public string ShowAuthenticationDialog(IWin32Window window)
		{
			using (PicasaAction.AuthenticationForm dlg = new PicasaAction.AuthenticationForm())
			{
				if (dlg.ShowDialog(window) == System.Windows.Forms.DialogResult.OK)
				{
					return dlg.AuthenticationCode;
				}
			}
			return string.Empty;
		}

		public delegate void AuthenticateEventHandler(AuthenticateEventArgs e);
		/// <summary>
		/// Raised from the HttpListener callback thread once the browser has returned to the
		/// loopback address and the code exchange has finished.
		/// </summary>
		public event AuthenticateEventHandler AuthenticateEvent;

		public class AuthenticateEventArgs
		{
			public AuthenticateResult AuthResult;
		}

		public void ShowAuthenticationWebBrowser()
		{
			AccessToken = string.Empty;
			RefreshToken = string.Empty;
			TokenType = string.Empty;
			// The state and the PKCE code_verifier are each 32 cryptographically random bytes. The
			// code_challenge is the SHA-256 of the verifier, passed through the same Base64Encode.
			// The method returns at once, and the outcome arrives only through AuthenticateEvent.
			string state = RandomDataBase64url(32);
			// Creates the OAuth 2.0 authorization request.
			// Creates a redirect URI using an available port on the loopback address.
			string redirectURI = string.Format(StringTable.Get(1299738782), GetRandomUnusedPort());
			// Creates an HttpListener to listen for requests on that redirect URI.
			HttpListener http = new HttpListener();
			// The listener prefix and the redirect URI sent to the browser are one string, so the
			// browser's return request reaches this listener.
			http.Prefixes.Add(redirectURI);
			http.Start();
			string code_verifier = RandomDataBase64url(32);
			string code_challenge = Base64Encode(Sha256(code_verifier));
			// Opens request in the browser.
			Process.Start(string.Format(StringTable.Get(1299738802), StringTable.Get(1299738679), Uri.EscapeDataString(redirectURI), StringTable.Get(1299740169), state, code_challenge, StringTable.Get(1299739106), System.Uri.EscapeUriString(string.Join(StringTable.Get(1299741679), ScopesRequired))));
			// Waits for the OAuth authorization response.
			http.BeginGetContext(new AsyncCallback((result) =>
			{
				// Runs on a thread-pool thread when the browser hits the redirect URI. The
				// authorization code is taken from the query string.
				if (result != null && result.IsCompleted)
				{
					// Sends an HTTP response to the browser.
					var context = http.EndGetContext(result);
					string code = context.Request.QueryString.Get("code");
					var response = context.Response;
					// The page tells the user to close it, and it refreshes to another page after
					// 10 seconds.
					string responseString = "<html><head><meta http-equiv='refresh' content='10;url=http://docscan.example/support/os/android/02_03/auth/index.html'></head><body>Please close HTML page</body></html>";


					var buffer = Encoding.UTF8.GetBytes(responseString);
					response.ContentLength64 = buffer.Length;
					var responseOutput = response.OutputStream;
					// The listener is stopped once the reply has been written, or straight away if
					// BeginWrite returned null. The code exchange below does not wait for that
					// write.
					IAsyncResult responseResult = responseOutput.BeginWrite(buffer, 0, buffer.Length, new AsyncCallback(
							(writeIar) =>
							{
								try
								{
									response.Close();
									http.Stop();
								}
								catch { }
							}), null);
					if (responseResult == null)
					{
						try
						{
							response.Close();
							http.Stop();
						}
						catch { }
					}
					AuthenticateEventArgs e = new AuthenticateEventArgs();
					// Only a reply that carries this sign-in's state is exchanged for a token.
					e.AuthResult = context.Request.QueryString.Get("state") == state ? Authenticate(code, redirectURI, code_verifier) : AuthenticateResult.Failure;
					// Raising the event releases the wait in GetAccessTokenThread's handler,
					// whatever the result.
					if (AuthenticateEvent != null)
					{
						AuthenticateEvent(e);
					}
				}
			}), http);
		}
		/// <summary>
		/// Scales to fit inside nWidth by nHeight, keeping the aspect ratio. For example, a
		/// 4000x3000 image into 2048x2048 gives 0.512 and 0.683, so the smaller factor 0.512 wins
		/// and the result is 2048x1536. It returns null on failure, after disposing the partial
		/// bitmap.
		/// </summary>
		private static Image ResizeBitmap(Image img, int nWidth, int nHeight)
		{
			Bitmap bmpResized = null;
			try
			{
				float fs1 = (float)nWidth / (float)img.Width;
				float fs2 = (float)nHeight / (float)img.Height;
				float fMinScale = Math.Min(fs1, fs2);
				// fs1 and fs2 are reused as the scaled width and height in float form, and
				// ResizeImageManually takes them for its sampling.
				fs1 = img.Width * fMinScale;
				fs2 = img.Height * fMinScale;
				nWidth = (int)fs1;
				nHeight = (int)fs2;
				bmpResized = new Bitmap(nWidth, nHeight);
				using (Graphics g = Graphics.FromImage(bmpResized))
				{
					using (Brush b = new SolidBrush(Color.Transparent))
					{
						// Pixels that are never drawn stay transparent, which matters when the
						// manual fallback skips a row.
						g.FillRectangle(b, 0, 0, nWidth, nHeight);
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						bool drawAsBitmap = false;
						try
						{
							g.DrawImage(img, 0, 0, nWidth, nHeight);
							drawAsBitmap = true;
						}
						catch (System.OutOfMemoryException)
						{
						}
						catch
						{

						}

						// This is reached only if DrawImage threw; the pixel-by-pixel copy then
						// fills the same target bitmap.
						if (!drawAsBitmap)
						{
							ResizeImageManually(img, nWidth, nHeight, bmpResized, fs1, fs2);
						}
					}
				}
				return bmpResized;
			}
			catch (System.IO.IOException)
			{
				if (bmpResized != null)
				{
					bmpResized.Dispose();
				}

				return null;
			}
			catch (Exception ex)
			{
				if (bmpResized != null)
				{
					bmpResized.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// Nearest-neighbour resize done row by row. Each target row y reads source row
		/// y*Height/fs2, and each target x reads source column x*Width/fs1. For example, with a
		/// 4000-pixel source and fs1 = 2048, x = 1 reads column 1 and x = 2 reads column 3.
		/// </summary>
		private static void ResizeImageManually(Image img, int nWidth, int nHeight, Bitmap bmpResized, float fs1, float fs2)
		{
			// The cast throws for a non-Bitmap image, and ResizeBitmap's catch turns that into a
			// null result.
			Bitmap bmpSource = (Bitmap)img;

			// Holds one target row at 4 bytes per pixel; pSource below does the same for one full
			// source row.
			byte[] pTarget = new byte[(int)Math.Ceiling(fs1) * 4 + 1];
			for (int i = 0; i < pTarget.Length; i++)
			{
				pTarget[i] = 0;
			}
			byte[] pSource = new byte[bmpSource.Width * 4 + 1];
			for (int y = 0; y < fs2; y++)
			{
				BitmapData dataSource = null;
				BitmapData dataTarget = null;

				try
				{
					int ySource = (int)(y * bmpSource.Height / fs2);

					// Locks a single source row as 32bpp; Math.Min keeps the row index within the
					// bitmap.
					dataSource = bmpSource.LockBits(new Rectangle(0, Math.Min(ySource, bmpSource.Height - 1), bmpSource.Width, 1), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
					System.Runtime.InteropServices.Marshal.Copy(dataSource.Scan0, pSource, 0, bmpSource.Width * 4);

					for (int x = 0; x < fs1; x++)
					{
						int xSource = (int)(x * bmpSource.Width / fs1);

						pTarget[x * 4] = pSource[xSource * 4];
						pTarget[x * 4 + 1] = pSource[xSource * 4 + 1];
						pTarget[x * 4 + 2] = pSource[xSource * 4 + 2];
						// Alpha is forced to 255 because the source was read in a format without
						// alpha.
						pTarget[x * 4 + 3] = 255;
					}

					// Because nWidth and nHeight were truncated from fs1 and fs2, both centering
					// offsets come out as 0; Math.Min keeps ty inside the bitmap.
					int ty = Math.Min(bmpResized.Height - 1, (int)(nHeight - fs2) / 2 + y);
					int tx = (int)(nWidth - fs1) / 2;
					dataTarget = bmpResized.LockBits(new Rectangle(tx, ty, bmpResized.Width - tx, 1), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

					System.Runtime.InteropServices.Marshal.Copy(pTarget, 0, dataTarget.Scan0, (int)fs1 * 4);
				}
				catch (System.Exception ex)
				{
					// do nothing
				}

				// Unlocking happens outside the try, so a row that failed midway still releases
				// its locks before the next row is locked.
				if (dataSource != null)
				{
					bmpSource.UnlockBits(dataSource);
				}
				if (dataTarget != null)
				{
					bmpResized.UnlockBits(dataTarget);
				}
			}
		}


		#region PKCE Helper
		/// <summary>
		/// Splits the stored scopes on spaces and asks CheckScope whether all of ScopesRequired are
		/// among them. A null GrantedScopes counts as not authorised.
		/// </summary>
		private bool CheckAuthOK()
		{
			if (this.GrantedScopes != null)
			{
				return CheckScope(this.GrantedScopes.Split(new char[] { ' ' }), ScopesRequired);
			}
			return false;
		}

		/// <summary>
		/// The Hashtable works as a set, so duplicate granted scopes are ignored. Extra granted
		/// scopes are allowed, and an empty required list returns true.
		/// </summary>
		private static bool CheckScope(string[] grantedScopes, string[] requiredScopes)
		{
			Hashtable hashtable = new Hashtable();
			foreach (string key in grantedScopes)
			{
				if (!hashtable.ContainsKey(key))
				{
					hashtable.Add(key, null);
				}
			}

			foreach (string key in requiredScopes)
			{
				if (!hashtable.ContainsKey(key))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Fills length bytes from the cryptographic RNG and encodes them with Base64Encode; it is
		/// used for both the state value and the PKCE verifier.
		/// </summary>
		private static string RandomDataBase64url(uint length)
		{
			var rng = new RNGCryptoServiceProvider();
			var bytes = new byte[length];
			rng.GetBytes(bytes);
			return Base64Encode(bytes);
		}

		/// <summary>
		/// Returns the SHA256 hash of the value.
		/// </summary>
		private static byte[] Sha256(string value)
		{
			// ASCII is used because the verifier comes from Base64Encode output.
			var bytes = Encoding.ASCII.GetBytes(value);
			var sha256 = new SHA256Managed();
			return sha256.ComputeHash(bytes);
		}

		private static string Base64Encode(byte[] data)
		{
			// Standard Base64, then three character substitutions from the string table. The
			// state, verifier and challenge all share this encoding.
			return Convert.ToBase64String(data)
					.Replace(StringTable.Get(1299738870), StringTable.Get(1299738878))
					.Replace(StringTable.Get(1299738758), StringTable.Get(1299738766))
					.Replace(StringTable.Get(1299738774), string.Empty);
		}
		private static int GetRandomUnusedPort()
		{
			// Binding to port 0 makes the OS choose a free loopback port, which is read and
			// released at once so HttpListener can use it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		#endregion //PKCE Helper

		#endregion //グーグルフォトアップロード

		#region IAction メンバ

		/// <summary>
		/// Queued files are uploaded in this order by the next DoAction.
		/// </summary>
		public void AddFile(Mivolix.Action.IFileInfo fileInfo)
		{
			files_.Add(fileInfo);
		}

		public bool Cancel()
		{
			// Only sets the flag. It takes effect within 500 ms during the sign-in wait, or before
			// the next file in the upload loop; files already uploaded stay uploaded.
			isCancel_ = true;
			return true;
		}
		[STAThread]
		private void GetAccessTokenThread(object obj)
		{
			try
			{
				// The sign-in ends when the browser comes back to the listener, so this waits for
				// that, or for the action to be cancelled.
				using (ManualResetEvent signedIn = new ManualResetEvent(false))
				{
					// The handler ignores the result and only wakes the wait. DoAction then looks
					// at AccessToken to decide whether the sign-in succeeded.
					AuthenticateEventHandler handler = delegate { signedIn.Set(); };
					AuthenticateEvent += handler;
					try
					{
						ShowAuthenticationWebBrowser();
						while (!signedIn.WaitOne(500) && !isCancel_)
						{
						}
					}
					finally
					{
						// Unsubscribing before the using block disposes the event prevents a later
						// sign-in from signalling a disposed handle.
						AuthenticateEvent -= handler;
					}
				}
			}
			catch (Exception)
			{
				// do nothing
			}
		}
		public void DoAction()
		{
			isCancel_ = false;
			// The process id in the folder name keeps concurrent processes from sharing resized
			// copies; the finally block deletes the folder.
			string tempDir = Path.Combine(Path.GetTempPath(), StringTable.Get(1299739113)
				+ System.Diagnostics.Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
			try
			{
				if(!CanLogin())
				{

					try
					{
						// The sign-in runs on its own STA thread, and Join blocks this caller
						// until the sign-in finishes or is cancelled.
						Thread tr = new Thread(new ParameterizedThreadStart(GetAccessTokenThread));
						tr.SetApartmentState(ApartmentState.STA);
						tr.Start(this);
						tr.Join();
					}
					catch
					{
						// do nothing
					}
					// A sign-in that failed or was cancelled leaves no token, and nothing is sent.
					if (string.IsNullOrEmpty(AccessToken))
					{
						throw new ActionException(PicasaAction.Properties.Resources.Failed());
					}
				}

				FindOrCreateAlbum();

				int i = 0;
				foreach (var fileInfo in files_)
				{
					string fileName = fileInfo.FileName;
					// Cancel is checked before each file, so a file already being uploaded
					// finishes first.
					if (isCancel_)
					{
						break;
					}
					try
					{
						try
						{
							// Returns the original path when no resize is needed or the copy
							// failed. If the file cannot be opened as a Bitmap, the catch keeps
							// the original path too.
							fileName = this.ResizeBeforeUpload(tempDir, fileName);
						}
						catch
						{
							// コピーできない画像は通常ファイルとして扱う
						}

						// The token is checked before every file because uploads can outlast it.
						// Only a successful refresh followed by a failed check stops the action
						// here.
						if (!IsTokenValid(AccessToken))
						{
							if (RefreshAccessToken(RefreshToken))
							{
								if (!IsTokenValid(AccessToken))
								{
									throw new ActionException(PicasaAction.Properties.Resources.Failed());
								}
							}
						}

						// Same six-attempt schedule as album listing: WebException is retried
						// after waits of 2, 4, 6, 8 and 10 seconds, and any other exception goes
						// straight to the wrapping catch.
						int iRetryCount = 5;
						int iRetryWaitRatio = 1;
						int j = 0;
						while (true)
						{
							try
							{
								Upload(fileName);
								break;
							}
							catch (WebException ex)
							{
								if (j++ >= iRetryCount)
								{
									throw ex;
								}

								System.Threading.Thread.Sleep(iRetryWaitRatio * 2000);
								iRetryWaitRatio++;
							}
						}

						if (this.ProgressChanged != null)
						{
							// Integer percentage after each finished file. With 3 files, this
							// gives 100*1/3 = 33, then 66, then 100.
							this.ProgressChanged(this, new ProgressChangedEventArgs(100 * (i + 1) / files_.Count, null));
						}
						i++;
					}
					catch (Exception ex)
					{
						throw new ActionException(PicasaAction.Properties.Resources.Failed() + StringTable.Get(1299739014) + ex.Message + StringTable.Get(1299739023), ex);
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the ActionException built just above, is wrapped again
				// here with only its message kept.
				throw new ActionException(ex.Message);
			}
			finally
			{
				if (Directory.Exists(tempDir))
				{
					// The temp folder and any resized copies are removed on success, failure and
					// cancel alike.
					Directory.Delete(tempDir, true);
				}
			}
		}

		/// <summary>
		/// Resolution order is: keep AlbumId if the server still lists it, else find AlbumName
		/// among the listed albums, else create an album with that name. If AlbumName is empty, an
		/// AlbumId that is not listed is left unchanged.
		/// </summary>
		private void FindOrCreateAlbum()
		{
			AlbumInfo[] albumInfoList = this.GetAlbumList();

			if (!String.IsNullOrEmpty(this.AlbumId))
			{
				foreach (var albumInfo in albumInfoList)
				{
					if (albumInfo.Id == this.AlbumId)
					{
						return;
					}
				}
			}

			if (!String.IsNullOrEmpty(this.AlbumName))
			{
				// The stored id is gone from the server, so it is found again by name.
				this.AlbumId = string.Empty;
				foreach (var albumInfo in albumInfoList)
				{
					if (albumInfo.Name == this.AlbumName)
					{
						this.AlbumId = albumInfo.Id;
						break;
					}
				}

				if (string.IsNullOrEmpty(AlbumId))
				{
					AlbumId = CreateAlbum(AlbumName);
				}
			}
		}

		/// <summary>
		/// Posts a body with the title placed between two fixed strings, and returns the id field
		/// of the JSON reply. Any failure or an empty reply gives an empty string, and Upload then
		/// uses its no-album body.
		/// </summary>
		private string CreateAlbum(string aTitle)
		{
			try
			{
				HttpWebRequest request = null;
				request = MakeRequest(StringTable.Get(1299741202), StringTable.Get(1299739031));
				request.Proxy = HttpWebRequest.DefaultWebProxy;
	
				request.Headers.Add(StringTable.Get(1299741651), TokenType + StringTable.Get(1299741679) + AccessToken);
				request.ContentType = StringTable.Get(1299741468);
				String content = StringTable.Get(1299738944) + aTitle + StringTable.Get(1299738980);
				byte[] bytes = Encoding.UTF8.GetBytes(content);
				request.ContentLength = bytes.Length;

				using (Stream requestStream = request.GetRequestStream())
				{
					requestStream.Write(bytes, 0, bytes.Length);
				}

				using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					string strResult = sr.ReadToEnd();
					if (!strResult.Equals(string.Empty))
					{
						JsonData jd = JsonMapper.ToObject(strResult);
						return jd[StringTable.Get(1299739981)].ToString();
					}
				}
			}
			catch
			{
			}
			return (string.Empty);
		}

		private string ResizeBeforeUpload(string tempDir, string sourceFilePath)
		{
			// Only the listed size choices lead to resizing; for any other value, the source path
			// is returned unchanged.
			if (this.ImageSize == ImageSize.Size_1024
				|| this.ImageSize == ImageSize.Size_1600
				|| this.ImageSize == ImageSize.Size_1024
				|| this.ImageSize == ImageSize.Size_2048
				|| this.ImageSize == ImageSize.Size_800)
			{
				using (Bitmap bm = new Bitmap(sourceFilePath))
				{
					if (this.IsNecessaryResizeBeforeUpload(bm.Size))
					{
						if (!Directory.Exists(tempDir))
						{
							Directory.CreateDirectory(tempDir);
						}


						// リサイズして一時フォルダにコピーする
						Size size = this.GetSizeBeforeUpload();
						// A null result from ResizeBitmap makes the Save call below throw, and the
						// catch keeps the original path.
						using (Bitmap resizedBm = (Bitmap)ResizeBitmap(bm, size.Width, size.Height))
						{
							try
							{
								string destFileName = Path.Combine(tempDir, Path.GetFileName(sourceFilePath));
								// JPEG and PNG sources keep their format; other formats use Save
								// with only a file name.
								if (bm.RawFormat.Equals(ImageFormat.Jpeg))
								{
									// 保存する画像フォーマットを指定する
									resizedBm.Save(destFileName, ImageFormat.Jpeg);
								}
								else if (bm.RawFormat.Equals(ImageFormat.Png))
								{
									resizedBm.Save(destFileName, ImageFormat.Png);
								}
								else
								{
									resizedBm.Save(destFileName);
								}

								sourceFilePath = destFileName;
							}
							catch
							{
								// コピーできない画像は通常ファイルとして扱う
							}
						}
					}
				}
			}

			return sourceFilePath;
		}

		/// <summary>
		/// Returns a square bounding box for ResizeBitmap; an unlisted size falls back to
		/// 2048x2048.
		/// </summary>
		private Size GetSizeBeforeUpload()
		{
			if (this.ImageSize == ImageSize.Size_1024)
			{
				return new Size(1024, 1024);
			}
			else if (this.ImageSize == ImageSize.Size_1600)
			{
				return new Size(1600, 1600);
			}
			else if (this.ImageSize == ImageSize.Size_2048)
			{
				return new Size(2048, 2048);
			}
			else if (this.ImageSize == ImageSize.Size_800)
			{
				return new Size(800, 800);
			}
			else
			{
				return new Size(2048, 2048);
			}
		}

		/// <summary>
		/// Resizing is needed when either side exceeds the limit. For example, 3000x1500 with
		/// Size_2048 is true, and 2048x2048 is false.
		/// </summary>
		private bool IsNecessaryResizeBeforeUpload(Size size)
		{
			if (this.ImageSize == ImageSize.Size_1024)
			{
				return size.Width > 1024 || size.Height > 1024;
			}
			else if (this.ImageSize == ImageSize.Size_1600)
			{
				return size.Width > 1600 || size.Height > 1600;
			}
			else if (this.ImageSize == ImageSize.Size_2048)
			{
				return size.Width > 2048 || size.Height > 2048;
			}
			else if (this.ImageSize == ImageSize.Size_800)
			{
				return size.Width > 800 || size.Height > 800;
			}
			else
			{
				return false;
			}
		}

		public Guid Id
		{
			get { return this.id_; }

			set { this.id_ = value; }
		}

		public String Name
		{
			get { return this.name_; }

			set { this.name_ = value; }
		}
		public event ProgressChangedEventHandler ProgressChanged;

		public void Save(string fileName)
		{
			// XmlSerializer calls WriteXml through IXmlSerializable, and the root element name
			// comes from the XmlRoot attribute.
			XmlSerializer serializer = new XmlSerializer(typeof(PicasaActionImpl));
			using (StreamWriter sw = new StreamWriter(fileName))
			{
				serializer.Serialize(sw, this);
			}
		}

		public void SetParameter(string name, object value)
		{
			// Throws for every name; this action takes no runtime parameters.
			throw new NotSupportedException();
		}

		public Guid TypeId
		{
			// The Guid is parsed from the string table on each read, and it equals nothing stored
			// on the instance.
			get { return new Guid(StringTable.Get(1299738987)); }
		}


		#endregion

		#region IXmlSerializable メンバ

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Maps each element name to a handler that reads that element's content. The map is
			// handed to SerializationUtility.ParseTree together with an enclosing element name.
			Dictionary<string, XmlElementFoundEventHandler> dictionary = new Dictionary<string, XmlElementFoundEventHandler>();

			Version onBoardVersion = new Version(StringTable.Get(1299739210));

			dictionary.Add(StringTable.Get(1299739216), delegate
			{
				string typeId = reader.ReadElementContentAsString();


				// A stored type id that differs from this action's fixed value aborts loading with
				// InvalidOperationException.
				if (typeId != StringTable.Get(1299739529))
				{
					throw new InvalidOperationException();
				}
			});
			dictionary.Add(StringTable.Get(1299739234), delegate
			{
				this.Name = reader.ReadElementContentAsString();
			});
			dictionary.Add(StringTable.Get(1299739241), delegate
			{
				string text = reader.ReadElementContentAsString();
				if (!String.IsNullOrEmpty(text))
				{
					this.Id = new Guid(text);
				}
			});
			dictionary.Add(StringTable.Get(1299739184), delegate
			{
				// Token elements are decrypted with DES using the same key string that WriteXml
				// passes when encoding them.
				XmlElementProcessor xmlElementProcessor = EncryptUtility.CreateDecryptTextReaderProcessor(StringTable.Get(1299741384), EncryptUtility.SymmetricAlgorithmType.Des);

				this.GrantedScopes = xmlElementProcessor(reader);
			});
			dictionary.Add(StringTable.Get(1299739596), delegate
			{
				XmlElementProcessor xmlElementProcessor = EncryptUtility.CreateDecryptTextReaderProcessor(StringTable.Get(1299741384), EncryptUtility.SymmetricAlgorithmType.Des);
				this.AccessToken = xmlElementProcessor(reader);
			});
			dictionary.Add(StringTable.Get(1299739610), delegate
			{

				XmlElementProcessor xmlElementProcessor = EncryptUtility.CreateDecryptTextReaderProcessor(StringTable.Get(1299741384), EncryptUtility.SymmetricAlgorithmType.Des);
				this.RefreshToken = xmlElementProcessor(reader);
			});
			dictionary.Add(StringTable.Get(1299739262), delegate
			{
				this.TokenType = reader.ReadElementContentAsString();
			});
			dictionary.Add(StringTable.Get(1299739625), delegate
			{
				this.Folder = reader.ReadElementContentAsString();
			});
			dictionary.Add(StringTable.Get(1299739150), delegate
			{
				this.AlbumId = reader.ReadElementContentAsString();
			});
			dictionary.Add(StringTable.Get(1299739152), delegate
			{
				this.AlbumName = reader.ReadElementContentAsString();
			});
			dictionary.Add(StringTable.Get(1299739168), delegate
			{
				// Enum.Parse throws for a name that is not an ImageSize member, so an unknown
				// stored size aborts loading.
				this.ImageSize = (ImageSize)Enum.Parse(typeof(ImageSize), reader.ReadElementContentAsString());
			});

			SerializationUtility.ParseTree(reader, dictionary, StringTable.Get(1299739642));

			// Runs after all elements are read, because it needs the loaded GrantedScopes.
			this.OnAfterReadXml();
		}

		/// <summary>
		/// If the stored scopes miss a required one, the tokens are dropped, so CanLogin returns
		/// false and the next DoAction starts a new sign-in. TokenType and GrantedScopes are kept.
		/// </summary>
		private void OnAfterReadXml()
		{
			if (!CheckAuthOK())
			{
				this.AccessToken = string.Empty;
				this.RefreshToken = string.Empty;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}

			// Element names match the keys in ReadXml. PageToken is not written, so paging
			// restarts after reloading.
			writer.WriteElementString(StringTable.Get(1299739216), StringTable.Get(1299739529));


			writer.WriteElementString(StringTable.Get(1299739234), this.Name);
			writer.WriteElementString(StringTable.Get(1299739241), this.Id.ToString(StringTable.Get(1299739551)));
			// The scopes and both tokens are written in encoded form with the same key string that
			// ReadXml decrypts with.
			EncryptUtility.WriteEncodeTextToXml(writer, StringTable.Get(1299739184), GrantedScopes, StringTable.Get(1299741384));
			EncryptUtility.WriteEncodeTextToXml(writer, StringTable.Get(1299739596), this.AccessToken, StringTable.Get(1299741384));
			EncryptUtility.WriteEncodeTextToXml(writer, StringTable.Get(1299739610), this.RefreshToken, StringTable.Get(1299741384));
			writer.WriteElementString(StringTable.Get(1299739262), TokenType);
			writer.WriteElementString(StringTable.Get(1299739625), this.Folder);
			writer.WriteElementString(StringTable.Get(1299739150), this.AlbumId);
			writer.WriteElementString(StringTable.Get(1299739152), this.AlbumName);
			writer.WriteElementString(StringTable.Get(1299739168), this.ImageSize.ToString());
		}

		public void Logout()
		{
			// Clears the tokens and paging state, while album settings and GrantedScopes are kept.
			this.AccessToken = string.Empty;
			this.RefreshToken = string.Empty;
			this.TokenType = string.Empty;
			this.PageToken = string.Empty;
		}

		#endregion
	}
}
