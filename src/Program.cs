/*
 * Checks the licence status, then treats the first argument as a command and runs it. For ZIP,
 * UPLOAD and REMOVE it copies the positional arguments into static fields of ZIPPER, CLDSVC or
 * CLDREMR and then calls their Run method. For SQLBACKUP and SQLRESTORE it builds SQL text through
 * sql and runs it on the named server. Each job's Task<bool> is waited on synchronously and
 * becomes the process exit code. Run itself returns 0 for success, 1 for a failed command and 2
 * for an unknown one, while Main returns 1 for a refused licence. With no arguments a window opens
 * instead.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IXRORIO
{
    /*
     * The start: checks the licence, then runs the command that a scheduled task passes, with its
     * positional arguments ("N/A" where a value is not given). With no command it opens the Storage Details window.
     */
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Makes the AWS SDK give empty collections rather than null for empty lists, such as a
            // bucket listing with no keys; the test fixture sets the same before calling Run
            // directly.
            Amazon.AWSConfigs.InitializeCollections = true;

            string lic_status;

            try
            {
                // Any exception from the check becomes the status text, so it falls through to the
                // refusal below and its message is what gets printed.
                lic_status = CLDSVC.LicValidation().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                lic_status = e.Message;
            }

            // Only these two answers let the command run, and "exceeded" runs it as well; any
            // other text, error messages included, exits 1 before Run is reached.
            if (lic_status != "not_exceeded" && lic_status != "exceeded")
            {
                Console.WriteLine("Contoso CloudSave™ license: " + lic_status);
                return 1;
            }

            return Run(args);
        }

        /// <summary>
        /// Called by Main after the licence check, and by the tests directly. Each command reads a
        /// fixed count of positional arguments, so fewer throws IndexOutOfRangeException out of
        /// Run.
        /// </summary>
        internal static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Application.Run(new Form3 { STORAGE_SIZE = ((long)(Convert.ToDouble(CLDSVC.STORAGE_SIZE) * 1024 * 1024 * 1024)).ToString() });
                return 0;
            }

            // ToUpper makes commands case-insensitive, so "zip" matches as "ZIP" does.
            switch (args[0].ToUpper())
            {
                case "ZIP":
                    // RunCompression reads these static fields, so they must be set before it is
                    // called; they keep their values for later calls in the same process.
                    ZIPPER.ZIP_DIR = args[1];
                    ZIPPER.BKP_DIR = args[2];
                    ZIPPER.SMS_NUM = args[3];
                    return ExitCode(ZIPPER.RunCompression());

                case "UPLOAD":
                    CLDSVC.BUCKET_NAME = args[1];
                    CLDSVC.OBJECT_NAME = args[2];
                    CLDSVC.JOB_NAME = args[3];
                    CLDSVC.LOCAL_PATH = args[4];
                    CLDSVC.ENCRYPT = args[5];
                    CLDSVC.SMS_NUM = args[6];
                    return ExitCode(CLDSVC.RunUpload());

                case "REMOVE":
                    CLDREMR.BUCKET_NAME = args[1];
                    CLDREMR.JOB_NAME = args[2];
                    CLDREMR.NUM_DAYS = args[3];
                    CLDREMR.LOG_PATH = args[4];
                    CLDREMR.SMS_NUM = args[5];
                    return ExitCode(CLDREMR.RunRemoval());

                case "DOWNLOAD":
                    CLDSVC.DOWNLOAD_BUCKET = args[1];
                    CLDSVC.DOWNLOAD_KEY = args[2];
                    CLDSVC.DOWNLOAD_FILE_NAME = args[3];
                    return ExitCode(CLDSVC.RunDownload());

                case "DELETE":
                    // DELETE hands the bucket and key straight to the task, without going through
                    // static fields.
                    return ExitCode(CLDSVC.DeleteFileAsync(args[1], args[2]));

                case "PASSWORD":
                    using (UserAuthentication dialog = new UserAuthentication { WIN_UID = args[1] })
                    {
                        dialog.ShowDialog();
                    }
                    // Success depends only on frmScheduler.WIN_PWD being non-empty once the modal
                    // dialog closes; the dialog's own result is not looked at.
                    return string.IsNullOrEmpty(frmScheduler.WIN_PWD) ? 1 : 0;

                case "SQLBACKUP":
                    using (SqlCommand command = new SqlCommand())
                    {
                        // args[2] is a database name or ALL (any case), args[3] the backup folder,
                        // and args[4], when present, a count of days.
                        bool all = args[2].ToUpper() == "ALL";

                        // With a days count, the cut-off variants also delete older .bak files:
                        // "7" sets the cut-off to the local time seven days back, written as
                        // yyyy-MM-ddTHH:mm:ss.
                        if (args.Length > 4)
                        {
                            // ISO 8601, which SQL Server reads the same whatever its language setting.
                            string cut_off_date = DateTime.Now.AddDays(-Convert.ToInt32(args[4])).ToString("s");
                            command.CommandText = all ? sql.AllDbsBackup(args[3], cut_off_date) : sql.SingleDbBackup(args[2], args[3], cut_off_date);
                        }
                        else
                        {
                            command.CommandText = all ? sql.AllDbsBackup(args[3]) : sql.SingleDbBackup(args[2], args[3]);
                        }

                        return RunSql(args[1], command);
                    }

                case "SQLRESTORE":
                    // args[2] names the database and args[3] the backup file; args[4] "Y" in any
                    // case picks the text that first kills the database's sessions.
                    using (SqlCommand command = new SqlCommand(sql.SingleDbRestore(args[2], args[3], args[4].ToUpper() == "Y")))
                    {
                        return RunSql(args[1], command);
                    }

                default:
                    Console.WriteLine("Usage: IXRORIO [ZIP|UPLOAD|REMOVE|DOWNLOAD|DELETE|PASSWORD|SQLBACKUP|SQLRESTORE] <arguments>; no command opens the Storage Details window.");
                    return 2;
            }
        }

        /// <summary>
        /// Blocks until the job ends; true gives 0 and false gives 1. An exception from the task
        /// comes out unwrapped, because GetAwaiter().GetResult() does not wrap it in
        /// AggregateException.
        /// </summary>
        private static int ExitCode(Task<bool> job)
        {
            return job.GetAwaiter().GetResult() ? 0 : 1;
        }

        private static int RunSql(string server, SqlCommand command)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection("Server=" + server + ";Integrated Security=True"))
                {
                    connection.Open();

                    command.Connection = connection;
                    // 0 lifts the command time limit, so a long backup or restore is not cut off
                    // at the default 30 seconds.
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                return 0;
            }
            catch (Exception e)
            {
                // Connection and execution errors alike get this prefix and exit code 1.
                Console.WriteLine("SQL Server error: " + e.Message);
                return 1;
            }
        }
    }
}
