using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Listビュー上に描画するページの表示位置を管理する
    /// </summary>
    internal class PagePresentationManager
    {
        /// <summary>
        /// ページビュー中での各ページの間隔
        /// </summary>
        public const int PageItemMargin = 16;

        /// <summary>
        /// 見開き時のセンター位置
        /// </summary>
        public const int PageCenterMargin = 6;
    }
}
