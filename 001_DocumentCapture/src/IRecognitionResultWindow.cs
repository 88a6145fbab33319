using System.Windows.Forms;
using Mivolix.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Window that lets the user confirm what a recognition filter found.
    /// </summary>
    public interface IRecognitionResultWindow
    {
        DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator);
    }
}
