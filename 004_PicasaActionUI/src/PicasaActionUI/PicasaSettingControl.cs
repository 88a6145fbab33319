/*
 * Edits one upload action's album and image size and drives its login. The action is kept in a
 * field and changed directly by the combo handlers, so whoever assigned it through Action sees the
 * changes. On login the control subscribes to the action's authenticate event and starts the
 * browser sign-in. When the event arrives it is handled on the UI thread, where success reloads
 * the album list and failure shows an error. The updating flag marks stretches where the code
 * itself sets album selections, so albumCombo's handlers skip writing those back into the action.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using Mivolix.DocumentCapture.Action;

namespace PicasaActionUI
{
	public partial class PicasaSettingControl : UserControl
	{
        /// <summary>
        /// Starts as a default action, so the image-size handler has a target before any
        /// assignment.
        /// </summary>
        PicasaActionImpl action;
        /// <summary>
        /// True while code rather than the user is changing albumCombo. Its handlers then return
        /// early, so automatic selections do not overwrite AlbumName or AlbumId.
        /// </summary>
        bool updating;

        public PicasaSettingControl()
        {
            InitializeComponent();

            action = new PicasaActionImpl();

            // Order matters, because index 1 is the default selection below.
            imageSizeCombo.Items.Add(ImageSize.Original);
            imageSizeCombo.Items.Add(ImageSize.Pixel2048);
            imageSizeCombo.Items.Add(ImageSize.Pixel1600);
            imageSizeCombo.Items.Add(ImageSize.Pixel1024);
            imageSizeCombo.Items.Add(ImageSize.Pixel800);
            // Selects Pixel2048. The handler wired in InitializeComponent fires and copies it into
            // the initial action, which is why action is created first.
            imageSizeCombo.SelectedIndex = 1;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PicasaActionImpl Action
        {
            get { return action; }
            // Shows the new action's image size and then its album. A stored album name goes into
            // the combo text; otherwise the first entry is selected if a list is loaded.
            // Everything runs with updating set, so the album handlers do not write back. The
            // instruction label stays visible until the action has an access token.
            set
            {
                updating = true;
                action = value;
                ShowActionInfo();
                if (!string.IsNullOrEmpty(action.AlbumName))
                {
                    albumCombo.Text = action.AlbumName;
                }
                else if (albumCombo.Items.Count > 0)
                {
                    albumCombo.SelectedIndex = 0;
                }
                if (Action != null)
                {
                    instructionLabel.Visible = String.IsNullOrEmpty(action.AccessToken);
                }
                updating = false;
            }
        }

        void ShowActionInfo()
        {
            SelectItem(imageSizeCombo, Action.ImageSize);
        }
        
        /// <summary>
        /// Selects the first item equal to imageSize. Items that are not an ImageSize are skipped
        /// by the catch, and when nothing matches the selection stays as it was.
        /// </summary>
        void SelectItem(ComboBox comboBox, ImageSize imageSize)
        {
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                try
                {
                    if ((ImageSize)comboBox.Items[i] == imageSize)
                    {
                        comboBox.SelectedIndex = i;
                        break;
                    }
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Raised once when a login starts and again when its result arrives, so hosts can re-check
        /// validity.
        /// </summary>
        public event EventHandler SettingsValueChanged;

        private void loginButton_Click(object sender, EventArgs e)
        {            
            // The subscription is made before sign-in starts, and InvokeAuthenticateEvent removes
            // it when the result arrives.
            Action.AuthenticateEvent += Action_AuthenticateEvent;
            Action.ShowAuthenticationWebBrowser();
            // Fires as soon as sign-in has started, before the result is known.
            if (SettingsValueChanged != null)
                SettingsValueChanged(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Runs only when an access token exists. The list starts with a blank AlbumInfo, which the
        /// format handler shows as the default album, followed by the service's albums. The count
        /// is therefore at least one, so Enabled ends up true. SelectCurrentAlbum then restores the
        /// action's album.
        /// </summary>
        void UpdateAlbumCombo()
        {
            if (!String.IsNullOrEmpty(action.AccessToken))
            {
                AlbumInfo[] albumList = Action.GetAlbumList();
                albumCombo.Items.Clear();
                albumCombo.Items.Add(new AlbumInfo());
                albumCombo.Items.AddRange(albumList);
                albumCombo.Enabled = albumCombo.Items.Count > 0;
                SelectCurrentAlbum();
            }
        }

        delegate void AuthenticateEventDelegate(PicasaActionImpl.AuthenticateEventArgs e);

        /// <summary>
        /// Runs on the UI thread. It unsubscribes first, so one login yields one result, and it
        /// treats any unknown result as a failure. Activate returns focus to the form that hosts
        /// this control.
        /// </summary>
        void InvokeAuthenticateEvent(PicasaActionImpl.AuthenticateEventArgs e)
        {
            Action.AuthenticateEvent -= Action_AuthenticateEvent;
            switch(e.AuthResult)
            {
                  case PicasaActionImpl.AuthenticateResult.Success:
                    UpdateAlbumCombo();
                    break;
                case PicasaActionImpl.AuthenticateResult.Failure:
                    ShowLoginError();
                    break;
                case PicasaActionImpl.AuthenticateResult.InsufficientScope:
                    ShowInsufficientScopeError();
                    break;
                default:
                    ShowLoginError();
                    break;
            }
            if (SettingsValueChanged != null)
                SettingsValueChanged(this, System.EventArgs.Empty);

			this.ParentForm.Activate();
        }

        void Action_AuthenticateEvent(PicasaActionImpl.AuthenticateEventArgs e)
        {
            // The event may be raised on another thread, so Invoke runs the handling on the
            // control's UI thread and blocks until it finishes.
            this.Invoke(new AuthenticateEventDelegate(InvokeAuthenticateEvent), new object[] { e });
        }

        /// <summary>
        /// Matches by Id first and then by name; a name match also stores that album's Id on the
        /// action. Entries with an empty Id or name never match, so the blank first entry is only
        /// picked by the index 0 fallback. For example, an action with an empty AlbumId and the
        /// AlbumName "Trips" selects the album named Trips and takes its Id.
        /// </summary>
        void SelectCurrentAlbum()
        {
            updating = true;
            bool success = false;
            try
            {
                foreach (AlbumInfo album in albumCombo.Items)
                {
                    if (!String.IsNullOrEmpty(album.Id) && album.Id == Action.AlbumId)
                    {
                        albumCombo.SelectedItem = album;
                        success = true;
                        break;
                    }
                }

                if (!success)
                {
                    foreach (AlbumInfo album in albumCombo.Items)
                    {
                        if (!String.IsNullOrEmpty(album.Name) && album.Name == Action.AlbumName)
                        {
                            albumCombo.SelectedItem = album;
                            Action.AlbumId = album.Id;
                            success = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            if (albumCombo.Items.Count > 0 && !success)
            {
                albumCombo.SelectedIndex = 0;
            }
            updating = false;
        }

        private void albumCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating)
                return;
            // A user pick replaces both album fields, so the Id and the name always describe the
            // same entry.
            if (Action != null && albumCombo.SelectedItem is AlbumInfo)
            {
                AlbumInfo item = (AlbumInfo) albumCombo.SelectedItem;
                Action.AlbumName = item.Name;
                Action.AlbumId = item.Id;
            }
        }

        /// <summary>
        /// An entry with no Id, such as the blank first one, shows the localized default-album
        /// text.
        /// </summary>
        private void albumCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string) && e.ListItem is AlbumInfo)
            {
                AlbumInfo item = (AlbumInfo) e.ListItem;
                if (String.IsNullOrEmpty(item.Id))
                {
                    e.Value = PicasaActionUI.Properties.Resources.String_DefaultAlbum;
                }
                else
                {
                    e.Value = item.Name;
                }
            }
        }

        /// <summary>
        /// Not guarded by updating, so selections made by SelectItem write back too, with the value
        /// the action already had.
        /// </summary>
        private void imageSizeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (imageSizeCombo.SelectedItem is ImageSize)
            {
                if (Action != null)
                {
                    Action.ImageSize = (ImageSize) imageSizeCombo.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Maps each size to its localized label; any other value keeps its default formatting.
        /// </summary>
        private void imageSizeCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String) && e.ListItem is ImageSize)
            {
                switch ((ImageSize)e.ListItem)
	            {
		            case ImageSize.Original:
                        e.Value = PicasaActionUI.Properties.Resources.String_OriginalSize;
                        break;
		            case ImageSize.Pixel2048:
                        e.Value = PicasaActionUI.Properties.Resources.String_Pixel2048;
                        break;
		            case ImageSize.Pixel1600:
                        e.Value = PicasaActionUI.Properties.Resources.String_Pixel1600;
                        break;
		            case ImageSize.Pixel1024:
                        e.Value = PicasaActionUI.Properties.Resources.String_Pixel1024;
                        break;
		            case ImageSize.Pixel800:
                        e.Value = PicasaActionUI.Properties.Resources.String_Pixel800;
                        break;
	            }
            }
        }

        /// <summary>
        /// When no entry is selected, the typed text is stored as the album name and the Id is
        /// cleared, so SelectCurrentAlbum can match it only by name.
        /// </summary>
        private void albumCombo_TextUpdate(object sender, EventArgs e)
        {
            if (updating)
                return;
            if (albumCombo.SelectedIndex == -1)
            {
                Action.AlbumName = albumCombo.Text;
                Action.AlbumId = string.Empty;
            }
        }

        void ShowLoginError()
        {
            MessageBox.Show(this, PicasaActionUI.Properties.Resources.String_LoginFailed, PicasaActionUI.Properties.Resources.String_AppName,
                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 
                GetMessageBoxOptions(this));
        }

        void ShowInsufficientScopeError()
        {
            string message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                PicasaActionUI.Properties.Resources.MESSAGE_ERROR_INSUFFICIENT_SCOPE,
                PicasaActionUI.Properties.Resources.String_AppName);

            MessageBox.Show(this, message, PicasaActionUI.Properties.Resources.String_AppName,
                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                GetMessageBoxOptions(this));
        }

        /// <summary>
        /// Right-to-left layout on the control returns the RTL flags at once. Otherwise they are
        /// set only if the current UI culture reads right to left, and a left-to-right culture
        /// gives 0.
        /// </summary>
        private static MessageBoxOptions GetMessageBoxOptions(Control control)
        {
            MessageBoxOptions options = 0;
            if (control != null && control.RightToLeft == RightToLeft.Yes)
            {
                return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            return options;
        }
    }
}
