namespace DocumentCapture
{
    /// <summary>
    /// 文書の諸表示モードを定義する
    /// </summary>
    public enum PageViewStyle
    {
        /// <summary>
        /// 単一ページを連続モードで表示
        /// </summary>
        SinglePageContinuous,
        /// <summary>
        /// 見開きページを連続モードで表示
        /// </summary>
        TwoUpContinuous,
        /// <summary>
        /// 单一ページを表示
        /// </summary>
        SinglePage,
        /// <summary>
        /// 見開きページを表示
        /// </summary>
        TwoUp,
        /// <summary>
        /// 縦に二つ並んだページを表示
        /// </summary>
        VerticalTwoUp,
        /// <summary>
        /// 縦横二つ並んだページを表示
        /// </summary>
        FourUp,
    }
}
