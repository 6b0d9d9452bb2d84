/*
 * Static helpers that read a local configuration file, check a downloaded license, and move backup
 * archives to and from an S3-compatible store through the AWS SDK. Every cloud call first needs
 * ReadINI to fill the endpoint, keys and bucket names from cldconf.ini beside the executable.
 * LOCAL_PATH, which nothing in this class assigns, names the working folder for archives, the
 * license copy and backup.log. LicValidation runs ReadINI, fetches and parses the license, then
 * checks expiry and stored bytes. RunUpload encrypts first when ENCRYPT is "Y", and
 * DownloadFileAsync decrypts any key containing "encrypted". Results pass between methods through
 * the static fields, so each call depends on what earlier calls left there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.Windows.Forms.DataVisualization.Charting;

namespace IXRORIO
{
    /// <summary>
    /// All members are static, so one set of settings and results is shared by every caller in the
    /// process.
    /// </summary>
    public static class CLDSVC
    {
        /// <summary>
        /// Public settings the caller fills before a run; of these, only OBJECT_NAME and
        /// COMPANY_NAME are rewritten inside this class.
        /// </summary>
        public static string   BUCKET_NAME              = string.Empty;
        public static string   OBJECT_NAME              = string.Empty;
        /// <summary>
        /// Overwritten by ReadINI from the CLIENT_NAME line, lower-cased, and used as the first
        /// segment of every object key.
        /// </summary>
        public static string   COMPANY_NAME             = string.Empty;
        public static string   JOB_NAME                 = string.Empty;
        public static string   LOCAL_PATH               = string.Empty;
        /// <summary>
        /// An empty value or "N/A" turns off the text-message alerts sent on failures.
        /// </summary>
        public static string   SMS_NUM                  = string.Empty;
        /// <summary>
        /// Only the exact value "Y" makes UploadFileAsync encrypt before sending.
        /// </summary>
        public static string   ENCRYPT                  = string.Empty;
        public static string   DOWNLOAD_BUCKET          = string.Empty;
        /// <summary>
        /// Full local destination path for RunDownload; its folder also receives the temporary
        /// decrypted.zip.
        /// </summary>
        public static string   DOWNLOAD_FILE_NAME       = string.Empty;
        public static string   DOWNLOAD_KEY             = string.Empty;

        static string   SERVICE_URL                    = string.Empty;
        static string   ACCESS_KEY                     = string.Empty;
        static string   SECRET_KEY                     = string.Empty;
        /// <summary>
        /// Prefixes alert texts and already ends in ". ".
        /// </summary>
        static string   SOURCE_NAME                    = "Source: " + Assembly.GetExecutingAssembly().GetName().Name + ". ";
        static string   LOG_PATH                       = string.Empty;
        /// <summary>
        /// Folder of the running assembly, where ReadINI looks for cldconf.ini.
        /// </summary>
        static string   EXE_DIR                        = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Set by EncryptFile on success; UploadFileAsync deletes that file once the upload
        /// completes.
        /// </summary>
        static string   ENCRYPTED_FILE                 = string.Empty;
        static string   FILE                           = string.Empty;
        /// <summary>
        /// Licensed quota in gibibytes as text, decrypted from the STORAGE line of the license.
        /// </summary>
        public static string   STORAGE_SIZE             = string.Empty;
        /// <summary>
        /// Decrypted from the LICENSE line and parsed by CheckLicenseExpiration.
        /// </summary>
        static string   EXPIRATION_DATE                = string.Empty;
        /// <summary>
        /// Both bucket names come from cldconf.ini; the SQL bucket also holds the license at
        /// "&lt;company&gt;/cldSave.lic".
        /// </summary>
        static string   SQL_BUCKET_NAME                = string.Empty;
        static string   TOP_LEVEL_BUCKET_NAME          = string.Empty;

        /// <summary>
        /// Byte totals filled by CheckStorage from GetBucketData.
        /// </summary>
        static long?    SQL_BUCKET_SIZE                = 0;
        static long?    TLD_BUCKET_SIZE                = 0;

        /// <summary>
        /// Only ever set to true, so once a license line matches this machine it stays true for the
        /// rest of the process.
        /// </summary>
        static bool     REGISTERED                     = false;

        /// <summary>
        /// Distinct user names from the license's USER lines, rebuilt on each ReadLIC call.
        /// </summary>
        static List<string> ACCOUNT_ADMINS;
        //-----------------------------------------------------------------------------------------------------------------
        public static async Task<string> LicValidation()
        {
            string lic_status = null;

            // Order matters: ReadINI supplies the keys and bucket that DownloadLicAsync fetches
            // from, and DownloadLicAsync writes the cldSave.lic that ReadLIC parses and deletes.
            // The download result isn't checked; if it fails, ReadLIC logs the missing file and
            // the license fields keep their earlier values.
            ReadINI();
            await DownloadLicAsync();
            ReadLIC();

            // Results are "expired", "exceeded", "not_exceeded" or "not_registered"; an expired
            // license returns at once, so storage is not checked.
            lic_status = CheckLicenseExpiration();
            if (lic_status == "expired")
            {
                return lic_status;
            }

            lic_status = CheckStorage();

            // An unregistered machine overrides the storage result, so "exceeded" is replaced when
            // REGISTERED is false.
            if (!REGISTERED)
                lic_status = "not_registered";

            return lic_status;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static string CheckStorage()
        {
            // Adds the bytes in the SQL bucket and the top-level bucket and compares the sum with
            // the licensed quota; going over only logs a notice and returns "exceeded".
            string lic_status = "not_exceeded";

            SQL_BUCKET_SIZE = GetBucketData(SQL_BUCKET_NAME);
            TLD_BUCKET_SIZE = GetBucketData(TOP_LEVEL_BUCKET_NAME);

            // Example: STORAGE_SIZE "5" gives 5 × 1024 × 1024 × 1024 = 5,368,709,120 bytes.
            double license_storage_size = Convert.ToDouble(STORAGE_SIZE) * 1024 * 1024 * 1024;

            // Strictly less, so usage exactly equal to the quota still counts as not exceeded.
            if (license_storage_size < (SQL_BUCKET_SIZE + TLD_BUCKET_SIZE))
            {
                CreateLog("Contoso CloudSave™", "You’ve exceeded the space available in your CloudSave account. " +
                    "You are still protected and your backups have been saved. We will automatically move " +
                    "your subscription to the next level and will invoice you for the additional amount prorated for the duration of your " +
                    "subscription. Contact Contoso at 555-0100 if you have any questions.");

                lic_status = "exceeded";
            }

            return lic_status;
        }        
        //-----------------------------------------------------------------------------------------------------------------
        static string CheckLicenseExpiration()
        {
            // Logs a warning once the date is within a month of expiry and reports "expired" when
            // the rounded day count reaches zero; otherwise returns "not_expired".
            string lic_status = "not_expired";

            DateTime current_date = DateTime.Now;
            // DateTime.Parse uses the current culture and throws on an empty or malformed date;
            // nothing here catches it, so the exception leaves LicValidation.
            DateTime expiration_date = DateTime.Parse(EXPIRATION_DATE);

            TimeSpan t = expiration_date - current_date;

            // Rounded to the nearest day: 0.4 days left gives 0 and counts as expired, 0.6 days
            // gives 1.
            int remainingDays = (int)Math.Round(t.TotalDays);

            // Warnings start one calendar month before expiry. With expiry 10 days away the count
            // is 10 and the 6–30 branch logs it; a count of 31, possible before a month-end
            // expiry, matches no branch and logs nothing.
            if (current_date >= expiration_date.AddMonths(-1))
            {
                if (remainingDays <= 0)
                {
                    CreateLog("Contoso CloudSave™", "Your Contoso CloudSave™ license has expired. Please contact Contoso Ltd. at 555-0100.");
                    lic_status = "expired";
                
                }
                else if ((remainingDays > 5) && (remainingDays <= 30))
                {
                    CreateLog("Contoso CloudSave™", "Your Contoso CloudSave™ license will expire in " + remainingDays.ToString() + " day(s). Please contact Contoso Ltd. at 555-0100.");
                    
                }
                else if ((remainingDays > 0) && (remainingDays <= 5))
                {
                    CreateLog("Contoso CloudSave™", "Your Contoso CloudSave™ license will expire in " + remainingDays.ToString() + " day(s). Please contact Contoso Ltd. at 555-0100.");
                    
                }
            }

            return lic_status;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static void ReadLIC()
        { 
            // A new list on each call keeps names from an earlier license from carrying over.
            ACCOUNT_ADMINS = new List<string>();

            try
            {
                // Looks in LOCAL_PATH, where DownloadLicAsync writes the file.
                if (File.Exists(Path.Combine(LOCAL_PATH, "cldSave.lic")))
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(LOCAL_PATH, "cldSave.lic")))
                    {
                        string line = string.Empty;

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Substring(9) skips the 8-character "LICENSE:" tag plus one
                            // separator; the rest is Base64 for DecryptValue. "STORAGE:" is also 8
                            // characters and uses the same offset.
                            if (line.StartsWith("LICENSE:"))
                                EXPIRATION_DATE = DecryptValue(line.Substring(9).Trim());

                            if (line.StartsWith("STORAGE:"))
                                STORAGE_SIZE = DecryptValue(line.Substring(9).Trim());

                            if (line.StartsWith("USER:"))
                            {
                                // Example: "USER: bob REG_NUMBER:AA-BB" has "REG_NUMBER:" at index
                                // 10, so Substring(6, 3) yields "bob"; one space is expected on
                                // each side of the name.
                                string username = line.Substring(6, line.IndexOf("REG_NUMBER:") - 7);

                                // Repeated user names are stored once.
                                if (!ACCOUNT_ADMINS.Contains(username)) 
                                    ACCOUNT_ADMINS.Add(username);


                                // The text after "REG_NUMBER:" must equal GetMac's dashed form
                                // exactly, such as "00-1A-2B-3C-4D-5E"; any one matching USER line
                                // registers the machine.
                                if (GetMac() == line.Substring(line.IndexOf("REG_NUMBER:") + 11))
                                    REGISTERED = true;
                            }
                        }
                    }

                    // Deleted after a complete read, so the license stays on disk only between
                    // download and parse; an exception while reading skips this and leaves the
                    // file in place.
                    if (File.Exists(Path.Combine(LOCAL_PATH, "cldSave.lic")))
                    {
                        File.Delete(Path.Combine(LOCAL_PATH, "cldSave.lic"));
                    }
                }
                else
                {
                    CreateLog("Contoso CloudSave™", "Could not find Contoso CloudSave™ configuration file." + Environment.NewLine + 
                                        "Please contact Contoso Ltd. at 555-0100.");
                }
            }
            catch (Exception e)
            {
               // A USER line without "REG_NUMBER:" makes IndexOf return -1 and Substring throw,
               // which lands here and stops parsing the remaining lines.
               CreateLog("Contoso CloudSave™", "Error: " + e.Message + ".");
            }
        }
        //-----------------------------------------------------------------------------------------------------------------
        static string GetMac()
        {
            // Takes the first adapter that is up and not loopback and dashes its address:
            // "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E-", then the trailing dash is trimmed. With
            // no such adapter FirstOrDefault gives null and Regex.Replace throws, which ReadLIC
            // catches and logs.
            return Regex.Replace(NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                       .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault(), ".{2}", "$0-").TrimEnd(new char[] { '-' });
        }
        //-----------------------------------------------------------------------------------------------------------------
        static async Task<bool> DownloadLicAsync()
        {
            // Fetches "<company>/cldSave.lic" from the SQL bucket into LOCAL_PATH; the flag is
            // true only after the file is written, and every failure is logged instead of thrown.
            bool status = false;

            try
            {
                var credentials = new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY);
                
                // One-hour timeouts and up to ten retries in standard mode allow long transfers;
                // ForcePathStyle addresses the bucket as a path segment of the service URL rather
                // than as a host name.
                var s3Config = new AmazonS3Config
                {
                    ServiceURL = SERVICE_URL,
                    ReadWriteTimeout = TimeSpan.FromHours(1),
                    Timeout = TimeSpan.FromHours(1),
                    ForcePathStyle = true,
                    UseHttp = SERVICE_URL.StartsWith("http://"),
                    RetryMode = Amazon.Runtime.RequestRetryMode.Standard,
                    MaxErrorRetry = 10
                };

                var s3Client = new AmazonS3Client(credentials, s3Config);

                string bucketName = SQL_BUCKET_NAME;
                // Example: COMPANY_NAME "abc" gives the key "abc/cldSave.lic".
                string key = COMPANY_NAME + "/cldSave.lic";
                string localFilePath = Path.Combine(LOCAL_PATH, "cldSave.lic");

                var request = new GetObjectRequest
                {
                    BucketName = bucketName,
                    Key = key
                };

                using (var response = await s3Client.GetObjectAsync(request))
                {
                    // The append flag is false, so an existing local copy is replaced.
                    await response.WriteResponseStreamToFileAsync(localFilePath, false, CancellationToken.None);
                    status = true;
                }
            }
            catch (AmazonS3Exception e)
            {
                status = false;

                CreateLog("Contoso CloudSave™ - Reading license", "Could not find Contoso CloudSave™ license file." + Environment.NewLine +
                        "Error: " + e.Message + Environment.NewLine +
                        "Please contact Contoso Ltd. at 555-0100.");
            }
            catch (Exception e)
            {
                status = false;

                CreateLog("Contoso CloudSave™ - Reading license", "Could not find Contoso CloudSave™ license file." + Environment.NewLine +
                        "Error: " + e.Message + Environment.NewLine +
                        "Please contact Contoso Ltd. at 555-0100.");
            }

            return status; 
        }
        //-----------------------------------------------------------------------------------------------------------------
        // FOR UPLOAD OT DOWNLOAD .....
        //-----------------------------------------------------------------------------------------------------------------       
        public async static Task<bool> RunUpload()
        {
            // True only if the configuration was read and every upload succeeded; with no .zip
            // files in LOCAL_PATH it returns true having sent nothing.
            bool succeeded = false;

            if (ReadINI())
            {
                succeeded = true;

                // "N/A" means upload every .zip in LOCAL_PATH; any other value is taken as one
                // file name inside LOCAL_PATH.
                if (OBJECT_NAME == "N/A")
                {
                    string[] files = Directory.GetFiles(LOCAL_PATH, "*.zip");

                    foreach (string file in files)
                    {
                        // Example: COMPANY_NAME "abc", JOB_NAME "nightly" and file C:\bk\db.zip
                        // give the key "abc/nightly/db.zip"; OBJECT_NAME is left holding the last
                        // key built.
                        OBJECT_NAME = COMPANY_NAME + "/" + JOB_NAME + "/" + Path.GetFileName(file);

                        // The local zip is removed only once it is in the cloud.
                        if (await UploadFileAsync(file, BUCKET_NAME, OBJECT_NAME, ACCESS_KEY, SECRET_KEY, SERVICE_URL))
                            DeleteLocalFile(file);
                        else
                            succeeded = false;
                    }
                }
                else
                {
                    // Only the file-name part is used locally: "x/db.zip" still reads
                    // LOCAL_PATH\db.zip, while the key keeps the "x/" part.
                    FILE = Path.Combine(LOCAL_PATH, Path.GetFileName(OBJECT_NAME));

                    // OBJECT_NAME is overwritten with the full key; a later call without resetting
                    // it would prefix the company and job a second time.
                    OBJECT_NAME = COMPANY_NAME + "/" + JOB_NAME + "/" + OBJECT_NAME;

                    if (await UploadFileAsync(FILE, BUCKET_NAME, OBJECT_NAME, ACCESS_KEY, SECRET_KEY, SERVICE_URL))
                        DeleteLocalFile(FILE);
                    else
                        succeeded = false;
                }
            }
            else
            {
                succeeded = false;

                // A configuration read failure is texted when SMS_NUM is set; ReadINI has already
                // written the details to backup.log.
                if ((!String.IsNullOrEmpty(SMS_NUM)) && (SMS_NUM != "N/A"))
                {
                    //SMS
                    NOTIFICATOR.ACTION = "sms";
                    NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                    NOTIFICATOR.CONTENT = SOURCE_NAME + ": Contoso CloudSave™ - Error reading cldconf.ini file. For more info check log file.";
                    NOTIFICATOR.SUBJECT = SOURCE_NAME + ": Error.";
                    await NOTIFICATOR.SendNotification();
                    //----
                }
            }

            return succeeded;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static async Task<bool> UploadFileAsync(string filePath, string bucketName, string objectKey, string accessKey, string secretKey, string serviceUrl)
        {
            // Random name in LOCAL_PATH for the encrypted copy; EncryptFile swaps its extension
            // for the source file's.
            string tempFile = Path.Combine(LOCAL_PATH, Path.GetRandomFileName());

            TransferUtilityUploadRequest request;

            try
            {
                CreateLog("Start Timestamp: ", DateTime.Now.ToString());

                var credentials = new Amazon.Runtime.BasicAWSCredentials(accessKey, secretKey);

                var s3Config = new AmazonS3Config
                {
                    ServiceURL = serviceUrl,
                    ForcePathStyle = true,
                    UseHttp = serviceUrl.StartsWith("http://")
                };


                var s3Client = new AmazonS3Client(credentials, s3Config);

                var transferUtility = new TransferUtility(s3Client);


                // Encrypted uploads go under an "encrypted" folder beside the plain key, so
                // "abc/nightly/db.zip" becomes "abc/nightly/encrypted/db.zip"; DownloadFileAsync
                // decrypts any key containing "encrypted". EncryptFile runs while the request is
                // built, so its exceptions reach the catch blocks below.
                if (ENCRYPT == "Y")
                {
                    // PartSize is 10,000,000 bytes per part when TransferUtility splits the file
                    // into a multipart upload.
                    request = new TransferUtilityUploadRequest
                    {
                        BucketName  = bucketName,
                        FilePath    = EncryptFile(filePath, tempFile),
                        PartSize    = 10 * (1000 * 1000),
                        Key         = objectKey.Substring(0, objectKey.LastIndexOf("/")) + "/encrypted/" + Path.GetFileName(objectKey)
                        
                    };   
                }
                else
                {
                    request = new TransferUtilityUploadRequest
                    {
                        BucketName = bucketName,
                        FilePath = filePath,
                        PartSize = 10 * (1000 * 1000),
                        Key = objectKey
                    };
                }
                   
                 

                await transferUtility.UploadAsync(request);

                // ENCRYPTED_FILE keeps its path after deletion, so on a later plain upload this
                // check is false and nothing is removed.
                if(File.Exists(ENCRYPTED_FILE))
                {
                    File.Delete(ENCRYPTED_FILE);
                }

                CreateLog("Contoso CloudSave™ - Contoso Cloud Service: ", "File '" + objectKey + "' was uploaded successfully. Timestamp: " + DateTime.Now.ToString() + ".");

                return true;
            }
            catch (AmazonS3Exception a)
            {
                // Failures are logged and, when SMS_NUM is set, texted; the method then returns
                // false instead of throwing, and RunUpload keeps the local file.
                CreateLog("Contoso CloudSave™ - Contoso Cloud Service: ", "File '" + objectKey + "' upload has failed. Error: " + a.Message + ". Timestamp: " + DateTime.Now.ToString() + ".");

                if ((!String.IsNullOrEmpty(SMS_NUM)) && (SMS_NUM != "N/A"))
                {
                    //SMS
                    NOTIFICATOR.ACTION = "sms";
                    NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                    NOTIFICATOR.CONTENT = SOURCE_NAME + ": Contoso CloudSave™ - Error uploading backup files. For more info check log file.";
                    NOTIFICATOR.SUBJECT = SOURCE_NAME + ": Contoso Cloud Service Error.";
                    await NOTIFICATOR.SendNotification();
                    //----
                }
            }
            catch (Exception e)
            {
                // Same handling for any other error, including an encryption failure rethrown by
                // EncryptFile.
                CreateLog("Contoso CloudSave™ - Contoso Cloud Service: ", "File '" + objectKey + "' upload has failed. Error: " + e.Message + ". Timestamp: " + DateTime.Now.ToString() + ".");

                if ((!String.IsNullOrEmpty(SMS_NUM)) && (SMS_NUM != "N/A"))
                {
                    //SMS
                    NOTIFICATOR.ACTION = "sms";
                    NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                    NOTIFICATOR.CONTENT = SOURCE_NAME + ": Contoso CloudSave™ - Error uploading backup files. For more info check log file.";
                    NOTIFICATOR.SUBJECT = SOURCE_NAME + ": Contoso Cloud Service Error.";
                    await NOTIFICATOR.SendNotification();
                    //----
                }
            }

            return false;
        }
        //-----------------------------------------------------------------------------------------------------------------
        public async static Task<bool> DeleteFileAsync(string bucket, string key)
        {
            // Needs ReadINI for the endpoint and keys; the bucket and key come from the caller. S3
            // errors are not caught here and reach the caller.
            bool succeeded = false;

            if (ReadINI())
            {
                var credentials = new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY);

                var s3Config = new AmazonS3Config
                {
                    ServiceURL = SERVICE_URL,
                    ForcePathStyle = true,
                    UseHttp = SERVICE_URL.StartsWith("http://")
                };

                var s3Client = new AmazonS3Client(credentials, s3Config);


                var request = new DeleteObjectRequest
                {
                    BucketName = bucket,
                    Key = key
                };

                var response = await s3Client.DeleteObjectAsync(request);
                // S3 answers a delete with 204 No Content; 200 is accepted as well.
                if (response.HttpStatusCode == HttpStatusCode.NoContent || response.HttpStatusCode == HttpStatusCode.OK)
                {
                    succeeded = true;
                }
            }

            return succeeded;
        }
        //-----------------------------------------------------------------------------------------------------------------
        public async static Task<bool> RunDownload()
        {
            // True means only that the configuration was read; DownloadFileAsync shows its own
            // errors in a message box and doesn't change this result.
            bool isProceed;

            if (ReadINI())
            {
                await DownloadFileAsync(DOWNLOAD_FILE_NAME, DOWNLOAD_BUCKET, DOWNLOAD_KEY);
                isProceed = true;
            }
            else
            {
                MessageBox.Show("Could not read cloud configuration file. Please make sure cldconf.ini located in CloudSafe directory.", "Contoso CloudSave™ - Application Error.");
                isProceed = false;
            }

            return isProceed;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static async Task DownloadFileAsync(string filePath, string bucketName, string key)
        {
            // filePath is the full local destination, and its folder holds the temporary
            // decrypted.zip.
            string DOWNLOAD_DIR = Path.GetDirectoryName(filePath);

            try
            {
                var credentials = new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY);

                var s3Config = new AmazonS3Config
                {
                    ServiceURL = SERVICE_URL,
                    ReadWriteTimeout = TimeSpan.FromHours(1),
                    Timeout = TimeSpan.FromHours(1),
                    ForcePathStyle = true,
                    UseHttp = SERVICE_URL.StartsWith("http://"),
                    RetryMode = Amazon.Runtime.RequestRetryMode.Standard,
                    MaxErrorRetry = 10
                };

                using (var s3Client = new AmazonS3Client(credentials, s3Config))
                {
                    var transferUtility = new TransferUtility(s3Client);

                    var fileTransferUtilityRequest = new TransferUtilityDownloadRequest
                    {
                        BucketName = bucketName,
                        FilePath = filePath,
                        Key = key
                    };

                    var TEMP_FILE = Path.Combine(DOWNLOAD_DIR, "decrypted.zip");

                    // download file to given location
                    await transferUtility.DownloadAsync(fileTransferUtilityRequest);

                    // Whether to decrypt depends only on the key text: a key containing
                    // "encrypted", as UploadFileAsync builds it, is decrypted, and the plain
                    // archive then replaces the download under the same name.
                    if (fileTransferUtilityRequest.Key.Contains("encrypted"))
                        await DecryptFile(filePath, TEMP_FILE, true);
                }
            }
            catch (Exception x)
            {
                // Errors in download or decryption end here, shown to the user rather than thrown.
                MessageBox.Show("Error downloading file: " + x.Message);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------
        static void DeleteLocalFile(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------
        // LIST FOR CLOUD BROWSER .....
        //-----------------------------------------------------------------------------------------------------------------
        public static List<ListViewItem> GetItemsList(string service_url, string access_key, string secret_key, string bucket)
        {
            // Takes its endpoint and keys as arguments instead of using ReadINI, and returns one
            // row per .zip object with key, last-modified time and formatted size.
            List<ListViewItem> items = new List<ListViewItem>();

            var credentials = new Amazon.Runtime.BasicAWSCredentials(access_key, secret_key);

            var s3Config = new AmazonS3Config
            {
                ServiceURL = service_url,
                ForcePathStyle = true,
                UseHttp = service_url.StartsWith("http://")
            };

            var client = new AmazonS3Client(credentials, s3Config);


            ListObjectsRequest request = new ListObjectsRequest();

            request.BucketName = bucket;
            
            ListObjectsResponse response;
            do
            {
                response = client.ListObjects(request);

                foreach (var obj in response.S3Objects)
                {
                    string name             = obj.Key;
                    string LastMod          = obj.LastModified.ToString();
                    string size             = FormatBytes(obj.Size);

                    // Only the exact lower-case extension ".zip" matches; other objects are
                    // skipped.
                    if (Path.GetExtension(name) == ".zip")
                    {
                        // The date passes through a string and back, so the row shows DateTime's
                        // default text form in the current culture.
                        items.Add(new ListViewItem(new[] { name, Convert.ToDateTime(LastMod).ToString(), size}));
                    }
                }

                // The next page starts after NextMarker, or after this page's last key when
                // NextMarker is null; the loop ends once S3 reports the listing is not truncated.
                if (response.IsTruncated == true && response.S3Objects.Count > 0)
                    request.Marker = response.NextMarker ?? response.S3Objects[response.S3Objects.Count - 1].Key;
            }
            while (response.IsTruncated.Value);

            return items;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static long? GetBucketData(string bucket)
        {
            // Sums the Size of the objects in the one ListObjects response, using the credentials
            // ReadINI loaded; the total feeds CheckStorage.
            long? bucketSize = 0;

            var credentials = new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY);

            var s3Config = new AmazonS3Config
            {
                ServiceURL      = SERVICE_URL,
                ForcePathStyle  = true,
                UseHttp         = SERVICE_URL.StartsWith("http://")
            };

            var client = new AmazonS3Client(credentials, s3Config);


            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;

            var response = client.ListObjects(request);

            bucketSize = bucketSize + response.S3Objects.Sum(o => o.Size);

            return bucketSize;            
        }
        //-----------------------------------------------------------------------------------------------------------------
        static string FormatBytes(long? bytes)
        {
            // Divides by 1024 while the value is at least 1024: 1536 gives 1.5 and stops at index
            // 1, "1.5 KB"; 3,145,728 goes 3072 then 3, "3 MB".
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            // Kept for values under 1024, which print with suffix "B", such as "512 B".
            double dblSByte = bytes.Value;

            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes.Value / 1024.0;
            }

            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }
        //-----------------------------------------------------------------------------------------------------------------
        // FOR UI .....
        //-----------------------------------------------------------------------------------------------------------------
        static bool ReadINI()
        {
            // False when the file is missing or any line fails to process; earlier-read values
            // stay set even when a later line throws.
            bool isReading = true;

            try
            {
                // cldconf.ini is read from the executable's folder, not from LOCAL_PATH.
                if (File.Exists(Path.Combine(EXE_DIR, "cldconf.ini")))
                {
                    using (StreamReader sr = new StreamReader(Path.Combine(EXE_DIR, "cldconf.ini")))
                    {
                        string line = string.Empty;

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Each Substring offset is the key's length plus one separator
                            // character: SERVICE_URL is 11 characters, so the value starts at 12,
                            // SQL_BUCKET_NAME (15) at 16 and TOP_LEVEL_BUCKET_NAME (21) at 22.
                            if (line.StartsWith("SERVICE_URL"))
                                SERVICE_URL = DecryptValue(line.Substring(12));

                            // Endpoint and keys are Base64 ciphertext; an empty value throws in
                            // DecryptValue and makes ReadINI return false.
                            if (line.StartsWith("ACCESS_KEY"))
                                ACCESS_KEY = DecryptValue(line.Substring(11));

                            if (line.StartsWith("SECRET_KEY"))
                                SECRET_KEY = DecryptValue(line.Substring(11));

                            // Lower-cased because S3 bucket names are lower case and the company
                            // name becomes part of each object key.
                            if (line.StartsWith("CLIENT_NAME"))
                                COMPANY_NAME = line.Substring(12).ToLower();

                            if (line.StartsWith("SQL_BUCKET_NAME"))
                                SQL_BUCKET_NAME = line.Substring(16).ToLower();

                            if (line.StartsWith("TOP_LEVEL_BUCKET_NAME"))
                                TOP_LEVEL_BUCKET_NAME = line.Substring(22).ToLower();
                        }
                    }
                }
                else
                {
                    isReading = false;
                    CreateLog("Could not find cldconf.ini file.", "Contoso CloudSave™ - Contoso Cloud Service Application Error.");
                }
            }
            catch (Exception e)
            {
                isReading = false;
                CreateLog("Could not process cldconf.ini file.", "Contoso CloudSave™ - Contoso Contoso Cloud Service Application Error: " + e.Message + ".");
            }

            return isReading;           
        }
        //-----------------------------------------------------------------------------------------------------------------
        static string EncryptFile(string inputFile, string Work_File)
        {
            // Example: work file C:\bk\k3j2q1ab.xyz and input db.zip give C:\bk\k3j2q1ab.zip.
            string outputFile = Path.ChangeExtension(Work_File, Path.GetExtension(inputFile));

            try
            {
                string password = @"CHANGEME"; // Your Key Here
                UnicodeEncoding UE = new UnicodeEncoding();
                // The key bytes are the password's UTF-16 bytes, and the same array is passed as
                // key and IV; DecryptFile derives them the same way, which is what lets downloaded
                // files be read back.
                byte[] key = UE.GetBytes(password);

                // Disposing the CryptoStream writes the final padded block, so the output is
                // complete only once the using block ends.
                using (FileStream fsCrypt = new FileStream(outputFile, FileMode.Create))
                using (RijndaelManaged RMCrypto = new RijndaelManaged())
                using (CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateEncryptor(key, key), CryptoStreamMode.Write))
                using (FileStream fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    int data;
                    // Copies one byte at a time through the encryptor until ReadByte returns -1 at
                    // end of file.
                    while ((data = fsIn.ReadByte()) != -1)
                        cs.WriteByte((byte)data);
                }
            }
            catch (Exception e)
            {
                CreateLog("Contoso CloudSave™ - ContosoAWS3: ", "File '" + outputFile + "' encryption has failed. Error: " + e.Message + ". Timestamp: " + DateTime.Now.ToString());
                // The upload fails rather than send a missing or partial file as the backup.
                DeleteLocalFile(outputFile);
                throw;
            }

            // Recorded only on success so UploadFileAsync can delete the temporary copy after
            // sending it.
            ENCRYPTED_FILE = outputFile;

            return outputFile;
        }
        //-----------------------------------------------------------------------------------------------------------------
        static async Task DecryptFile(string inputFile, string outputFile, bool removeOriginal)
        {
            string password = @"CHANGEME"; // Your Key Here

            UnicodeEncoding UE = new UnicodeEncoding();

            byte[] key = UE.GetBytes(password);

            // The input is opened on a pool thread through Task.Factory.StartNew; the decryption
            // loop itself runs on the calling thread.
            using (FileStream fsCrypt = await Task.Factory.StartNew(() => new FileStream(inputFile, FileMode.Open)))
            using (RijndaelManaged RMCrypto = new RijndaelManaged())
            using (CryptoStream cs = new CryptoStream(fsCrypt,
                                                RMCrypto.CreateDecryptor(key, key),
                                                CryptoStreamMode.Read))
            using (FileStream fsOut = new FileStream(outputFile, FileMode.Create))
            {
                int data;
                int bytesRead = 0;
                // Copies decrypted bytes one at a time; whenever the running total reaches 1000,
                // Application.DoEvents lets the window process pending messages and the total
                // restarts at zero.
                while ((data = cs.ReadByte()) != -1)
                {
                    fsOut.WriteByte((byte)data);
                    bytesRead += data;
                    if (bytesRead >= 1000) { Application.DoEvents(); bytesRead = 0; }
                }
            }

            // The encrypted download is deleted and the decrypted file takes its name, so the
            // caller's path ends up holding the plain archive; after Move, outputFile normally no
            // longer exists.
            if (removeOriginal)
            {
                if (File.Exists(inputFile))
                {
                    File.Delete(inputFile);
                }
                File.Move(outputFile, inputFile);
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }
        }
        //-----------------------------------------------------------------------------------------------------------------
        public static string DecryptValue(string value)
        {
            // Null or empty input throws ArgumentNullException; text that isn't Base64 throws
            // FormatException from Convert.FromBase64String.
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("The string which needs to be decrypted can not be null." + Environment.NewLine + "One or more configuration parameters are empty or not setup.");

            // The same ASCII bytes serve as DES key and IV.
            byte[] key = Encoding.ASCII.GetBytes("CHANGEME");

            DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();

            // The CryptoStream removes the padding, and the StreamReader decodes the plain bytes
            // as text, UTF-8 by default.
            return new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(value)), dcsp.CreateDecryptor(key, key), CryptoStreamMode.Read)).ReadToEnd();
        }
        //-----------------------------------------------------------------------------------------------------------------
        static void CreateLog(string step, string content)
        {
            // Rebuilt on each call, so entries follow the current LOCAL_PATH.
            LOG_PATH = Path.Combine(LOCAL_PATH, "backup.log");

            // Entries end without a newline; an append first writes an empty line to close the
            // previous entry, and a new file skips it so it doesn't start blank.
            if (!File.Exists(LOG_PATH))
            {
                StreamWriter sw = new StreamWriter(LOG_PATH);
                sw.WriteLine(step);
                sw.Write(content);
                sw.Close();
            }
            else
            {
                using (StreamWriter sw = File.AppendText(LOG_PATH))
                {
                    sw.WriteLine("");
                    sw.WriteLine(step);
                    sw.Write(content);
                    sw.Close();
                }
            }
        }
        //-----------------------------------------------------------------------------------------------------------------
    }
}
