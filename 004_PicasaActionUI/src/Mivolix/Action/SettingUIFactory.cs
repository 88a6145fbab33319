/*
 * Factories for the upload action's setting and runner UIs. typeId is not read, so every call
 * returns a new instance of the same form or control.
 */
using System;

using Mivolix.Action;
using PicasaActionUI;

namespace Mivolix.Action
{
	public class SettingUIFactory : IActionSettingUIFactory
	{		
		public IActionSettingUI Create(Guid typeId)
		{
            return new PicasaSettingForm();
        }

        public IActionRunnerUI CreateRunnerUI(Guid typeId)
        {
            // The runner UI is the detail form in runner mode, with the name panel hidden and OK
            // shown.
            return new PicasaDetailSettingForm {  ShowAsRunnerUI = true };
        }
   }

    public class SettingUIFactory2 : IActionSettingUIFactory2
    {
        #region IActionSettingUIFactory2 メンバ

        IActionSettingUI2 IActionSettingUIFactory2.Create(Guid typeId)
        {
            return new PicasaActionSettingsUI();
        }

        #endregion
    }
}
