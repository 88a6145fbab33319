using System.Windows.Forms;
using Mivolix.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Applies job separation and recognition naming filters to the pages before a save.
    /// Recognition is not offered, so no filter is ever set and the pages stay as they are.
    /// </summary>
    internal class JobSeparationFilterManager
    {
        public JobSeparationFilterManager(ImageDatabase database)
        {
        }

        /// <summary>
        /// With no filter there is nothing to apply: OK, and the pages are unchanged.
        /// </summary>
        public DialogResult ProcessFilter(IImageFilterSetting jobSeparation, IImageFilterSetting rename, IRecognitionResultWindow window)
        {
            return DialogResult.OK;
        }

        /// <summary>
        /// No filter runs, so there is no result to confirm.
        /// </summary>
        public static DialogResult ShowFilterResultConfirmation(IWin32Window owner, IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
        {
            return DialogResult.OK;
        }
    }
}
