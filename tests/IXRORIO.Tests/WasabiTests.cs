/*
 * Calls the Wasabi helpers and CLDSVC.GetItemsList directly, against the local S3 service from the
 * shared StandIns fixture. Upload answers "OK" or the service's error text instead of throwing.
 * Download saves and unpacks a zip and asks its question in a window that the test answers.
 * Encryption and compression are checked by round trips, with one encrypted object fetched raw
 * from the bucket and decrypted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;

namespace IXRORIO.Tests
{
    [Collection("stand-ins")]
    public class WasabiTests
    {
        /// <summary>
        /// 3000 bytes of i × 7 cut to a byte, a varied pattern that shows any change made by
        /// compression or encryption.
        /// </summary>
        private static readonly byte[] DATA = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();

        private static string WriteFile(string dir, string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public async Task Upload_puts_the_object_under_the_company_and_answers_ok()
        {
            string bucket = StandIns.Bucket("wasabi-upload");
            string file = WriteFile(StandIns.TempDir(), "notes.txt", DATA);

            using (AmazonS3Client client = StandIns.Client())
            {
                // The company prefix is put in front of the key, so the object is found under
                // "contoso/docs/notes.txt" with the file's full length.
                Assert.Equal("OK", await Wasabi.UploadObjectFromFileAsync(client, "contoso/", bucket, "docs/notes.txt", file));
                Assert.Equal(DATA.Length, client.GetObjectMetadata(bucket, "contoso/docs/notes.txt").ContentLength);
            }
        }

        [Fact]
        public async Task Upload_to_a_missing_bucket_answers_the_service_message()
        {
            string file = WriteFile(StandIns.TempDir(), "notes.txt", DATA);

            using (AmazonS3Client client = StandIns.Client())
                Assert.Equal("The specified bucket does not exist", await Wasabi.UploadObjectFromFileAsync(client, "contoso/", "no-such-bucket", "notes.txt", file));
        }

        [Fact]
        public async Task Download_unzips_into_the_folder_and_asks_to_open_it()
        {
            string zip = Path.Combine(StandIns.TempDir(), "docs.zip");
            // CompressFile with the target "docs.bin" writes docs.zip beside it, holding one entry
            // named docs.bin, which is the zip uploaded below.
            Wasabi.CompressFile(WriteFile(Path.GetDirectoryName(zip), "docs.bin", DATA), Path.Combine(Path.GetDirectoryName(zip), "docs.bin"));
            string bucket = StandIns.Bucket("wasabi-download");
            string target = StandIns.TempDir();
            string question = null;

            using (AmazonS3Client client = StandIns.Client())
            {
                client.PutObject(new PutObjectRequest { BucketName = bucket, Key = "contoso/docs/docs.zip", FilePath = zip });

                // Answers the window that opens during the download by clicking its "No" button,
                // and records the window's title.
                StandIns.OnWindow(box =>
                {
                    question = box.Text;
                    box.Controls.OfType<Button>().First(b => b.Text.Contains("No")).PerformClick();
                });

                // With "Y" and "N" as its last arguments, the call saves the zip into target and
                // also unpacks its entry there. The download runs on a pool thread.
                Assert.Equal("OK", await Task.Run(() => Wasabi.DownloadFile(client, bucket, "contoso/docs/docs.zip", target, "Y", "N")));
            }

            Assert.Equal("SOLRENEX Downloader", question);
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(target, "docs.zip")));
            Assert.Equal(DATA, File.ReadAllBytes(Path.Combine(target, "docs.bin")));
        }

        [Fact]
        public void Decrypt_reverses_encrypt_and_reads_an_encrypted_upload()
        {
            string dir = StandIns.TempDir();
            // The sealed bytes must differ from the plain ones, and decrypting them must give the
            // plain bytes back.
            Wasabi.EncryptFile(WriteFile(dir, "plain.bin", DATA), Path.Combine(dir, "sealed.bin"));
            Wasabi.DecryptFile(Path.Combine(dir, "sealed.bin"), Path.Combine(dir, "opened.bin"));
            Assert.NotEqual(DATA, File.ReadAllBytes(Path.Combine(dir, "sealed.bin")));
            Assert.Equal(DATA, File.ReadAllBytes(Path.Combine(dir, "opened.bin")));

            string bucket = StandIns.Bucket("wasabi-encrypted");
            WriteFile(dir, "job.zip", DATA);
            // "Y" encrypts the upload. The object fetched raw from the bucket then decrypts with
            // DecryptFile, so uploads use the same format as EncryptFile.
            Assert.Equal(0, Program.Run(new[] { "UPLOAD", bucket, "job.zip", "docs", dir, "Y", "N/A" }));
            using (AmazonS3Client client = StandIns.Client())
            using (GetObjectResponse response = client.GetObject(bucket, "contoso/docs/encrypted/job.zip"))
                response.WriteResponseStreamToFile(Path.Combine(dir, "cloud.bin"));

            Wasabi.DecryptFile(Path.Combine(dir, "cloud.bin"), Path.Combine(dir, "cloud.zip"));
            Assert.Equal(DATA, File.ReadAllBytes(Path.Combine(dir, "cloud.zip")));
        }

        [Fact]
        public void Encrypt_and_decrypt_report_a_failure_to_the_caller()
        {
            string dir = StandIns.TempDir();

            // A missing source file throws FileNotFoundException to the caller instead of being
            // swallowed.
            Assert.Throws<FileNotFoundException>(() => Wasabi.EncryptFile(Path.Combine(dir, "missing.bin"), Path.Combine(dir, "sealed.bin")));
            // A file that was never encrypted does not decrypt.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Wasabi.DecryptFile(WriteFile(dir, "plain.bin", DATA), Path.Combine(dir, "opened.bin")));
        }

        /// <summary>
        /// The target name "archive.dat" becomes the entry name, and the archive itself is written
        /// with the extension changed to .zip, here archive.zip.
        /// </summary>
        [Fact]
        public void Compress_holds_the_file_under_the_target_name_and_decompress_unpacks_it()
        {
            string dir = StandIns.TempDir();
            string source = WriteFile(dir, "report.bak", DATA);

            Wasabi.CompressFile(WriteFile(dir, "old.bak", new byte[] { 1 }), Path.Combine(dir, "archive.dat"));
            // Compressing again to the same target replaces its archive.
            Wasabi.CompressFile(source, Path.Combine(dir, "archive.dat"));
            // The archive is unpacked into "out", where the entry keeps the name given as the
            // target.
            Wasabi.DeCompressFile(Path.Combine(dir, "archive.zip"), Path.Combine(dir, "out"));

            Assert.Equal(DATA, File.ReadAllBytes(Path.Combine(dir, "out", "archive.dat")));
        }

        [Fact]
        public void Items_list_has_one_row_per_zip()
        {
            // Only the .zip keys become rows, so cldconf.ini is left out.
            string bucket = StandIns.Bucket("items", ("contoso/a.zip", 2048), ("contoso/cldconf.ini", 10), ("contoso/b.zip", 10));

            var items = CLDSVC.GetItemsList(StandIns.SERVICE_URL, "testing", "testing", bucket);

            // Column 0 is the key and column 2 the size text: 2048 bytes shows as "2 KB" and 10
            // bytes as "10 B".
            Assert.Equal(new[] { "contoso/a.zip|2 KB", "contoso/b.zip|10 B" }, items.Select(i => i.SubItems[0].Text + "|" + i.SubItems[2].Text));
            // Column 1 must parse as a date; DateTime.Parse throws and fails the test otherwise.
            Assert.All(items, i => System.DateTime.Parse(i.SubItems[1].Text));
        }
    }
}
