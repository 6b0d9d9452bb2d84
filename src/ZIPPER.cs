/*
 * Compresses backups into a timestamped zip inside BKP_DIR. ZIP_DIR selects the mode: a folder
 * path zips every file under that folder recursively, while "N/A" zips the .bak files lying
 * directly in BKP_DIR and then deletes the ones archived. Callers set the public static fields
 * before calling RunCompression, which sets LOG_PATH for every later CreateLog call. Each step is
 * logged to backup.log. A failure triggers an SMS through NOTIFICATOR when SMS_NUM is set.
 */
using System;
using System.Collections.Generic;
using System.IO; 
using System.IO.Compression;
using System.Threading.Tasks;

namespace IXRORIO
{
    public static class ZIPPER
    {
        /// <summary>
        /// A folder path to zip, or the literal "N/A" to switch to .bak mode.
        /// </summary>
        public static string ZIP_DIR = string.Empty;
        public static string ZIP_PWD = string.Empty;
        public static string BKP_DIR = string.Empty;
        /// <summary>
        /// Empty or "N/A" disables the failure SMS.
        /// </summary>
        public static string SMS_NUM = string.Empty;
        /// <summary>
        /// Set at the start of each RunCompression, so CreateLog must not run before that.
        /// </summary>
        private static string LOG_PATH = string.Empty;
        private static string SOURCE_NAME = "Source: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ". ";
        /// <summary>
        /// Set to the success text before archiving and written to the log as the final step of the
        /// try block.
        /// </summary>
        private static string MESSAGE = string.Empty;

        public static async Task<bool> RunCompression()
        {
            bool succeeded = true;
            List<string> archived = new List<string>();
            // Set before the try so the catch block can still log to the same file.
            LOG_PATH = Path.Combine(BKP_DIR, "backup.log");

            try
            {
                if (!Directory.Exists(BKP_DIR)) { Directory.CreateDirectory(BKP_DIR); }
                // Only folder mode removes the old log, so in .bak mode backup.log keeps growing
                // across runs.
                if (ZIP_DIR != "N/A") { 
                    if (File.Exists(LOG_PATH)) { File.Delete(LOG_PATH); } 
                }

                CreateLog("Start Timestamp: ", DateTime.Now.ToString());
                MESSAGE = "Backup files were compressed successfully.";

                // TimeStamp gives local time to the second. In folder mode, ZIP_DIR "C:\My Data"
                // yields "My_Data_" + stamp + ".zip".
                string ZIP_FILENAME = TimeStamp() + ".zip";
                if (ZIP_DIR != "N/A")
                {
                    string fName = Path.GetFileName(ZIP_DIR); 
                    if (fName.Contains(" ")) { fName = fName.Replace(" ", "_"); }
                    ZIP_FILENAME = fName + "_" + ZIP_FILENAME;
                    string destinationZipFile = Path.Combine(BKP_DIR, ZIP_FILENAME);
                    // ZipArchiveMode.Create refuses an existing file, so a same-second leftover is
                    // removed first.
                    if (File.Exists(destinationZipFile)) { File.Delete(destinationZipFile); }
                    
                    CreateZipFromDirectorySkippingErrors(ZIP_DIR, destinationZipFile);
                }
                else
                {
                    // Only the top level of BKP_DIR is searched, and the "*.bak" filter keeps the
                    // new zip out of the list.
                    string[] bkpFiles = Directory.GetFiles(BKP_DIR, "*.bak");
                    // Several .bak files give the prefix "SQLDBs_". One file such as
                    // "Sales_full.bak" gives "Sales_". None gives a bare stamp and an empty
                    // archive.
                    if (bkpFiles.Length > 1) { ZIP_FILENAME = "SQLDBs_" + ZIP_FILENAME; }
                    else if (bkpFiles.Length > 0)
                    {
                        // A single .bak name without "_" makes IndexOf return -1, so Substring
                        // throws and the run ends in the catch block.
                        string prefix = Path.GetFileName(bkpFiles[0]).Substring(0, Path.GetFileName(bkpFiles[0]).IndexOf("_")) + "_";
                        ZIP_FILENAME = prefix + ZIP_FILENAME;
                    }
                    string destinationZipFile = Path.Combine(BKP_DIR, ZIP_FILENAME);
                    if (File.Exists(destinationZipFile)) { File.Delete(destinationZipFile); }
                    
                    using (ZipArchive archive = ZipFile.Open(destinationZipFile, ZipArchiveMode.Create))
                    {
                        foreach (string file in bkpFiles)
                        {
                            try
                            {
                                // A locked file is logged, skipped and kept; the archive is still
                                // completed and the run still counts as successful.
                                archive.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Fastest);
                                // Only entries that were actually written are recorded, so
                                // RemoveOriginals never deletes a skipped file.
                                archived.Add(file);
                            }
                            catch (Exception innerEx)
                            {
                                CreateLog("Passport CloudSave™ - SOLRENEX Zipper: Skipped file (in use or inaccessible): " + file, innerEx.Message);
                            }
                        }
                    }
                }
            
                CreateLog("Passport CloudSave™ - SOLRENEX Zipper: ", MESSAGE);
            }
            catch (Exception ex)
            {
                // Setting this to false also stops the finally block from deleting any originals.
                succeeded = false;
                CreateLog("Passport CloudSave™ - Error compressing backup files.", ex.Message);
                if (!string.IsNullOrEmpty(SMS_NUM) && SMS_NUM != "N/A")
                {
                    // NOTIFICATOR is driven through its static fields, which must all be set
                    // before SendNotification is awaited.
                    NOTIFICATOR.ACTION = "sms"; NOTIFICATOR.SMS_RECIPIENT = SMS_NUM;
                    NOTIFICATOR.CONTENT = SOURCE_NAME + ": Passport CloudSave™ - Error compressing backup files. For more info check log file.";
                    NOTIFICATOR.SUBJECT = SOURCE_NAME + ": Error.";
                    await NOTIFICATOR.SendNotification();
                }
            }
            finally
            {
                // Deletes only the .bak files that the written archive holds: none on a failure
                // or in folder mode, and not those skipped as locked.
                if (succeeded) { RemoveOriginals(archived); }
            }
            return succeeded;
        }

