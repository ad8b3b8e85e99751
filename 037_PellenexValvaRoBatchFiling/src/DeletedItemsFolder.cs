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
  }
}
