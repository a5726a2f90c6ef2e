using System.Drawing;
using System.Windows.Forms;

namespace norlatec.iKeyHelper
{
    /// <summary>
    /// A flat progress bar: a light track and a blue bar for Value, painted by the control itself.
    /// </summary>
    public class MyProgressBar : ProgressBar
    {
        public MyProgressBar()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.FromArgb(242, 242, 242));
            if (this.Maximum > this.Minimum)
            {
                int width = this.Width * (this.Value - this.Minimum) / (this.Maximum - this.Minimum);
                using (SolidBrush bar = new SolidBrush(Color.FromArgb(81, 154, 225)))
                {
                    e.Graphics.FillRectangle(bar, 0, 0, width, this.Height);
                }
            }
        }
    }
}
