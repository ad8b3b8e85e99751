namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Cyredor.Search;

  /// <summary>
  /// Used to Create Index
  /// </summary>
  public sealed class IndexData
  {
    /// <summary>
    /// Instance of index
    /// </summary>
    private static volatile Index uniqueIndexDataInstance;

    /// <summary>
    /// syncRoot
    /// </summary>
    private static object syncRoot = new object();

    #region Constructor

    /// <summary>
    /// Private constructor to check multiple instances
    /// Prevents a default instance of the <see cref="IndexData" /> class from being created.
    /// </summary>
    private IndexData()
    {
    }

    #endregion Constructor

    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static Index Instance
    {
      get
      {
        // Double-checked locking: the volatile field lets the first check skip the lock once the
        // index exists, and the second check stops two threads both creating it.
        if (uniqueIndexDataInstance == null)
        {
          lock (syncRoot)
          {
            if (uniqueIndexDataInstance == null)
            {
              uniqueIndexDataInstance = global::ValvaRo.Search.Utilities.Index.Create();
            }
          }
        }

        return uniqueIndexDataInstance;
      }
    }

    #region Methods

    /// <summary>
    /// Releases the instance.
    /// </summary>
    public static void ReleaseInstance()
    {
      if (uniqueIndexDataInstance != null)
      {
        lock (syncRoot)
        {
          // The check is repeated under the lock so that two threads releasing at once cannot
          // dispose the same index twice.
          if (uniqueIndexDataInstance != null)
          {
            uniqueIndexDataInstance.Dispose();
            // Clearing the field makes the next Instance access create a new index.
            uniqueIndexDataInstance = null;
          }
        }
      }
    }

    #endregion Methods
  }
}
