namespace IXRORIO
{
    partial class Form3
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form3));
            this.lvBuckets = new System.Windows.Forms.ListView();
            this.colBucketName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.chrStorage = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.gbStorage = new System.Windows.Forms.GroupBox();
            this.chrBackups = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.gbBuckets = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.gbBackupsList = new System.Windows.Forms.GroupBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.lvBackupsList = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colLastModified = new System.Windows.Forms.ColumnHeader();
            this.colFileSize = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.chrStorage)).BeginInit();
            this.gbStorage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chrBackups)).BeginInit();
            this.gbBuckets.SuspendLayout();
            this.gbBackupsList.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvBuckets
            // 
            this.lvBuckets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colBucketName,
            this.colSize});
            this.lvBuckets.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvBuckets.FullRowSelect = true;
            this.lvBuckets.GridLines = true;
            this.lvBuckets.HideSelection = false;
            this.lvBuckets.Location = new System.Drawing.Point(6, 19);
            this.lvBuckets.Name = "lvBuckets";
            this.lvBuckets.Size = new System.Drawing.Size(275, 265);
            this.lvBuckets.TabIndex = 0;
            this.lvBuckets.UseCompatibleStateImageBehavior = false;
            this.lvBuckets.View = System.Windows.Forms.View.Details;
            this.lvBuckets.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvBuckets_ColumnClick);
            this.lvBuckets.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvBuckets_MouseDoubleClick);
            // 
            // colBucketName
            // 
            this.colBucketName.Text = "Bucket Name";
            this.colBucketName.Width = 180;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.Width = 99;
            // 
            // chrStorage
            // 
            this.chrStorage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.chrStorage.BorderlineColor = System.Drawing.Color.Transparent;
            chartArea1.Name = "ChartArea1";
            this.chrStorage.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chrStorage.Legends.Add(legend1);
            this.chrStorage.Location = new System.Drawing.Point(8, 21);
            this.chrStorage.Name = "chrStorage";
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Doughnut;
            series1.Legend = "Legend1";
            series1.Name = "Storage";
            series1.YValuesPerPoint = 2;
            this.chrStorage.Series.Add(series1);
            this.chrStorage.Size = new System.Drawing.Size(365, 265);
            this.chrStorage.TabIndex = 2;
            this.chrStorage.Text = "Storage";
            // 
            // gbStorage
            // 
            this.gbStorage.Controls.Add(this.chrBackups);
            this.gbStorage.Controls.Add(this.chrStorage);
            this.gbStorage.Location = new System.Drawing.Point(305, 12);
            this.gbStorage.Name = "gbStorage";
            this.gbStorage.Size = new System.Drawing.Size(380, 292);
            this.gbStorage.TabIndex = 3;
            this.gbStorage.TabStop = false;
            this.gbStorage.Text = "Storage: ";
            // 
            // chrBackups
            // 
            chartArea2.Name = "ChartArea1";
            this.chrBackups.ChartAreas.Add(chartArea2);
            legend2.Name = "Legend1";
            this.chrBackups.Legends.Add(legend2);
            this.chrBackups.Location = new System.Drawing.Point(8, 20);
            this.chrBackups.Name = "chrBackups";
            series2.ChartArea = "ChartArea1";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Bar;
            series2.Legend = "Legend1";
            series2.Name = "Backups";
            this.chrBackups.Series.Add(series2);
            this.chrBackups.Size = new System.Drawing.Size(365, 265);
            this.chrBackups.TabIndex = 3;
            this.chrBackups.Text = "Backups";
            // 
            // gbBuckets
            // 
            this.gbBuckets.Controls.Add(this.lvBuckets);
            this.gbBuckets.Location = new System.Drawing.Point(13, 13);
            this.gbBuckets.Name = "gbBuckets";
            this.gbBuckets.Size = new System.Drawing.Size(286, 292);
            this.gbBuckets.TabIndex = 4;
            this.gbBuckets.TabStop = false;
            this.gbBuckets.Text = "Buckets :";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(603, 311);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // gbBackupsList
            // 
            this.gbBackupsList.Controls.Add(this.btnRefresh);
            this.gbBackupsList.Controls.Add(this.btnBack);
            this.gbBackupsList.Controls.Add(this.lvBackupsList);
            this.gbBackupsList.Location = new System.Drawing.Point(13, 13);
            this.gbBackupsList.Name = "gbBackupsList";
            this.gbBackupsList.Size = new System.Drawing.Size(286, 329);
            this.gbBackupsList.TabIndex = 1;
            this.gbBackupsList.TabStop = false;
            this.gbBackupsList.Text = "Backups List: ";
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnRefresh.BackgroundImage")));
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnRefresh.Location = new System.Drawing.Point(257, 295);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(24, 24);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(6, 295);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // lvBackupsList
            // 
            this.lvBackupsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colLastModified,
            this.colFileSize});
            this.lvBackupsList.FullRowSelect = true;
            this.lvBackupsList.GridLines = true;
            this.lvBackupsList.HideSelection = false;
            this.lvBackupsList.Location = new System.Drawing.Point(6, 19);
            this.lvBackupsList.Name = "lvBackupsList";
            this.lvBackupsList.Size = new System.Drawing.Size(275, 266);
            this.lvBackupsList.TabIndex = 0;
            this.lvBackupsList.UseCompatibleStateImageBehavior = false;
            this.lvBackupsList.View = System.Windows.Forms.View.Details;
            this.lvBackupsList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvBackupsList_ColumnClick);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 110;
            // 
            // colLastModified
            // 
            this.colLastModified.Text = "Last Modified";
            this.colLastModified.Width = 90;
            // 
            // colFileSize
            // 
            this.colFileSize.Text = "Size";
            this.colFileSize.Width = 70;
            // 
            // Form3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 351);
            this.Controls.Add(this.gbBackupsList);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.gbBuckets);
            this.Controls.Add(this.gbStorage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Passport CloudSave™ - Storage Details";
            this.Activated += new System.EventHandler(this.Form3_Activated);
            this.Deactivate += new System.EventHandler(this.Form3_Deactivate);
            this.Load += new System.EventHandler(this.Form3_Load);
            ((System.ComponentModel.ISupportInitialize)(this.chrStorage)).EndInit();
            this.gbStorage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chrBackups)).EndInit();
            this.gbBuckets.ResumeLayout(false);
            this.gbBackupsList.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ListView lvBuckets;
        private System.Windows.Forms.ColumnHeader colBucketName;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.DataVisualization.Charting.Chart chrStorage;
        private System.Windows.Forms.GroupBox gbStorage;
        private System.Windows.Forms.GroupBox gbBuckets;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.GroupBox gbBackupsList;
        private System.Windows.Forms.ListView lvBackupsList;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colLastModified;
        private System.Windows.Forms.ColumnHeader colFileSize;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.DataVisualization.Charting.Chart chrBackups;
        private System.Windows.Forms.Button btnRefresh;
    }
}