        /// <summary>
        /// The sortable, second-precision stamp makes archive names order chronologically.
        /// </summary>
        private static string TimeStamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss");
        }

        /// <summary>
        /// Zips a whole folder into a single zip file, but skips any individual file 
        /// that is in use or has permission issues.
        /// </summary>
        private static void CreateZipFromDirectorySkippingErrors(string sourceDir, string destinationZip)
        {
            using (ZipArchive archive = ZipFile.Open(destinationZip, ZipArchiveMode.Create))
            {
                // For sourceDir "C:\Data" and file "C:\Data\sub\a.txt", the entry name becomes
                // "sub/a.txt", using zip-style forward slashes.
                foreach (string filePath in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
                {
                    // Replicate directory structure inside the ZIP
                    string relativePath = filePath.Substring(sourceDir.Length)
                                                  .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                                  .Replace(Path.DirectorySeparatorChar, '/');

                    // Unlike .bak mode, a failure here is only logged, and nothing is ever deleted
                    // in folder mode.
                    try
                    {
                        // Attempt to add file to the zip
                        archive.CreateEntryFromFile(filePath, relativePath, CompressionLevel.Fastest);
                    }
                    catch (Exception ex)
                    {
                        // Log and continue if file is locked or inaccessible
                        CreateLog("Passport CloudSave™ - SOLRENEX Zipper: Skipped file (in use or inaccessible): " + filePath, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Each File.Delete can throw. Because this runs in the finally block, such an exception
        /// escapes RunCompression.
        /// </summary>
        private static void RemoveOriginals(List<string> bkpFiles)
        {
            foreach (string file in bkpFiles)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The first call creates the file. Later calls add a blank line before the step. The
        /// content is written without a trailing newline, which is why each append starts with
        /// WriteLine("").
        /// </summary>
        private static void CreateLog(string step, string content)
        {
            if (!File.Exists(LOG_PATH))
            {
                StreamWriter sw = new StreamWriter(LOG_PATH);
                sw.WriteLine(step); sw.Write(content); sw.Close();
            }
            else
            {
                using (StreamWriter sw = File.AppendText(LOG_PATH))
                {
                    sw.WriteLine(""); sw.WriteLine(step); sw.Write(content); sw.Close();
                }
            }
        }
    }
}
