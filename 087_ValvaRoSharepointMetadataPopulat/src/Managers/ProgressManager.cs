/*
 * Keeps a modified-time window in a JSON progress file under local app data. Initialize creates
 * the folder and seeds the file if it is absent. Read and Write load and replace the whole
 * Progress object. ResetRequired reports when the cursor has reached the window's end. Reset then
 * slides the window, so the next pass covers only what changed since the previous pass began.
 */
using ValvaRo.Sharepoint.MetadataPopulator.Models;
using Newtonsoft.Json;
using Pellenex.Diagnostics;
using System;
using System.IO;

namespace ValvaRo.Sharepoint.MetadataPopulator.Managers
{
    public class ProgressManager
    {
        private readonly string filePath = Environment.ExpandEnvironmentVariables(@"%localappdata%\ValvaRo\Data\SharepointMetadataPopulator\progress.json");
        public ProgressManager()
        {
        }

        public void Initialize()
        {
            CreateDirectoryIfRequired();
            CreateFileIfRequired();

            Logger.Instance.Log("Using progress file", filePath, ReportLevelType.Information);
        }

        public Progress Read()
        {
            return JsonConvert.DeserializeObject<Progress>(File.ReadAllText(filePath));
        }

        public void Write(Progress progress)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(progress));
        }

        public bool ResetRequired(Progress progress)
        {
            // The check is inclusive, so a cursor exactly equal to the end already counts as
            // finished.
            return progress.CurrentLastModifiedTime <= progress.EndLastModifiedTime;
        }

        public Progress Reset(Progress progress)
        {
            // The end must copy the start before the start is overwritten. For example, with a
            // start of 10:00 and an end of 08:00, the new end is 10:00, and both the start and the
            // cursor become now.
            progress.EndLastModifiedTime = progress.StartLastModifiedTime;
            progress.StartLastModifiedTime = DateTime.Now;
            progress.CurrentLastModifiedTime = progress.StartLastModifiedTime;
            return progress;
        }

        private void CreateDirectoryIfRequired()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        private void CreateFileIfRequired()
        {
            if (!File.Exists(filePath))
            {
                // A MaxValue cursor with a MinValue end makes the first pass unbounded; ResetRequired
                // stays false until the cursor reaches MinValue. The start is now, so the next window
                // ends where this one began.
                Progress progress = new Progress { StartLastModifiedTime = DateTime.Now, CurrentLastModifiedTime = DateTime.MaxValue, EndLastModifiedTime = DateTime.MinValue };
                File.WriteAllText(filePath, JsonConvert.SerializeObject(progress));
            }
        }
    }
}
