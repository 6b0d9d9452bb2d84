/*
 * Moves files to and from an S3-compatible bucket and prepares them locally: a file can be zipped,
 * encrypted with Rijndael under a key built from PASSWORD, uploaded, and later downloaded into a
 * folder and optionally unzipped. The two async transfer methods do not throw on S3 service
 * errors; they return "OK" on success or the exception message on failure. Each wraps its work in
 * a pair of SwitchCursor calls, so the wait cursor shows during the transfer.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Amazon.S3;
using Amazon.S3.Model;
using System.Net;
using Amazon.S3.Transfer;
using System.Threading.Tasks;
using Amazon.Runtime;

namespace IXRORIO
{
    public static class Wasabi
    {
        /// <summary>
        /// Both the Rijndael key and the IV are these characters' UTF-16 bytes, so each character
        /// gives 2 bytes. The same array must fill the 16-byte IV and be a valid key, so only an
        /// 8-character value (16 bytes, a 128-bit key) works.
        /// </summary>
        private static string PASSWORD = "CHANGEME";

        /// <summary>
        /// UPLOAD
        /// </summary>
        /// <param name="client"></param>
        /// <param name="bucketName"></param>
        /// <param name="objectName"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static async Task<string> UploadObjectFromFileAsync(IAmazonS3 client, string companyName, string bucketName, string objectName, string filePath)
        {
            // The cursor is toggled here and again in finally, so it is restored whether the
            // upload succeeds, returns an S3 error message or throws.
            SwitchCursor();

            try
            {
                // The key joins companyName and objectName with nothing between them, so any
                // folder separator must already be in one of them: "org1/" plus "db.zip" gives
                // "org1/db.zip". ContentType is text/plain whatever the file holds.
                var putRequest = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = companyName + objectName,
                    FilePath = filePath,
                    ContentType = "text/plain"
                };

                await client.PutObjectAsync(putRequest);

                return "OK";
            }
            catch (AmazonS3Exception ex)
            {
                // Only S3 service errors become a returned message; other exception types still
                // reach the caller, after the cursor is restored.
                return ex.Message;
            }
            finally
            {
                SwitchCursor();
            }
        }

        /// <summary>
        /// DOWNLOAD
        /// </summary>
        /// <param name="client"></param>
        /// <param name="bucketName"></param>
        /// <param name="objName"></param>
        /// <param name="targetDir"></param>
        /// <returns></returns>
        public static async Task<string> DownloadFile(IAmazonS3 client, string bucketName, string objName, string targetDir, string unZip, string deCrypt)
        {
            SwitchCursor();

            try
            {                                
                string fileName = string.Empty;

                GetObjectRequest getObjectRequest = new GetObjectRequest();
                getObjectRequest.BucketName = bucketName;
                getObjectRequest.Key = objName;

                // Only the part after the last slash names the local file, so key
                // "org1/2020/db.zip" lands in targetDir as "db.zip"; a key without a slash is used
                // whole.
                if (objName.Contains("/"))
                {
                    fileName = objName.Substring(objName.LastIndexOf("/") + 1);
                }
                else
                {
                    fileName = objName;
                }

                GetObjectResponse response = await client.GetObjectAsync(getObjectRequest);

                if (response.HttpStatusCode == HttpStatusCode.OK)
                {
                    // The whole object is buffered in memory in 8192-byte reads before anything is
                    // written, so memory use grows with the object size.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        BufferedStream responseStream = new BufferedStream(response.ResponseStream);

                        byte[] buffer = new byte[8192];

                        int bytesRead;

                        while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memoryStream.Write(buffer, 0, bytesRead);
                        }

                        string finalPath = Path.Combine(targetDir, fileName);

                        if (File.Exists(finalPath))
                        {
                            File.Delete(finalPath);
                        }

                        FileStream newFile = new FileStream(finalPath, FileMode.Create);

                        // The stream must be rewound, because after the copy loop its position is
                        // at the end and CopyTo would write nothing.
                        memoryStream.Position = 0;
                        memoryStream.CopyTo(newFile);

                        newFile.Close();

                        // Unzipping needs unZip to be exactly "Y" and the extension to be exactly
                        // lowercase ".zip", since both comparisons are case-sensitive. The archive
                        // itself stays in targetDir next to what is extracted.
                        if (unZip == "Y" && Path.GetExtension(finalPath) == ".zip")
                        {
                            DeCompressFile(finalPath, targetDir);
                        }
                    }

                    // The prompt runs before "OK" is returned, so the task completes only after
                    // the user answers; Yes opens targetDir in Explorer.
                    var res = MessageBox.Show("Download was successful. " + Environment.NewLine + "Would you like to open file location?", "SOLRENEX Downloader", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (res == DialogResult.Yes)
                    {
                        Process.Start("explorer.exe", targetDir);
                    }

                    return "OK";
                }

                // This is reached when the status is anything but 200; nothing is written to disk
                // in that case.
                return "Something went wrong";
            }
            catch (AmazonS3Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                SwitchCursor();
            }
        }

        /// <summary>
        /// ENCRYPT
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outputFile"></param>
        public static void EncryptFile(string inputFile, string outputFile)
        {
            try
            {
                if (File.Exists(outputFile)){ File.Delete(outputFile); }

                byte[] key = new UnicodeEncoding().GetBytes(PASSWORD);
                // Disposal runs innermost first: fs_in closes, then cryptStream writes the final
                // padded block into fs_out. fs_out must therefore be declared outside cryptStream,
                // or that last write would hit a closed stream.
                using (FileStream fs_out = new FileStream(outputFile, FileMode.Create))
                using (RijndaelManaged RMCrypto = new RijndaelManaged())
                using (CryptoStream cryptStream = new CryptoStream(fs_out, RMCrypto.CreateEncryptor(key, key), CryptoStreamMode.Write))
                using (FileStream fs_in = new FileStream(inputFile, FileMode.Open))
                {
                    int data;

                    while ((data = fs_in.ReadByte()) != -1)
                    {
                        cryptStream.WriteByte((byte)data);
                    }
                }
            }
            catch
            {
                // The caller gets the error, with no partial file left in its place.
                if (File.Exists(outputFile)) { File.Delete(outputFile); }
                throw;
            }
        }

        /// <summary>
        /// DECRYPT
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outputFile"></param>
        public static void DecryptFile(string inputFile, string outputFile)
        {
            try
            {
                if (File.Exists(outputFile)) { File.Delete(outputFile); }

                byte[] key = new UnicodeEncoding().GetBytes(PASSWORD);
                // Decryption needs the same key, IV and default padding as EncryptFile. Other
                // input usually fails at the final block with a CryptographicException, which the
                // catch below handles by deleting the output and rethrowing.
                using (FileStream fs_in = new FileStream(inputFile, FileMode.Open))
                using (RijndaelManaged RMCrypto = new RijndaelManaged())
                using (CryptoStream cryptStream = new CryptoStream(fs_in, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read))
                using (FileStream fs_out = new FileStream(outputFile, FileMode.Create))
                {
                    int data;

                    while ((data = cryptStream.ReadByte()) != -1)
                    {
                        fs_out.WriteByte((byte)data);
                    }
                }
            }
            catch
            {
                // The caller gets the error, with no truncated file left in its place.
                if (File.Exists(outputFile)) { File.Delete(outputFile); }
                throw;
            }
        }

        public static void CompressFile(string sourceFileName, string target)
        {            
            // A missing source file makes the method return without doing anything and without
            // raising an error.
            if (File.Exists(sourceFileName))
            {
                // The archive path is target with its extension changed to .zip, while the entry
                // keeps target's own file name. For example, source "tmp\db.enc" with target
                // "out\db.bak" gives archive "out\db.zip", which holds entry "db.bak" with the
                // source's bytes.
                string targetZip = Path.ChangeExtension(target, ".zip");

                // ZipArchiveMode.Create requires a new file, so any old archive at that path is
                // removed first.
                if (File.Exists(targetZip)) { File.Delete(targetZip); }

                using (ZipArchive archive = ZipFile.Open(targetZip, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(sourceFileName, Path.GetFileName(target));
                }
            }
        }

        public static void DeCompressFile(string sourceFileName, string folderPath)
        {
            // Extraction throws an IOException if a file with an entry's name already exists in
            // folderPath.
            ZipFile.ExtractToDirectory(sourceFileName, folderPath);
        }

        private static void SwitchCursor()
        {
            // This works as a toggle: from Default or Hand it switches to the wait cursor, and
            // from any other cursor it switches to Default. Calls must come in pairs to return to
            // the starting cursor.
            if (Cursor.Current == Cursors.Default || Cursor.Current == Cursors.Hand)
            {
                Cursor.Current = Cursors.WaitCursor;
            }
            else
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
