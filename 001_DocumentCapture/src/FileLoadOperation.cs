namespace DocumentCapture
{
    public enum FileLoadOperation
    {
        //追加。
        Add,
        //挿入。
        Insert,
        //置き換え。
        Replace
    }
}
