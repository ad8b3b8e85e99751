using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Practices.Composite.Events;
using Pellenex.SnapnSend.Infrastructure;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using Pellenex.SnapnSend.Modules.ImagesRepository;
using Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels;
using Pellenex.SnapnSendLib.Services;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Snap'n'Send's snap folder, trimmed at exit to the snap cache limit, and its markups repository.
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

        private class Messages : IMessageService
        {
            public readonly List<string> Errors = new List<string>();
            public void ShowMessage(string message) { }
            public void ShowWarning(string message) { }
            public void ShowError(string message) { lock (Errors) Errors.Add(message); }
        }

        [Fact]
        public void DeletingTheSelectedMarkups_GoesOnPastOneThatFails()
        {
            // The repository list as it loads it: a markup saved without a preview has an empty preview path.
            string withoutPreview = Snap("a.ssfx", 10, DateTime.Now);
            string markup = Snap("b.ssfx", 10, DateTime.Now), preview = Snap("b.png", 10, DateTime.Now);
            var messages = new Messages();
            var markups = new MarkupsViewModel(new EventAggregator(), messages, new GlobalCommandsProxy());
            markups.Items.Add(new MarkupViewModel(withoutPreview, string.Empty) { IsSelected = true });
            markups.Items.Add(new MarkupViewModel(markup, preview) { IsSelected = true });

            markups.DeleteCommand.Execute(null);

            Assert.False(File.Exists(withoutPreview));
            Assert.False(File.Exists(markup));
            Assert.False(File.Exists(preview));
            Assert.Empty(markups.Items);
        }
    }
}
