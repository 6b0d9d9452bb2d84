/*
 * Reads encrypted connection settings and two bucket names from an ini file beside the executable,
 * then sums the object sizes in each bucket through an S3-compatible endpoint to fill the bucket
 * list and a doughnut chart of used versus allocated storage. Double-clicking a bucket lists its
 * .zip objects in a second panel that the designer places over the bucket list, and plots their
 * sizes in a bar chart laid over the storage chart; Back hides that panel again. ReadINI must run
 * before any S3 call, because it fills the static endpoint, credentials and bucket names.
 * ListViewItemComparer converts the displayed date and size strings back into values so the backup
 * columns sort as dates and byte counts.
 */
using System;
using System.Windows.Forms;
using System.IO.Compression;
using System.IO;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Security.Cryptography;

namespace IXRORIO
{
    public partial class Form3 : Form
    {
        /// <summary>
        /// Directory of the running assembly; ReadINI looks for cldconf.ini here, while the window
        /// icons are loaded from the current working directory instead.
        /// </summary>
        private static string exeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Rebuilt by GetBucketData and LoadBackupsList on each call from the decrypted endpoint
        /// and credentials.
        /// </summary>
        private static IAmazonS3 S3CLIENT;
        /// <summary>
        /// Filled only by ReadINI; each stays null when its key is missing from the ini file.
        /// </summary>
        private static string SERVICE_URL, ACCESS_KEY, SECRET_KEY, CLIENT_NAME, SQL_BUCKET_NAME, TOP_LEVEL_BUCKET_NAME;
        private static string SQL_BUCKET_SIZE, TOP_LEVEL_BUCKET_SIZE;
        /// <summary>
        /// Allocated storage in bytes as numeric text; LoadBuckets and LoadStorageChart convert it,
        /// so it must hold a nonzero byte count before the form loads.
        /// </summary>
        public string STORAGE_SIZE;

        /// <summary>
        /// Bucket names in the order their lines appear in the ini file; LoadBuckets queries each
        /// one.
        /// </summary>
        private static List<string> BUCKETS = new List<string>();

        /// <summary>
        /// Static and shared by both column-click handlers, so clicking the same column index in
        /// the other list counts as a repeat click and reverses the order.
        /// </summary>
        private static int sortColumn = -1;

        public Form3()
        {
            InitializeComponent();
        }

        private void Form3_Load(object sender, EventArgs e)
        {
            // Must come before LoadBuckets, which reads BUCKETS and the credentials that ReadINI
            // sets.
            ReadINI();
            LoadBuckets();

            // Hidden at start because this panel occupies the same spot as the bucket group, and
            // the backups chart sits over the storage chart.
            gbBackupsList.Visible = false;
            lvBackupsList.Visible = false;
            chrBackups.Visible = false;
        }

        private void LoadBuckets()
        {
            foreach (string BucketItem in BUCKETS)
            {
                GetBucketData(BucketItem);
            }
            // Runs after every bucket is summed, because only GetBucketData sets the SQL and
            // top-level sizes.
            LoadStorageChart(SQL_BUCKET_SIZE, TOP_LEVEL_BUCKET_SIZE);
            decimal bytes = System.Convert.ToDecimal(STORAGE_SIZE);
            // Decimal division keeps fractions, e.g. 10737418240 bytes gives exactly 10 GB, while
            // 5368709121 bytes gives a long fractional value.
            gbStorage.Text = "Storage allocated size: " + (bytes / 1024 / 1024 / 1024).ToString() + " GB ";

        }

        /// <summary>
        /// Totals the bytes of every object in one bucket, adds a row with the formatted total, and
        /// records the total when the name matches the SQL or top-level bucket.
        /// </summary>
        private void GetBucketData(string bucket)
        {
            long? totalsize = 0;

            AmazonS3Config S3Config = new AmazonS3Config
            {
                ServiceURL = SERVICE_URL,
                ForcePathStyle = true,
                UseHttp = SERVICE_URL.StartsWith("http://"),
            };

            S3CLIENT = new AmazonS3Client(new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY), S3Config);

            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;

