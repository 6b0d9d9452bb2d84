/*
 * Deletes aged backup objects from an S3-compatible bucket. RunRemoval first calls ReadINI, which
 * loads the endpoint and credentials from cldconf.ini beside the executable and decrypts each with
 * DecryptValue. The bucket, job name, day count, SMS number and log path are public static fields
 * that the caller must set before RunRemoval runs. RunRemoval then lists the bucket page by page
 * and deletes matching objects older than the day count. Results go to the log through CreateLog,
 * and failures also send an SMS through NOTIFICATOR.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace IXRORIO
{
    /*
     * Removes the old backup copies in the cloud based on a given number of days
     * CLDREMR = cloud remover
     *
     * Required:
     *          AWS SDK for .Net
     *          cldconf.ini file
     */
    public static class CLDREMR
    {
        /// <summary>
        /// Combined with the content text to prefix SMS messages, giving the assembly name followed
        /// by ". ".
        /// </summary>
        private static string SOURCE_NAME = "Source: " + Assembly.GetExecutingAssembly().GetName().Name + ". ";
        private static string SERVICE_URL = string.Empty;
        private static string ACCESS_KEY = string.Empty;
        private static string SECRET_KEY = string.Empty;

        public static string BUCKET_NAME = string.Empty;
        public static string CLIENT_NAME = string.Empty;
        public static string JOB_NAME = string.Empty;
        public static string NUM_DAYS = string.Empty;
        public static string SMS_NUM = string.Empty;

        private static string MESSAGE = string.Empty;
        private static string EXPIRATION_DATE = string.Empty;

        /// <summary>
        /// cldconf.ini is looked up in this folder, the folder of the running assembly, not in the
        /// current working directory.
        /// </summary>
        private static string EXE_DIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string LOG_PATH = string.Empty;

        /// <summary>
        /// Returns true only when the configuration was read and the listing and deletion loop
        /// finished without an exception.
        /// </summary>
        public static async Task<bool> RunRemoval()
        {
            // This is the only await; the S3 calls below are synchronous and run on the caller's
            // continuation.
            await Task.Delay(1);

            bool result = false;

            try
            {
                if (ReadINI())
                {
                    CreateLog("Start Timestamp: ", DateTime.Now.ToString());

                    // Set before any deletion, so the same success text is logged whether or not
                    // any object was removed.
                    MESSAGE = "Old backup copies were successfully removed from the cloud bucket '" + BUCKET_NAME + "'.";

                    BasicAWSCredentials credentials = new BasicAWSCredentials(ACCESS_KEY, SECRET_KEY);

                    AmazonS3Config config = new AmazonS3Config
                    {
                        ServiceURL = SERVICE_URL,
                        ForcePathStyle = true,
                        UseHttp = SERVICE_URL.StartsWith("http://")
                    };

                    var client = new AmazonS3Client(credentials, config);

                    var request = new ListObjectsRequest
                    {
                        BucketName = BUCKET_NAME
                    };

                    // A single request object is reused, and its Key is overwritten for each
                    // object deleted.
                    var deleteRequest = new DeleteObjectRequest
                    {
                        BucketName = BUCKET_NAME
                    };

                    ListObjectsResponse response;
                    do
                    {
                        response = client.ListObjects(request);

                        if (response != null && response.S3Objects != null)
                        {
                            foreach (var entry in response.S3Objects)
                            {
                                // Configuration (.ini) and licence (.lic) objects are never
                                // deleted. Contains is case-sensitive, and an empty JOB_NAME
                                // matches every key.
                                if (Path.GetExtension(entry.Key) != ".ini" && Path.GetExtension(entry.Key) != ".lic" && entry.Key.Contains(JOB_NAME))
                                {
                                    // NUM_DAYS is converted on every entry. An empty value throws
                                    // a FormatException, which ends the run in the catch block.
                                    // With "30", an object last modified 31 days ago is deleted
                                    // and one modified 29 days ago is kept.
                                    if (entry.LastModified < DateTime.Now.Subtract(TimeSpan.FromDays(Convert.ToInt32(NUM_DAYS))))
                                    {
                                        deleteRequest.Key = entry.Key;
                                        client.DeleteObject(deleteRequest);
                                    }
                                }
                            }

                            // The next page starts after this page's last key.
                            if (response.IsTruncated == true && response.S3Objects.Count > 0)
                                request.Marker = response.NextMarker ?? response.S3Objects[response.S3Objects.Count - 1].Key;
                        }
                    }
                    while (response != null && response.IsTruncated == true);

                    // Failure to delete stops the loop, but objects already deleted stay deleted.
                    CreateLog("Passport CloudSave™ - SOLRENEX Cloud Remover: ", MESSAGE);

                    result = true;
                }
                else
                {
                    CreateLog("Passport CloudSave™ - SOLRENEX Cloud Remover: Removing cloud backup copies error.", "Timestamp: " + DateTime.Now.ToString() + ".");

                    // The SMS is skipped when no number is set or the number is the literal "N/A".
                    if (!string.IsNullOrEmpty(SMS_NUM) && SMS_NUM != "N/A")
                    {
                        NOTIFICATOR.ACTION = "sms";
                        NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                        NOTIFICATOR.CONTENT = SOURCE_NAME + ": Passport CloudSave™ - Error proccesing cldconf.ini file. For more info check log file.";
                        NOTIFICATOR.SUBJECT = "Passport CloudSave™ -Error";
                        // Wait blocks until the notification is sent. The NOTIFICATOR fields must
                        // be assigned before this call because SendNotification reads its shared
                        // static state.
                        NOTIFICATOR.SendNotification().Wait();
                    }
                }
            }
            catch (Exception error)
            {
                result = false;

                CreateLog("Passport CloudSave™ - SOLRENEX Cloud Remover: Removing cloud backup copies error.", error.Message + "; " + error.StackTrace + ". Timestamp: " + DateTime.Now.ToString());

                if (!string.IsNullOrEmpty(SMS_NUM) && SMS_NUM != "N/A")
                {
                    NOTIFICATOR.ACTION = "sms";
                    NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                    NOTIFICATOR.CONTENT = SOURCE_NAME + ": Passport CloudSave™ - Error removing old backup files. For more info check log file.";
                    NOTIFICATOR.SUBJECT = "Passport CloudSave™ - Error";
                    NOTIFICATOR.SendNotification().Wait();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true whenever the file exists and every matching line decrypts, even if a key is
        /// missing, in which case that field keeps its earlier value.
        /// </summary>
        private static bool ReadINI()
        {
            bool result = true;

            try
            {
                if (File.Exists(Path.Combine(EXE_DIR, "cldconf.ini")))
                {
                    using (StreamReader readConfigFile = new StreamReader(Path.Combine(EXE_DIR, "cldconf.ini")))
                    {
                        string line = string.Empty;

                        while ((line = readConfigFile.ReadLine()) != null)
                        {
                            // Lines are matched only by prefix. The Substring skips the name plus
                            // one separator character, so "SERVICE_URL=abc" yields "abc".
                            if (line.StartsWith("SERVICE_URL"))
                            {
                                SERVICE_URL = DecryptValue(line.Substring(12));
                            }
                            // ACCESS_KEY and SECRET_KEY are both ten characters, so 11 skips the
                            // name and its separator. A bare "ACCESS_KEY" line makes Substring
                            // throw, and the catch turns that into false.
                            if (line.StartsWith("ACCESS_KEY"))
                            {
                                ACCESS_KEY = DecryptValue(line.Substring(11));
                            }
                            if (line.StartsWith("SECRET_KEY"))
                            {
                                SECRET_KEY = DecryptValue(line.Substring(11));
                            }
                        }
                    }
                }
                else
                {
                    result = false;

                    CreateLog("Could not find cldconf.ini file.", "Passport CloudSave™ - SOLRENEX UPLOADER Application Error.");
                }
            }
            catch (Exception error)
            {
                // Decryption errors from DecryptValue, such as bad Base64, bad padding or an empty
                // value, end up here as well.
                result = false;

                CreateLog("Could not process cldconf.ini file.", "Passport CloudSave™ - SOLRENEX UPLOADER Application Error: " + error.Message + ".");
            }

            return result;
        }

        /// <summary>
        /// Decrypts a given string value
        /// </summary>
        public static string DecryptValue(string value)
        {
            // An empty value, for example from a line such as "SECRET_KEY=", is rejected here
            // before decoding.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("The string which needs to be decrypted can not be null.\r\n" +
                                            "One or more configuration parameters are empty or not setup.");
            }

            byte[] keys = Encoding.ASCII.GetBytes("CHANGEME");

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            // The value is decoded from Base64, then decrypted with DES, using the same eight
            // bytes as both key and IV.
            CryptoStream stream = new CryptoStream(new MemoryStream(Convert.FromBase64String(value)),
                                   cryptoProvider.CreateDecryptor(keys, keys), CryptoStreamMode.Read);

            // The decrypted bytes are read back as text by the StreamReader's default encoding.
            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// This method creates a log file
        /// </summary>
        private static void CreateLog(string step, string content)
        {
            // LOG_PATH must be set by the caller, or the StreamWriter constructor throws.
            if (!File.Exists(LOG_PATH))
            {
                StreamWriter sw = new StreamWriter(LOG_PATH);
                sw.WriteLine(step);
                // Content is written without a trailing newline, so the next entry starts by
                // ending this line.
                sw.Write(content);
                sw.Close();
            }
            else
            {
                using (StreamWriter sw = File.AppendText(LOG_PATH))
                {
                    // This ends the previous entry's unterminated content line, so consecutive
                    // entries are separated by a line break rather than a blank line.
                    sw.WriteLine("");
                    sw.WriteLine(step);
                    sw.Write(content);
                    sw.Close();
                }
            }
        }
    }
}
