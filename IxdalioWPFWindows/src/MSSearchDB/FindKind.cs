namespace Ixdalio.WPF.Windows.MSSearchDB
{
    /// <summary>
    /// The kind of file a query asks the index for.
    /// </summary>
    public enum FindKind
    {
        Audio,
        Documents,
        Photo,
        Video,
        RecordedTV
    }

    [System.Flags]
    public enum QueryFlags
    {
        DontGetFileIcon = 1,
        And = 2,
        UseNativeThumbnails = 4
    }
}
