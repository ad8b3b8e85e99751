/*
 * Describes one folder location by its name, folder id, description and path, set once through the
 * constructor.
 */
namespace ValvaRo.Quatator
{
    public class QuatatorLocation
    {
        #region Constructor

        public QuatatorLocation(string name, string folderId, string description, string folderPath)
        {
            Name        = name;
            FolderId    = folderId;
            Description = description;
            FolderPath  = folderPath;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Private setters make a location read-only after construction; changing a value means
        /// creating a new instance.
        /// </summary>
        public string Name          { get; private set; }

        public string FolderId      { get; private set; }

        public string Description   { get; private set; }

        public string FolderPath    { get; private set; }

        #endregion
    }
}
