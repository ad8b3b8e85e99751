namespace Pellenex.SnapnSend.Infrastructure.GlobalEnums
{
    /// <summary>What a markup is exported as.</summary>
    public enum ExportType
    {
        Image,
        PDF
    }

    /// <summary>What a markup is sent by mail as.</summary>
    public enum EmailType
    {
        SSF,
        SSFLink,
        Image,
        ImageEmbeded,
        PDF
    }

    /// <summary>What bounds a cache folder on disk: nothing, the age of its files, or their total size.</summary>
    public enum DiskCacheLimitType
    {
        None,
        Time,
        Size
    }
}
