/*
 * Drives the program's windows through StandIns.RunWithWindow, which runs it with the given
 * arguments and hands the open form to a callback. Each callback finds controls by name, clicks
 * buttons or raises events, copies what the controls show into locals and then closes the window.
 * Assertions run after the call returns, alongside its exit code.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace IXRORIO.Tests
{
    [Collection("stand-ins")]
    public class WindowTests
    {
        /// <summary>
        /// Reads one subitem column of every row in display order, so the results reflect any sort
        /// the list applies.
        /// </summary>
        private static string[] Column(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        [Fact]
        public void Storage_window_shows_buckets_doughnut_and_sorted_backups_list()
        {
            StandIns.Bucket("sqlbackups", ("contoso/sql/Sales.zip", 3000));
            StandIns.Bucket("filebackups", ("contoso/docs/a.zip", 2000), ("contoso/docs/b.zip", 500), ("contoso/docs/c.zip", 2500));
            CLDSVC.STORAGE_SIZE = "0.00001";
            // Filled inside the callback and asserted only after the window has closed and
            // RunWithWindow has returned.
            string[] buckets = null, sizes = null, backups = null, sortedBySize = null;
            double[] doughnut = null;
            int bars = 0;

            int code = StandIns.RunWithWindow(new string[0], form =>
            {
                ListView lvBuckets = StandIns.Find<ListView>(form, "lvBuckets");
                buckets = Column(lvBuckets, 0);
                sizes = Column(lvBuckets, 1);
                doughnut = StandIns.Find<Chart>(form, "chrStorage").Series["Storage"].Points.Select(p => p.YValues[0]).ToArray();

                Rectangle files = lvBuckets.Items[1].Bounds;
                // The point lies 5 pixels into the second row and at its vertical middle, so a hit
                // test picks filebackups.
                StandIns.Raise(lvBuckets, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, files.X + 5, files.Y + files.Height / 2, 0));
                ListView lvBackupsList = StandIns.Find<ListView>(form, "lvBackupsList");
                backups = Column(lvBackupsList, 0);
                bars = StandIns.Find<Chart>(form, "chrBackups").Series["Backups"].Points.Count;

                // Sorting by the size column orders b (500), a (2000), c (2500), unlike the name
                // order checked just before.
                StandIns.Raise(lvBackupsList, "OnColumnClick", new ColumnClickEventArgs(2));
                sortedBySize = Column(lvBackupsList, 0);

                // Closing the form is what lets RunWithWindow return its exit code.
                StandIns.Find<Button>(form, "btnClose").PerformClick();
            });

            Assert.Equal(0, code);
            Assert.Equal(new[] { "sqlbackups", "filebackups" }, buckets);
            // 3000 / 1024 = 2.93 KB and (2000 + 500 + 2500) / 1024 = 4.88 KB.
            Assert.Equal(new[] { "2.93 KB", "4.88 KB" }, sizes);
            // 3000 and 5000 bytes of 10737: SQL, files and free in whole percents.
            Assert.Equal(new double[] { 27, 46, 27 }, doughnut);
            Assert.Equal(new[] { "contoso/docs/a.zip", "contoso/docs/b.zip", "contoso/docs/c.zip" }, backups);
            Assert.Equal(3, bars);
            Assert.Equal(new[] { "contoso/docs/b.zip", "contoso/docs/a.zip", "contoso/docs/c.zip" }, sortedBySize);
        }

        [Fact]
        public void Password_dialog_ok_with_a_password_sets_it()
        {
            // WIN_PWD is static and outlives each test, so it is reset first.
            frmScheduler.WIN_PWD = string.Empty;

            int code = StandIns.RunWithWindow(new[] { "PASSWORD", "backup-user" }, form =>
            {
                // The padding checks that the stored password is trimmed.
                StandIns.Find<TextBox>(form, "txtWinPWD").Text = " secret ";
                StandIns.Find<Button>(form, "btnWinUidOK").PerformClick();
            });

            Assert.Equal(0, code);
            Assert.Equal("secret", frmScheduler.WIN_PWD);
        }

        [Fact]
        public void Password_dialog_stays_open_on_an_empty_ok_and_cancel_sets_nothing()
        {
            frmScheduler.WIN_PWD = string.Empty;
            bool openAfterEmptyOk = false;
            string user = null;

            int code = StandIns.RunWithWindow(new[] { "PASSWORD", "backup-user" }, form =>
            {
                user = StandIns.Find<Label>(form, "lblWinUID").Text;
                StandIns.Find<Button>(form, "btnWinUidOK").PerformClick();
                // An empty OK must leave the form both visible and among the application's open
                // forms.
                openAfterEmptyOk = form.Visible && Application.OpenForms.Cast<Form>().Contains(form);
                StandIns.Find<Button>(form, "btnWinPwdCancel").PerformClick();
            });

            // Cancel yields exit code 1, whereas a successful OK yields 0.
            Assert.Equal(1, code);
            Assert.Equal("backup-user", user);
            Assert.True(openAfterEmptyOk);
            Assert.Equal(string.Empty, frmScheduler.WIN_PWD);
        }
    }
}
