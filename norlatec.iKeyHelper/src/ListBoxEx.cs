using System;
using System.Drawing;
using System.Windows.Forms;
using norlatec.iKeyHelper.Properties;

namespace norlatec.iKeyHelper
{
    /// <summary>
    /// Draws its ListBoxItemEx rows itself. A category row shows its icon, its title and a "+"
    /// (closed) or "-" (Options == 1) at x 670 to 710, where HelperMainForm's click opens or
    /// closes it. A check row shows its title, its result (its Infos before it is checked) and,
    /// for a problem, its ErrMsg, coloured by ErrorFlag.
    /// </summary>
    public class ListBoxEx : ListBox
    {
        private readonly Font titleFont = new Font("微软雅黑", 12);
        private readonly Font textFont = new Font("微软雅黑", 10);
        private readonly StringFormat centered = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        public ListBoxEx()
        {
            this.DrawMode = DrawMode.OwnerDrawVariable;
        }

        /// <summary>
        /// 0正常，1警告，2错误,-1未检测
        /// </summary>
        private static Color FlagColor(int errorFlag)
        {
            switch (errorFlag)
            {
                case 0: return Color.FromArgb(0, 153, 51);
                case 1: return Color.FromArgb(255, 136, 9);
                case 2: return Color.FromArgb(230, 0, 0);
                default: return Color.FromArgb(127, 127, 127);
            }
        }

        /// <summary>
        /// Click carries the mouse position, as Windows' ListBox gives it; Mono's hands on plain
        /// EventArgs.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Point p = this.PointToClient(Control.MousePosition);
            base.OnClick(e as MouseEventArgs ?? new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (e.Index >= 0 && e.Index < this.Items.Count)
            {
                e.ItemHeight = ((ListBoxItemEx)this.Items[e.Index]).isCategory ? 40 : 48;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= this.Items.Count)
            {
                return;
            }
            ListBoxItemEx item = (ListBoxItemEx)this.Items[e.Index];
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            if (item.isCategory)
            {
                using (SolidBrush back = new SolidBrush(Color.FromArgb(242, 242, 242)))
                using (SolidBrush blue = new SolidBrush(Color.FromArgb(81, 154, 225)))
                {
                    g.FillRectangle(back, r.X, r.Y + 1, r.Width, r.Height - 2);
                    // If the resource is missing, no icon is drawn.
                    Image img = item.ImgResName == null ? null : (Image)Resources.ResourceManager.GetObject(item.ImgResName);
                    if (img != null)
                    {
                        g.DrawImage(img, new Rectangle(r.X + 8, r.Y + 4, 32, 32));
                        img.Dispose();
                    }
                    g.DrawString(item.Titel, this.titleFont, Brushes.Black, r.X + 48, r.Y + 9);
                    g.DrawString(item.Options == 1 ? "-" : "+", this.titleFont, blue, new RectangleF(670, r.Y, 40, r.Height), this.centered);
                }
            }
            else
            {
                g.FillRectangle(Brushes.White, r);
                using (SolidBrush flag = new SolidBrush(FlagColor(item.ErrorFlag)))
                {
                    g.DrawString(item.Titel, this.textFont, Brushes.Black, r.X + 48, r.Y + 4);
                    g.DrawString(item.ErrorFlag == -1 ? item.Infos : item.Result, this.textFont, flag, r.X + 200, r.Y + 4);
                    if (item.ErrorFlag > 0 && !String.IsNullOrEmpty(item.ErrMsg))
                    {
                        g.DrawString(item.ErrMsg.Replace("\n", " "), this.textFont, flag, r.X + 200, r.Y + 25);
                    }
                }
            }
        }
    }
}
