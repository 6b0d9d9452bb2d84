// Stand-in for System.Windows.Forms.DataVisualization's Chart, which Mono does not implement: only the
// members that Form3 uses, painting the points plainly (slices for Doughnut, bars for Bar, a label per point).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Bar, Doughnut }

    public class ChartArea
    {
        public string Name { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class DataPoint
    {
        public string AxisLabel { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Chart OWNER;

        public void AddXY(object xValue, object yValue)
        {
            Add(new DataPoint { AxisLabel = Convert.ToString(xValue), YValues = new[] { Convert.ToDouble(yValue) } });
            OWNER?.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OWNER?.Invalidate();
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public SeriesChartType ChartType { get; set; }
        public int YValuesPerPoint { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class SeriesCollection : Collection<Series>
    {
        internal Chart OWNER;

        public Series this[string name] => this.First(s => s.Name == name);

        protected override void InsertItem(int index, Series item)
        {
            item.Points.OWNER = OWNER;
            base.InsertItem(index, item);
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] COLORS = { Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple };

        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public SeriesCollection Series { get; }
        public Color BorderlineColor { get; set; }

        public Chart()
        {
            Series = new SeriesCollection { OWNER = this };
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public void BeginInit() { }

        public void EndInit() { Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Every series is painted across the whole control, one over another; the ChartArea
            // and Legend names are stored but not used in this stub, unlike the real Chart, which
            // draws each series in its named chart area.
            foreach (Series series in Series)
            {
                if (series.ChartType == SeriesChartType.Doughnut)
                    PaintDoughnut(e.Graphics, series);
                else
                    PaintBars(e.Graphics, series);
            }
        }

        private void PaintDoughnut(Graphics g, Series series)
        {
            double total = series.Points.Sum(p => Math.Max(p.YValues[0], 0));
            int side = Math.Min(Width / 2, Height) - 10;
            Rectangle ring = new Rectangle(5, (Height - side) / 2, side, side);
            float start = -90;

            for (int i = 0; i < series.Points.Count; i++)
            {
                DataPoint point = series.Points[i];
                float sweep = total > 0 ? (float)(Math.Max(point.YValues[0], 0) * 360 / total) : 0;

                using (Brush brush = new SolidBrush(COLORS[i % COLORS.Length]))
                {
                    if (sweep > 0)
                        g.FillPie(brush, ring, start, sweep);

                    g.FillRectangle(brush, side + 15, 10 + i * 20, 12, 12);
                }
                g.DrawString(point.AxisLabel + ": " + point.YValues[0], Font, Brushes.Black, side + 32, 9 + i * 20);
                start += sweep;
            }

            using (Brush hole = new SolidBrush(BackColor))
            {
                g.FillEllipse(hole, ring.X + side / 4, ring.Y + side / 4, side / 2, side / 2);
            }
        }

        private void PaintBars(Graphics g, Series series)
        {
            if (series.Points.Count == 0)
                return;

            double max = series.Points.Max(p => p.YValues[0]);
            int height = Math.Max((Height - 10) / series.Points.Count, 1);

            for (int i = 0; i < series.Points.Count; i++)
            {
                DataPoint point = series.Points[i];
                int width = max > 0 ? (int)(point.YValues[0] * (Width / 2) / max) : 0;

                using (Brush brush = new SolidBrush(COLORS[0]))
                {
                    g.FillRectangle(brush, 5, 5 + i * height, width, Math.Max(height - 4, 1));
                }
                g.DrawString(point.AxisLabel + ": " + point.YValues[0].ToString("0.##"), Font, Brushes.Black, width + 10, 5 + i * height);
            }
        }
    }
}
