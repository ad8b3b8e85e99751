using System;
using System.IO;
using System.Linq;
using System.Text;
using ValvaRo.MIP;
using Xunit;

namespace ValvaRo.Tests
{
    public class MipTests : IClassFixture<AuthStoreFolder>
    {
        private static readonly byte[] CompoundFile = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        private readonly string folder;

        public MipTests(AuthStoreFolder store)
        {
            folder = store.Folder;
        }

        private string Message(string name, string attachment)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, CompoundFile.Concat(Encoding.Unicode.GetBytes("IPM.Note " + attachment)).ToArray());
            return path;
        }

        [Fact]
        public void UnprotectWritesAMessageWithoutProtectionUnchanged()
        {
            string input = Message("plain.msg", "report.pdf");
            string output = Utils.GetTempFilePath(input);
            try
            {
                Protection.Unprotect(input, output);

                Assert.Equal(".msg", Path.GetExtension(output));
                Assert.Equal(File.ReadAllBytes(input), File.ReadAllBytes(output));
            }
            finally
            {
                Utils.DeleteFile(output);
            }
        }

        [Fact]
        public void ProtectedMessageAsksForTheMissingSignIn()
        {
            string input = Message("protected.msg", "message.rpmsg");
            string output = Path.Combine(folder, "out.msg");

            // No MIP sign-in yet: the row is created Unavailable, which is the cancelled state.
            Assert.Throws<MIPTokenNotProvidedException>(() => Protection.Unprotect(input, output));
            Assert.False(File.Exists(output));
        }
    }
}
