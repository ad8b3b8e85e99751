using Pellenex.ValvaRo.ProjectWise;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// Class to help with all ProjectWise file requests
    /// </summary>
    public class ProjectWiseManager
    {
        /// <summary>
        /// This method delete the item from the vault.
        /// </summary>
        public static void DeleteItem(string filePath, string projectWiseLocation)
        {
            // A new Uploader is made for each call; nothing is kept between deletes.
            new Uploader().DeleteItem(filePath, projectWiseLocation);
        }
    }
}
