namespace DocumentCapture
{
    /// <summary>
    /// 回転効果の角度
    /// </summary>
    public enum RotationEffectAngle
    {
        /// <summary>
        /// なし
        /// </summary>
        None,
        /// <summary>
        /// 時計回りに90度
        /// </summary>
        Clockwise,
        /// <summary>
        /// 反時計回りに90度
        /// </summary>
        CounterClockwise,
        /// <summary>
        /// 180度
        /// </summary>
        Rot180
    }
}
