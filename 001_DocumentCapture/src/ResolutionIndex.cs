namespace DocumentCapture
{
    /// <summary>Scan resolution: Low 200, Mid 300, High 600 dpi, or a custom value.</summary>
    internal enum ResolutionIndex
    {
        Low,
        Mid,
        High,
        Custom
    }
}