            ListObjectsResponse response;
            // ListObjects returns one page at a time; each page adds its sizes to the running
            // total.
            do
            {
                response = S3CLIENT.ListObjects(request);

                totalsize = totalsize + response.S3Objects.Sum(o => o.Size);

                // The next page starts after the last key seen; the loop continues while the
                // response is marked truncated.
                if (response.IsTruncated.Value && response.S3Objects.Count > 0)
                    request.Marker = response.S3Objects[response.S3Objects.Count - 1].Key;
            }
            while (response.IsTruncated.Value);

            lvBuckets.Items.Add(new ListViewItem(new[] { bucket, FormatBytes(totalsize) }));

            // Both checks run, so a bucket named in both settings fills both sizes.
            if (bucket == SQL_BUCKET_NAME)
            {
                SQL_BUCKET_SIZE = totalsize.ToString();
            }
            if (bucket == TOP_LEVEL_BUCKET_NAME)
            {
                TOP_LEVEL_BUCKET_SIZE = totalsize.ToString();
            }
        }

        /// <summary>
        /// Adds one bar per backup, converting the displayed size text back to bytes and then to
        /// megabytes, e.g. "1.5 MB" gives 1572864 bytes and a bar of 1.5.
        /// </summary>
        private void LoadBackupsChart(string date, string size)
        {
            chrBackups.Visible = true;

            ListViewItemComparer listViewCompare = new ListViewItemComparer();
            decimal backupSize = listViewCompare.ConvertToBytes(size) / 1024 / 1024;

            chrBackups.Series["Backups"].Points.AddXY(date, backupSize);
        }

        private void LoadStorageChart(string sql_size, string tl_size)
        {
            // Integer math truncates each share, e.g. 333 and 333 bytes of 1000 give 33 and 33,
            // leaving 34 as free.
            int percentageSQL = (int)((System.Convert.ToInt64(sql_size) * 100) / System.Convert.ToInt64(STORAGE_SIZE));
            int percentageTL = (int)((System.Convert.ToInt64(tl_size) * 100) / System.Convert.ToInt64(STORAGE_SIZE));
            int percentageFree = 100 - (percentageSQL + percentageTL);

            // Cleared first so repeated calls replace the three points instead of appending to
            // them.
            chrStorage.Series["Storage"].Points.Clear();

            chrStorage.Series["Storage"].Points.AddXY("SQL Storage", percentageSQL);
            chrStorage.Series["Storage"].Points.AddXY("Files Storage", percentageTL);
            chrStorage.Series["Storage"].Points.AddXY("Free Storage", percentageFree);
        }

