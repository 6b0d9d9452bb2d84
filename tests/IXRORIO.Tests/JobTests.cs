/*
 * Runs whole commands through Program.Run against the local S3 service and SMTP server that the
 * shared StandIns fixture starts. Each test works in fresh temp folders and in buckets that
 * StandIns.Bucket recreates empty. Checks then cover the exit code and the files left behind, the
 * bucket keys, log text and the mail that the server printed. Tests of this collection share one
 * fixture and run one at a time, so a bucket name reused across runs is emptied first.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;

namespace IXRORIO.Tests
{
    /// <summary>
    /// The collection gives every test class in it the same StandIns instance, which xUnit passes
    /// to the constructor.
    /// </summary>
    [Collection("stand-ins")]
    public class JobTests
    {
        private readonly StandIns STAND_INS;

        public JobTests(StandIns standIns)
        {
            STAND_INS = standIns;
        }

        private static string[] Keys(string bucket)
        {
            // Asks for up to 1000 keys in one request and sorts them, so assertions do not depend
            // on listing order.
            using (AmazonS3Client client = StandIns.Client())
                return client.ListObjects(new ListObjectsRequest { BucketName = bucket, MaxKeys = 1000 }).S3Objects.Select(o => o.Key).OrderBy(k => k).ToArray();
        }

        [Fact]
        public void Zip_of_a_folder_keeps_relative_paths()
        {
            string source = Path.Combine(StandIns.TempDir(), "My Docs");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            string backups = StandIns.TempDir();
            File.WriteAllText(Path.Combine(backups, "Sales_full.bak"), "backup");

            // A lowercase command checks that commands are case-insensitive. The folder name's
            // space comes out as an underscore in the archive name, and entries keep their paths
            // relative to the folder.
            Assert.Equal(0, Program.Run(new[] { "zip", source, backups, "N/A" }));

            // The folder's archive does not hold the .bak file, so it stays.
            Assert.True(File.Exists(Path.Combine(backups, "Sales_full.bak")));
            string zip = Assert.Single(Directory.GetFiles(backups, "*.zip"));
            Assert.StartsWith("My_Docs_", Path.GetFileName(zip));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
        }

        [Fact]
        public void Zip_of_bak_files_is_named_by_the_prefix_and_removes_them()
        {
            string backups = StandIns.TempDir();
            File.WriteAllText(Path.Combine(backups, "Sales_full.bak"), "backup");

            // "N/A" as the folder means the .bak files in the backup folder are zipped.
            // "Sales_full.bak" names the archive by its part before the first underscore, so it
            // starts with "Sales_", and the .bak file is deleted once it is held in the zip.
            Assert.Equal(0, Program.Run(new[] { "ZIP", "N/A", backups, "N/A" }));

            string zip = Assert.Single(Directory.GetFiles(backups, "*.zip"));
            Assert.StartsWith("Sales_", Path.GetFileName(zip));
            Assert.Empty(Directory.GetFiles(backups, "*.bak"));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                Assert.Equal("Sales_full.bak", Assert.Single(archive.Entries).FullName);
        }

        [Fact]
        public void Failing_zip_of_a_bak_file_keeps_it()
        {
            string backups = StandIns.TempDir();
            File.WriteAllText(Path.Combine(backups, "Sales.bak"), "backup");

            // A single .bak file is named by the part before its first underscore; this one has none.
            Assert.Equal(1, Program.Run(new[] { "ZIP", "N/A", backups, "N/A" }));

            Assert.True(File.Exists(Path.Combine(backups, "Sales.bak")));
        }

        [Fact]
        public void Failing_zip_logs_and_sends_the_sms()
        {
            string backups = StandIns.TempDir();

            // A source folder that does not exist makes compression fail. The failure is logged to
            // backup.log in the backup folder and mailed to the number at the gateway domain from
            // configuration.
            Assert.Equal(1, Program.Run(new[] { "ZIP", Path.Combine(backups, "missing"), backups, "5550101" }));

            Assert.Contains("Error compressing backup files.", File.ReadAllText(Path.Combine(backups, "backup.log")));
            // Mail waits up to 10 s for the text, since the SMTP server prints its output
            // asynchronously.
            Assert.Contains("To: 5550101@sms.example.com", STAND_INS.Mail("5550101@"));
        }

        [Fact]
        public void Upload_sends_the_zips_of_a_folder_and_removes_them()
        {
            string bucket = StandIns.Bucket("upload-plain");
            string local = StandIns.TempDir();
            File.WriteAllText(Path.Combine(local, "one.zip"), "1");
            File.WriteAllText(Path.Combine(local, "two.zip"), "2");

            // "N/A" as the object name uploads every zip in the folder. "N" means no encryption.
            // Keys get the company prefix and the job name, and the local zips are deleted after
            // upload.
            Assert.Equal(0, Program.Run(new[] { "UPLOAD", bucket, "N/A", "docs", local, "N", "N/A" }));

            Assert.Equal(new[] { "contoso/docs/one.zip", "contoso/docs/two.zip" }, Keys(bucket));
            Assert.Empty(Directory.GetFiles(local, "*.zip"));
        }

        [Fact]
        public void Failed_upload_keeps_the_local_zip_and_exits_1()
        {
            string local = StandIns.TempDir();
            File.WriteAllText(Path.Combine(local, "one.zip"), "1");

            // A bucket that does not exist fails the upload, and the local zip is kept for another
            // try.
            Assert.Equal(1, Program.Run(new[] { "UPLOAD", "no-such-bucket", "N/A", "docs", local, "N", "N/A" }));

            // A file that cannot be encrypted is not uploaded in its place, nor left behind as a zip.
            string bucket = StandIns.Bucket("upload-failed");
            // With encryption on and a named zip that does not exist, nothing reaches the bucket,
            // and the folder still holds only its earlier zip.
            Assert.Equal(1, Program.Run(new[] { "UPLOAD", bucket, "missing.zip", "docs", local, "Y", "N/A" }));
            Assert.Empty(Keys(bucket));
            Assert.Equal(new[] { Path.Combine(local, "one.zip") }, Directory.GetFiles(local, "*.zip"));
        }

        [Fact]
        public void Encrypted_upload_downloads_back_to_the_original_bytes()
        {
            string bucket = StandIns.Bucket("upload-encrypted");
            string local = StandIns.TempDir();
            // 5000 bytes that cycle through all 256 values, so a round trip that changed any byte
            // would show.
            byte[] original = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(local, "data.zip"), original);

            Assert.Equal(0, Program.Run(new[] { "UPLOAD", bucket, "data.zip", "docs", local, "Y", "N/A" }));

            // Encrypted uploads go under an extra "encrypted/" segment, and the local zip is
            // removed.
            Assert.Equal(new[] { "contoso/docs/encrypted/data.zip" }, Keys(bucket));
            Assert.False(File.Exists(Path.Combine(local, "data.zip")));

            string target = Path.Combine(StandIns.TempDir(), "data.zip");
            // DOWNLOAD of the encrypted key writes the decrypted bytes back to the target path.
            Assert.Equal(0, Program.Run(new[] { "DOWNLOAD", bucket, "contoso/docs/encrypted/data.zip", target }));
            Assert.Equal(original, File.ReadAllBytes(target));
        }

        [Fact]
        public void Remove_takes_the_old_copies_of_one_job_only()
        {
            // More copies than one listing page holds.
            string bucket = StandIns.Bucket("remove", ("contoso/daily/a.zip", 10), ("contoso/daily/b.zip", 10), ("contoso/daily/c.zip", 10), ("contoso/weekly/b.zip", 10));
            string log = Path.Combine(StandIns.TempDir(), "remove.log");

            // Eight bytes is not it: each object has 10 bytes. With the service's two-key pages,
            // the three daily keys span two listing pages. "0" days makes every copy old enough,
            // yet weekly/b.zip stays although its file name matches a daily one, because only the
            // job's prefix counts.
            Assert.Equal(0, Program.Run(new[] { "REMOVE", bucket, "daily", "0", log, "N/A" }));

            Assert.Equal(new[] { "contoso/weekly/b.zip" }, Keys(bucket));
            Assert.Contains("successfully removed", File.ReadAllText(log));
        }

        [Fact]
        public void Delete_removes_one_object()
        {
            string bucket = StandIns.Bucket("delete", ("contoso/a.zip", 1), ("contoso/b.zip", 1));

            // DELETE takes the bucket and the full key, prefix included.
            Assert.Equal(0, Program.Run(new[] { "DELETE", bucket, "contoso/a.zip" }));

            Assert.Equal(new[] { "contoso/b.zip" }, Keys(bucket));
        }

        [Fact]
        public void Upload_without_cldconf_logs_and_sends_the_sms()
        {
            string ini = Path.Combine(StandIns.EXE_DIR, "cldconf.ini");
            string local = StandIns.TempDir();
            // cldconf.ini is moved away from the executable's folder and moved back in finally, so
            // later tests find it even if the assertion fails.
            File.Move(ini, ini + ".away");
            try
            {
                Assert.Equal(1, Program.Run(new[] { "UPLOAD", "any", "N/A", "docs", local, "N", "5550102" }));
            }
            finally
            {
                File.Move(ini + ".away", ini);
            }

            // The failure is logged in the upload folder, and the mail subject has a fixed form.
            Assert.Contains("Could not find cldconf.ini file.", File.ReadAllText(Path.Combine(local, "backup.log")));
            string mail = STAND_INS.Mail("5550102@");
            Assert.Contains("To: 5550102@sms.example.com", mail);
            Assert.Contains("Subject: Source: IXRORIO. : Error.", mail);
        }

        [Fact]
        public void Licence_refusal_stops_the_start_before_the_command()
        {
            string backups = StandIns.TempDir();
            File.WriteAllText(Path.Combine(backups, "Sales_full.bak"), "backup");
            // Main is private, so it is reached by reflection. The same arguments succeed through
            // Run alone in the test above, so exit code 1 and the missing zip show that the
            // licence check in Main stopped the run before ZIP.
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(1, main.Invoke(null, new object[] { new[] { "ZIP", "N/A", backups, "N/A" } }));

            Assert.Empty(Directory.GetFiles(backups, "*.zip"));
        }

        [Fact]
        public void Unknown_command_exits_2()
        {
            // An unknown command gives exit code 2 before any argument past the first is read.
            Assert.Equal(2, Program.Run(new[] { "NOPE" }));
        }
    }
}
