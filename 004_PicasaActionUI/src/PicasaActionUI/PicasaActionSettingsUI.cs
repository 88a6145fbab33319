/*
 * Adapts PicasaSettingControl to the IActionSettingUI2 contract. CreateControl has to run first,
 * because Action, CreateAction and IsValidSetting all read the control it creates. The control's
 * change event is passed on as SettingValueChanged, with this object as the sender.
 */
using System;
using Mivolix.Action;

namespace PicasaActionUI
{
    class PicasaActionSettingsUI : IActionSettingUI2
    {
        PicasaSettingControl control = null;

        #region IActionSettingUI2 Members

        public IAction Action
        {
            get
            {
                if (control != null)
                    return control.Action;
                return null;
            }
            set
            {
                // A value that is not a PicasaActionImpl fails the cast and is dropped by the
                // catch, as is any value set before CreateControl.
                try
                {
                    if (control != null && value != null)
                        control.Action = (Mivolix.DocumentCapture.Action.PicasaActionImpl) value;
                }
                catch
                {
                }
            }
        }

        public System.Windows.Forms.Control CreateControl()
        {
            control = new PicasaSettingControl();
            control.SettingsValueChanged += new EventHandler(picasaSettingChanged);
            return control;
        }

        void picasaSettingChanged(object sender, EventArgs e)
        {
            if (SettingValueChanged != null)
                SettingValueChanged(this, e);
        }

        /// <summary>
        /// Copies the control's current settings into a new action with a fresh Id and an empty
        /// Name. Without a control it returns a default action.
        /// </summary>
        public IAction CreateAction()
        {
            if (control != null)
            {
                Mivolix.DocumentCapture.Action.PicasaActionImpl action =
                    new Mivolix.DocumentCapture.Action.PicasaActionImpl(control.Action);
                action.Id = Guid.NewGuid();
                action.Name = String.Empty;
                return action;
            }
            return new Mivolix.DocumentCapture.Action.PicasaActionImpl();
        }

        public bool IsValidSetting
        {
            // Counts as valid once a login has stored an access token.
            get { return !String.IsNullOrEmpty(control.Action.AccessToken); }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IActionSettingUI2 Members

        public event EventHandler SettingValueChanged;

        #endregion
    }
}
