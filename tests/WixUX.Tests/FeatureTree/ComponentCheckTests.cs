/*
 * Tests how TestRepository reads the repository users file and how it runs a shell command.
 * Encrypt builds a users file in the form getMongoCreds is expected to read. The theory runs that
 * file with keys shorter than, equal to and longer than 16 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Prism.Setup.UX.FeatureTree.Tests;
using Xunit;

namespace WixUX.Tests.FeatureTree
{
    public class ComponentCheckTests
    {
        private const string RepositoryIV = "ePtH5UDflH6YvSR0ihwkcQ==";

        private static string Encrypt(string text, byte[] key)
        {
            // Repeats or cuts the key to exactly 16 bytes. A 6-byte key gives bytes 0–5, 0–5, 0–3,
            // and a 32-byte key keeps only its first 16. The 6 and 32 cases pass only if
            // getMongoCreds shapes the key the same way.
            var fullKey = new byte[16];
            for (var i = 0; i < 16; i++) fullKey[i] = key[i % key.Length];
            using (var aes = Aes.Create())
            {
                var data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor(fullKey, Convert.FromBase64String(RepositoryIV)).TransformFinalBlock(data, 0, data.Length));
            }
        }

        [Theory]
        [InlineData(16)]
        [InlineData(6)]
        [InlineData(32)]
        public void RepositoryUsersFileGivesUserAndPassword(int keyLength)
        {
            var key = new byte[keyLength];
            // Seeding with the length gives each case the same key on every run.
            new Random(keyLength).NextBytes(key);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "key:" + Convert.ToBase64String(key) + ",repoUser:" + Encrypt("s3cret pass", key));
            try
            {
                Assert.Equal(new[] { "repoUser", "s3cret pass" }, TestRepository.getMongoCreds(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RepositoryShellThatStallsIsKilledAtTheTimeout()
        {
            WixUX.Tests.Burn.Start();
            var started = DateTime.UtcNow;

            // sleep would run for 10 seconds, but the time check below demands a return in under
            // 5. So the call must stop waiting on the process long before it ends.
            Assert.Equal(999, TestRepository.StartCmdProcess("/bin/sleep", "10", 500));
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void MalformedUsersFileThrows()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "no credentials here");
            try
            {
                Assert.ThrowsAny<Exception>(() => TestRepository.getMongoCreds(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
