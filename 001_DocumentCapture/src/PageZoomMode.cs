namespace DocumentCapture
{
    /// <summary>
    /// ページの拡大表示を定義する
    /// </summary>
    public enum PageZoomMode
    {
        /// <summary>
        /// ページ全体のサイズを表示
        /// </summary>
        Height_Fit,
        /// <summary>
        /// ページの幅にフィット
        /// </summary>
        Width_Fit,
        /// <summary>
        /// 最大の大きさのページ全体の大きさにフィット
        /// </summary>
        Page_Fit,
        /// <summary>
        /// 拡大表示にしない
        /// </summary>
        Actual_Size,
    }
}
