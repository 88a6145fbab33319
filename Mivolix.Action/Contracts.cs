using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// One unit of work of an upload action: the files it is given, run by DoAction.
    /// </summary>
    public interface IAction
    {
        Guid Id { get; set; }
        string Name { get; set; }
        Guid TypeId { get; }
        void AddFile(IFileInfo fileInfo);
        bool Cancel();
        void DoAction();
        event ProgressChangedEventHandler ProgressChanged;
        void Save(string fileName);
        void SetParameter(string name, object value);
    }

    /// <summary>
    /// A file handed to an action.
    /// </summary>
    public interface IFileInfo
    {
        string FileName { get; }
    }

    /// <summary>
    /// Creates the actions of the type ids it supports, restoring them from the XML that IAction.Save wrote.
    /// </summary>
    public interface IActionFactory
    {
        bool IsSupportedType(Guid typeId);
        IAction Create(Guid typeId, string fileName);
        Guid[] GetSupportedTypeId();
    }

    /// <summary>
    /// Edits the list of stored actions of one type.
    /// </summary>
    public interface IActionSettingUI : IDisposable
    {
        IAction[] GetActions();
        void SetActions(IAction[] actions);
        DialogResult ShowSetting(IWin32Window owner);
    }

    /// <summary>
    /// The settings panel of one action, embedded in the transfer dialog.
    /// </summary>
    public interface IActionSettingUI2 : IDisposable
    {
        IAction Action { get; set; }
        Control CreateControl();
        IAction CreateAction();
        bool IsValidSetting { get; }
        event EventHandler SettingValueChanged;
    }

    /// <summary>
    /// Asks for the settings of an action just before it runs.
    /// </summary>
    public interface IActionRunnerUI : IDisposable
    {
        IAction SelectedAction { get; set; }
        DialogResult ShowSetting(IWin32Window owner);
    }

    public interface IActionSettingUIFactory
    {
        IActionSettingUI Create(Guid typeId);
        IActionRunnerUI CreateRunnerUI(Guid typeId);
    }

    public interface IActionSettingUIFactory2
    {
        IActionSettingUI2 Create(Guid typeId);
    }

    /// <summary>
    /// An error of an action that is shown to the user.
    /// </summary>
    [Serializable]
    public class ActionException : Exception
    {
        public ActionException(string message) : base(message)
        {
        }

        public ActionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public delegate void XmlElementFoundEventHandler();

    /// <summary>
    /// Reads the element the reader stands on, consuming it, and returns its text.
    /// </summary>
    public delegate string XmlElementProcessor(XmlReader reader);
}