        /// <summary>
        /// Divides by 1024 until the value drops below 1024 and prints up to two decimals with the
        /// matching unit.
        /// </summary>
        private static string FormatBytes(long? bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes.Value;
            // Each pass records the value before the integer division, e.g. 1536 gives 1.5 at i=0,
            // then bytes becomes 1 and the loop stops, so the result is "1.5 KB".
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes.Value / 1024.0;
            }

            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }

        /// <summary>
        /// Values under 1024 print as whole bytes, and values under 10^9 are divided by 2^20 and
        /// shown in MB, e.g. 5242880 gives "5 MB".
        /// </summary>
        private static string FormatSize(long? value)
        {
            String sizeStr = String.Empty;

            if (value < 1024)
            {
                sizeStr = value.ToString() + " B";
                return sizeStr; // bytes        
            }
            if (value < 1000000000)
            {
                sizeStr = String.Format("{0:#.##}", (value.Value / 1.048576E+6)) + " MB";
                return sizeStr;
            }
            if (value < 1000000000000)
            {
                sizeStr = value.ToString() + " TB";
                return sizeStr;
            }
            if (value < 1100000000000)
            {
                sizeStr = value.ToString() + " TiB";
                return sizeStr;
            }
            return sizeStr;
        }

        /// <summary>
        /// Base64-decodes the value and runs it through a DES decryptor whose key and IV are the
        /// same ASCII bytes, then reads the plaintext as text.
        /// </summary>
        private static string DecryptValue(string value)
        {
            // An empty setting is rejected here, before Base64 decoding.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("The string which needs to be decrypted can not be null.\r\n" +
                    "One or more configuration parameters are empty or not setup.");
            }
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            byte[] inputByteArray = Convert.FromBase64String(value);
            byte[] key = System.Text.Encoding.ASCII.GetBytes("CHANGEME");

            using (MemoryStream ms = new MemoryStream(inputByteArray))
            using (CryptoStream cs = new CryptoStream(ms, cryptoProvider.CreateDecryptor(key, key), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs))
            {

                return sr.ReadToEnd();
            }
        }

        private static void ReadINI()
        {
            // When the file is missing, the settings keep their previous values and a message box
            // is shown.
            if (File.Exists(Path.Combine(exeDir, "cldconf.ini")))
            {
                // Replaced on each read so bucket names do not accumulate if the settings are
                // loaded again.
                BUCKETS = new List<string>();

                using (StreamReader inifile = new StreamReader(Path.Combine(exeDir, "cldconf.ini")))
                {
                    string line = string.Empty;
                    while ((line = inifile.ReadLine()) != null)
                    {
                        // Each Substring offset is the key's length plus one, which skips the key
                        // and a single separator character, e.g. "SERVICE_URL" is 11 characters,
                        // so the value starts at 12.
                        if (line.StartsWith("SERVICE_URL")) { SERVICE_URL = DecryptValue(line.Substring(12)); }
                        if (line.StartsWith("ACCESS_KEY")) { ACCESS_KEY = DecryptValue(line.Substring(11)); }
                        if (line.StartsWith("SECRET_KEY")) { SECRET_KEY = DecryptValue(line.Substring(11)); }
                        if (line.StartsWith("CLIENT_NAME")) { CLIENT_NAME = line.Substring(12); }
                        // Bucket names are stored as plain text, unlike the endpoint and
                        // credentials, and each is also added to the list to be queried.
                        if (line.StartsWith("SQL_BUCKET_NAME")) { SQL_BUCKET_NAME = line.Substring(16); BUCKETS.Add(SQL_BUCKET_NAME); }
                        if (line.StartsWith("TOP_LEVEL_BUCKET_NAME")) { TOP_LEVEL_BUCKET_NAME = line.Substring(22); BUCKETS.Add(TOP_LEVEL_BUCKET_NAME); }
                    }
                }
            }
            else
            {
                MessageBox.Show("Could not find cldconf.ini file.", "Passport CloudSave™ - Application Error.");
            }
        }

        /// <summary>
        /// Picks the unit from the base-1024 logarithm and keeps the sign, e.g. 1536 gives place 1
        /// and returns "1.5KB".
        /// </summary>
        private static string BytesToString(long? byteCount)
        {
            if (byteCount == 0)
                return "0B";
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            long bytes = Math.Abs(byteCount.Value);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount.Value) * num).ToString() + suf[place];
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only flips the Sorting property; no custom sorter is attached, so the list sorts by item
        /// text.
        /// </summary>
        private void lvBuckets_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine whether the column is the same as the last column clicked.
            if (e.Column != sortColumn)
            {
                // Set the sort column to the new column.
                sortColumn = e.Column;
                // Set the sort order to ascending by default.
                lvBuckets.Sorting = SortOrder.Ascending;
            }
            else
            {
                // Determine what the last sort order was and change it.
                if (lvBuckets.Sorting == SortOrder.Ascending)
                    lvBuckets.Sorting = SortOrder.Descending;
                else
                    lvBuckets.Sorting = SortOrder.Ascending;
            }

        }

        private void lvBuckets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Hit-testing at the click position ignores double-clicks on empty space below the
            // rows.
            var info = ((ListView)sender).HitTest(e.Location);
            ListViewItem item = info.Item;

            if (item != null)
            {
                gbBackupsList.Visible = true;
                lvBackupsList.Visible = true;

                LoadBackupsList(item.Text);
            }
        }

        private void LoadBackupsList(string bucket)
        {
            // Cleared before listing so that opening another bucket starts an empty chart.
            chrBackups.Series["Backups"].Points.Clear();

            AmazonS3Config S3Config = new AmazonS3Config
            {
                ServiceURL = SERVICE_URL,
                ForcePathStyle = true,
                UseHttp = SERVICE_URL.StartsWith("http://"),
            };

            S3CLIENT = new AmazonS3Client(new Amazon.Runtime.BasicAWSCredentials(ACCESS_KEY, SECRET_KEY), S3Config);

            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;
            // Appends to the current title; btnBack_Click restores the base title.
            this.Text = this.Text + " - Bucket Name '" + bucket + "'";

            ListObjectsResponse response;
            do
            {
                response = S3CLIENT.ListObjects(request);
                foreach (S3Object entry in response.S3Objects)
                {
                    string name = entry.Key;
                    string lastmodified = entry.LastModified.ToString();
                    string size = FormatBytes(entry.Size);

                    // Only keys with a .zip extension become rows and chart bars, and the
                    // comparison is case-sensitive.
                    if (Path.GetExtension(name) == ".zip")
                    {
                        // The date text is parsed and reformatted in the current culture, so the
                        // date sort in the comparer can parse it back.
                        lvBackupsList.Items.Add(new ListViewItem(new[] { name, Convert.ToDateTime(lastmodified).ToString(), size }));

                        LoadBackupsChart(lastmodified, size);
                    }
                }
                if (response.IsTruncated.Value && response.S3Objects.Count > 0)
                    request.Marker = response.S3Objects[response.S3Objects.Count - 1].Key;
            }
            while (response.IsTruncated.Value);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            gbBackupsList.Visible = false;
            lvBackupsList.Visible = false;
            // Rows are cleared here, not when the list is loaded, so Back must run before another
            // bucket is opened.
            lvBackupsList.Items.Clear();

            chrBackups.Series["Backups"].Points.Clear();
            chrBackups.Visible = false;

            this.Text = "Passport CloudSave™ - Storage Details";
        }

        /// <summary>
        /// Also installs a comparer, so the date and size columns sort by value instead of by text.
        /// </summary>
        private void lvBackupsList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine whether the column is the same as the last column clicked.
            if (e.Column != sortColumn)
            {
                // Set the sort column to the new column.
                sortColumn = e.Column;
                // Set the sort order to ascending by default.
                lvBackupsList.Sorting = SortOrder.Ascending;
            }
            else
            {
                // Determine what the last sort order was and change it.
                if (lvBackupsList.Sorting == SortOrder.Ascending)
                    lvBackupsList.Sorting = SortOrder.Descending;
                else
                    lvBackupsList.Sorting = SortOrder.Ascending;
            }

            // Create the comparer.
            ListViewItemComparer comparer = new ListViewItemComparer(e.Column, lvBackupsList.Sorting);
            if (e.Column == 1)
            {
                // Sort by date.
                comparer.Date = true;
            }

            if (e.Column == 2)
            {
                // Sort by size.
                comparer.Size = true;
            }

            // Set the list's item sorter to the comparer.
            lvBackupsList.ListViewItemSorter = comparer;
            // Sort.
            lvBackupsList.Sort();

        }

        /// <summary>
        /// Rebuilds the bars from the rows in their current order, so after a sort the chart
        /// follows the list order; sizes come from column 2 and labels from the date in column 1.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            chrBackups.Series["Backups"].Points.Clear();
            foreach (ListViewItem item in lvBackupsList.Items)
            {
                LoadBackupsChart(item.SubItems[1].Text, item.SubItems[2].Text);
            }
        }

        private void Form3_Activated(object sender, EventArgs e)
        {
            // Swaps the window icon when the form gains focus; the Deactivate handler swaps it
            // back.
            this.Icon = new System.Drawing.Icon(System.IO.Path.Combine(Environment.CurrentDirectory, "ixrorioW.ico"));
        }

        private void Form3_Deactivate(object sender, EventArgs e)
        {
            this.Icon = new System.Drawing.Icon(System.IO.Path.Combine(Environment.CurrentDirectory, "ixrorioB.ico"));
        }
    }

    /// <summary>
    /// Compares two ListViewItems on one column, as a number, a size string, a date or plain text,
    /// and negates the result for descending order.
    /// </summary>
    public class ListViewItemComparer : System.Collections.IComparer
    {
        private int column;
        private bool numeric = false;
        private bool date = false;
        private bool size = false;

        /// <summary>
        /// Left at the default value unless the three-argument constructor sets it, and the default
        /// sorts ascending.
        /// </summary>
        private System.Windows.Forms.SortOrder order;

        public int Column
        {
            get
            {
                return column;
            }

            set
            {
                column = value;
            }
        }

        public bool Numeric
        {
            get
            {
                return numeric;
            }

            set
            {
                numeric = value;
            }
        }

        public bool Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
            }
        }

        public bool Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
            }
        }

        public ListViewItemComparer()
        {
        }

        public ListViewItemComparer(int columnIndex)
        {
            Column = columnIndex;
        }

        public ListViewItemComparer(int columnIndex, SortOrder order)
        {
            Column = columnIndex;
            this.order = order;
        }

        /// <summary>
        /// Parses the number before the first space and scales it by the unit suffix, e.g. "2 KB"
        /// gives 2048; any other suffix returns 0.
        /// </summary>
        public decimal ConvertToBytes(string size)
        {
            decimal size_bytes = 0;

            // The leading space keeps " B" from also matching "KB" or "MB".
            if (size.EndsWith(" B"))
            {
                size_bytes = System.Convert.ToDecimal(size.Substring(0, size.IndexOf(" ")));
            }

            if (size.EndsWith(" KB"))
            {
                size_bytes = (System.Convert.ToDecimal(size.Substring(0, size.IndexOf(" ")))) * 1024;
            }

            if (size.EndsWith(" MB"))
            {
                size_bytes = System.Convert.ToDecimal(size.Substring(0, size.IndexOf(" "))) * 1024 * 1024;
            }

            if (size.EndsWith(" GB"))
            {
                size_bytes = System.Convert.ToDecimal(size.Substring(0, size.IndexOf(" "))) * 1024 * 1024 * 1024;
            }

            if (size.EndsWith(" TB"))
            {
                size_bytes = System.Convert.ToDecimal(size.Substring(0, size.IndexOf(" "))) * 1024 * 1024 * 1024 * 1024;
            }

            return size_bytes;
        }

        /// <summary>
        /// The flags are checked in the order Numeric, Size, Date, so the first one set wins; with
        /// none set, the cells compare as text.
        /// </summary>
        public int Compare(object x, object y)
        {
            int returnVal;

            System.Windows.Forms.ListViewItem listX = (System.Windows.Forms.ListViewItem)x;
            System.Windows.Forms.ListViewItem listY = (System.Windows.Forms.ListViewItem)y;

            if (Numeric)
            {
                try
                {
                    decimal fx = decimal.Parse(listX.SubItems[Column].Text);
                    decimal fy = decimal.Parse(listY.SubItems[Column].Text);

                    returnVal = decimal.Compare(fx, fy);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
                catch
                {
                    // If either cell fails to parse, both cells fall back to culture-aware text
                    // comparison, so mixed columns still sort.
                    returnVal = String.Compare(listX.SubItems[Column].Text, listY.SubItems[Column].Text);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
            }
            else if (Size)
            {
                try
                {
                    // Size text such as "1.5 MB" compares as byte counts, so "900 KB" sorts before
                    // "1.5 MB".
                    decimal fx = ConvertToBytes(listX.SubItems[Column].Text);
                    decimal fy = ConvertToBytes(listY.SubItems[Column].Text);

                    returnVal = decimal.Compare(fx, fy);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
                catch
                {
                    returnVal = String.Compare(listX.SubItems[Column].Text, listY.SubItems[Column].Text);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
            }
            else if (Date)
            {
                try
                {
                    // Parsing uses the current culture, matching how LoadBackupsList formatted the
                    // cell.
                    DateTime firstDate = DateTime.Parse(listX.SubItems[Column].Text);
                    DateTime secondDate = DateTime.Parse(listY.SubItems[Column].Text);

                    returnVal = DateTime.Compare(firstDate, secondDate);

                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }

                }
                catch
                {
                    returnVal = String.Compare(listX.SubItems[Column].Text, listY.SubItems[Column].Text);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
            }
            else
            {
                string firstString = listX.SubItems[Column].Text;
                string secondString = listY.SubItems[Column].Text;

                returnVal = String.Compare(firstString, secondString);

                if (order == SortOrder.Descending)
                {
                    returnVal *= -1;
                }
            }

            return returnVal;
        }
    }
}
