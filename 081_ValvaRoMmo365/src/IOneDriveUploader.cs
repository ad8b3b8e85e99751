/*
 * Contract for uploading a JSON string as a named OneDrive file.
 */
namespace ValvaRo.Mmo365
{
    public interface IOneDriveUploader
    {
        System.Threading.Tasks.Task UploadAsync(string fileName, string contentJson);
    }
}
