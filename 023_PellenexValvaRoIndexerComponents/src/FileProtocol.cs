namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// The protocol of file share locations, as the file scanners and the index name it.
    /// </summary>
    public static class FileProtocol
    {
        public const string Name = "File";
    }
}
