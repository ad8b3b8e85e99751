namespace Pellenex.ValvaRo.BatchFiling
{
  public sealed class DeletedItemsFolder
  {
    /// <summary>
    /// Private, so the class can never be instantiated.
    /// </summary>
    private DeletedItemsFolder()
    {
      // No-op - this is a utility class.
    }

    /// <summary>
    /// The folder the batch filer moves filed messages to (HKCU\Software\brineLix\ValvaRo\Batch Filer
    /// "DeletedItemsFolder", a folder path); empty for the store's own Deleted Items.
    /// </summary>
    public static string Build()
    {
      using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo\Batch Filer"))
      {
        return (key?.GetValue("DeletedItemsFolder") as string) ?? string.Empty;
      }
    }
  }
}
