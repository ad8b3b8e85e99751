using System;
using System.IO;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using Pellenex.SnapnSend.Modules.ImagesRepository;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Snap'n'Send's snap folder, trimmed at exit to the snap cache limit.
    /// </summary>
    public class SnapnSendFilesTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "snapnsend-" + Guid.NewGuid().ToString("N"));

        public SnapnSendFilesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Snap(string name, int bytes, DateTime written)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, new byte[bytes]);
            File.SetLastWriteTime(path, written);
            return path;
        }

        [Fact]
        public void SizeLimit_KeepsTheNewestSnapsThatFit()
        {
            string newest = Snap("a.png", 100, DateTime.Now);
            string middle = Snap("b.png", 100, DateTime.Now.AddHours(-1));
            string oldest = Snap("c.png", 100, DateTime.Now.AddHours(-2));

            string errors;
            Assert.True(ImagesRepositoryModule.TrimImageCache(_folder, DiskCacheLimitType.Size, TimeSpan.Zero, 250, out errors));

            Assert.True(File.Exists(newest));
            Assert.True(File.Exists(middle));
            Assert.False(File.Exists(oldest));
        }

        [Fact]
        public void TimeLimit_DeletesTheSnapsOlderThanIt()
        {
            string recent = Snap("a.png", 10, DateTime.Now.AddDays(-1));
            string old = Snap("b.png", 10, DateTime.Now.AddDays(-8));

            string errors;
            Assert.True(ImagesRepositoryModule.TrimImageCache(_folder, DiskCacheLimitType.Time, TimeSpan.FromDays(7), 0, out errors));

            Assert.True(File.Exists(recent));
            Assert.False(File.Exists(old));
        }
    }
}
