using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  ///  This manager file handles standard viewpoint and sharepoint collections.
  /// </summary>
  public class CollectionFileManager : FileManager
  {
    #region private fields
    /// <summary>
    /// Collection Dataset.
    /// </summary>
    protected DataSet dataSet;
    private CollectionType collectionType;
    #endregion

    #region Constructor
    protected CollectionFileManager(
          string fileName,
          CollectionType collectionType)
          : base(fileName)
    {
      this.collectionType = collectionType;
    }

    /// <summary>
    /// Builds the collection file manager.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="collectionType">Type of the collection.</param>
    /// <returns>Collection file manager</returns>
    public static CollectionFileManager BuildCollectionFileManager(string fileName, CollectionType collectionType)
    {
      // Unrecognised collection types fall back to the standard file manager.
      if (collectionType == CollectionType.sharepointcollection)
      {
        return new SharePointCollectionManager(fileName, collectionType);
      }
      else if (collectionType == CollectionType.standardFileCollection)
      {
        return new StandardCollectionFileManager(fileName, collectionType);
      }
      else if (collectionType == CollectionType.viewpointcollection)
      {
        return new ViewPointCollectionManager(fileName, collectionType);
      }
      return new StandardCollectionFileManager(fileName, collectionType);
    }
    #endregion Constructor

    /// <summary>
    /// Gets the table.
    /// </summary>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>DataTable data</returns>
    public static DataTable GetTable(string tableName)
    {
      // Every call reads the schema file again and returns a table from a new DataSet.
      DataTable dataTable = GetSchema().Tables[tableName];

      CheckParentRelation(dataTable);

      return dataTable;
    }

    /// <summary>
    /// Adds an empty row to the give table if there is a parent relation involved.
    /// </summary>
    /// <param name="table">The table that is to be checked for parent relations.</param>
    /// <returns><c>True</c> if databaletable contains records, <c>False</c> if it doesn't.</returns>
    public static bool CheckParentRelation(DataTable table)
    {
      // Only the first parent relation is checked.
      if (table.ParentRelations.Count > 0)
      {
        // get its parent table
        DataTable parentTable = table.ParentRelations[0].ParentTable;
        if (parentTable != null && parentTable.Rows.Count == 0)
        {
          // add one new row
          DataRow newRow = parentTable.NewRow();
          // Gives the parent table one placeholder row with key 0 so that child rows pointing at
          // it pass the relation constraint.
          newRow[0] = 0;
          parentTable.Rows.Add(newRow);
        }
      }

      // Always returns true, whether or not a row was added.
      return true;
    }

    /// <summary>
    /// Create the collection file by name
    /// </summary>
    /// <param name="fileName">
    /// File name to be saved.
    /// </param>
    public void Create(string fileName)
    {
      using (DataSet dstSchema = GetSchema())
      {
        // An empty lastWriteTimeOnLoad is passed because there is no earlier load to compare with.
        this.WriteCollectionFile(fileName, dstSchema, string.Empty);
      }
    }

    /// <summary>
    /// Get the filing locations for the given tables.
    /// </summary>
    /// <param name="tableName">
    /// Name of the table.
    /// </param>
    /// <returns>
    /// Filing locations.
    /// </returns>
    public ReadOnlyCollection<EditableFilingLocation> GetFilingLocations(string tableName)
    {
      // BuildDataSet is overridden by subclasses to fill dataSet; the base version does nothing,
      // so dataSet stays null here.
      this.BuildDataSet();

      return this.BuildFilingLocation(tableName);
    }

    /// <summary>
    /// Moves the collection.
    /// </summary>
    /// <param name="destFileFullPath">The dest file full path.</param>
    /// <param name="collectionType">Type of the collection.</param>
    /// <returns><c>True</c>if collection is moved else <c>False</c></returns>
    public bool MoveCollection(string destFileFullPath,CollectionType collectionType)
    {
      return this.MoveTo(destFileFullPath, collectionType);
    }

    /// <summary>
    /// Saves the filing locations.
    /// </summary>
    /// <param name="locations">The locations.</param>
    /// <param name="tableName">Name of the collection table.</param>
    /// <param name="lastWriteTimeOnLoad">File last write time in utc format.</param>
    /// <param name="filterIndex">
    /// Index of the filter used. 
    /// The fileable searchable fields will be excluded if selected filter is not viewpoint.
    /// </param>
    public void SaveFilingLocations(
          ReadOnlyCollection<EditableFilingLocation> locations,
          string tableName,
          string lastWriteTimeOnLoad,
          int filterIndex = 1)
    {
      // Build the dataset with the required table.
      this.BuildDataSet(locations, tableName, filterIndex);

      // Save dataset to file.
      this.WriteCollectionFile(this.FileName, this.dataSet, lastWriteTimeOnLoad);
    }

    /// <summary>
    /// Returns the Collection file schema
    /// </summary>
    /// <returns>dataSet object</returns>
    protected static DataSet GetSchema()
    {
      DataSet dataSetSchema = new DataSet();
      dataSetSchema.Locale = CultureInfo.InvariantCulture;

      // Every table layout comes from the schema file, so that file must exist when this runs.
      dataSetSchema.ReadXmlSchema(PathLocator.SchemaFile);

      return dataSetSchema;
    }
    /// <summary>
    /// Writes the collection file.
    /// </summary>
    /// <param name="collectionFile">The collection file.</param>
    /// <param name="dataSet">The data set.</param>
    /// <param name="lastWriteTimeOnLoad">The last write time on load.</param>
    protected virtual void WriteCollectionFile(string collectionFile, DataSet dataSet, string lastWriteTimeOnLoad)
    { }

    /// <summary>
    /// Event to trigger if the collection has been modified after loading
    /// </summary>
    public event EventHandler CollectionModifiedAfterLoad;

    private ReadOnlyCollection<EditableFilingLocation> BuildFilingLocation(string tableName)
    {
      return FilingLocations.Create(this.dataSet.Tables[tableName]);
    }

    private void BuildDataSet(ReadOnlyCollection<EditableFilingLocation> locations, string tableName, int filterIndex)
    {
      DataTable dataTable = this.dataSet.Tables[tableName];

      // Filter index 2 drops the columns used only by viewpoint collections; 1, the default, keeps
      // them.
      if (filterIndex == 2)
      {
        // remove the viewpoint exclusive columns before saving into the tmp collection file
        if (dataTable.Columns.Contains("fileable"))
        {
          dataTable.Columns.Remove("fileable");
        }

        if (dataTable.Columns.Contains("searchable"))
        {
          dataTable.Columns.Remove("searchable");
        }
      }

      // Check whether parent relation is there and add a row to parent table so that the data can be saved
      CheckParentRelation(dataTable);

      // Replace the data with the new table
      FilingLocations.Create(locations, ref dataTable);
    }
    /// <summary>
    /// Builds the data set.
    /// </summary>
    protected virtual void BuildDataSet()
    {
    }

    /// <summary>
    /// Moves the specified destination file directory path.
    /// </summary>
    /// <param name="destFileDirectoryPath">The destination file directory path.</param>
    /// <param name="collectionType">Type of the collection.</param>
    /// <returns><c> true</c> if file successfuly copied to new location otherwise <c> false</c></returns>
    protected virtual bool MoveTo(string destFileDirectoryPath, CollectionType collectionType)
    {
      // Base managers cannot move a collection, so this always returns false.
      return false;
    }
    /// <summary>
    /// Raises the Collection Modified Event
    /// </summary>
    protected void RaiseCollectionModifiedAfterLoadEvent()
    {
      this.RaiseEvent(this.CollectionModifiedAfterLoad);
    }
    /// <summary>
    /// Raises an event that has no event data.
    /// </summary>
    /// <param name="handler">
    /// The event handler to be invoked.
    /// </param>
    protected void RaiseEvent(EventHandler handler)
    {
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Gets the updated usage comment.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>
    /// Time stamp magic string i.e time , machine and user used for collection file updation(save)
    /// </returns>
    protected virtual string GetUpdatedUsageComment(string fileName)
    {
      return string.Empty;
    }

    /// <summary>
    /// Writes the temporary collection file.
    /// </summary>
    /// <param name="dataSet">
    /// The data set.
    /// </param>
    /// <param name="comment">The modified comment</param>
    /// <returns>
    /// Name of temp collection file
    /// </returns>
    protected static string WriteTempCollectionFile(DataSet dataSet, string comment)
    {
      // The empty temp file that GetTempFileName creates is removed; only its name, with
      // ".mmcollection" in place of ".tmp", is written to.
      string tempFile = Path.GetTempFileName();
      File.Delete(tempFile);
      tempFile = tempFile.Replace(".tmp", ".mmcollection");

      CollectionLogger.Instance.Log("Attempt to write temporary collection file", tempFile, Pellenex.Diagnostics.ReportLevelType.Success);
      var writerSettings = new System.Xml.XmlWriterSettings { Indent = true };
      XmlWriter writer = XmlWriter.Create(tempFile, writerSettings);
      // The usage history goes first as an XML comment, ahead of the data.
      writer.WriteComment(comment);
      dataSet.WriteXml(writer);
      writer.Flush();
      writer.Close();
      // The caller's DataSet is disposed here and must not be used again.
      dataSet.Dispose();

      return tempFile;
    }

    /// <summary>
    /// Trims the comment to have only to 20 lines of comment data.
    /// </summary>
    /// <param name="comment">The comment to be trimmed.</param>
    /// <returns>trimmed comment string</returns>
    protected static string TrimComment(string comment)
    {
      string trimmedCommentData = string.Empty;
      if (!string.IsNullOrEmpty(comment))
      {
        string[] comments = comment.Split(new char[] { ';' });
        // Keeps the last 21 segments split on ';'. For example, 25 segments keep segments 4 to 24,
        // dropping the oldest 4.
        if (comments != null && comments.Length > 21)
        {
          trimmedCommentData = string.Join(";", comments, comments.Length - 21, 21);
        }
        else
        {
          trimmedCommentData = comment;
        }
      }

      return trimmedCommentData;
    }

    /// <summary>
    /// Constructs the comment.
    /// </summary>
    /// <param name="comment">The comment to be updated.</param>
    /// <returns>Comment string i.e <c>"Username, time, User machine name"</c></returns>
    protected static string ConstructComment(string comment)
    {
      // An empty history starts with a newline, so the first entry sits on its own line.
      string updatedComment = string.IsNullOrEmpty(comment) ? Environment.NewLine : comment;
      // The time uses the current culture's format, in UTC. Each entry ends with ';' so that
      // TrimComment can count entries.
      string updateComment = "Modified by: " + Environment.UserName + " " + DateTime.Now.ToUniversalTime().ToString() + ";" + Environment.NewLine;
      updatedComment += updateComment;

      return TrimComment(updatedComment);
    }
  }
}
