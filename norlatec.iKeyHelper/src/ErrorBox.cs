/*
 * Draws a row of check results, one 91-pixel cell per item, with a 36-pixel icon and the item's
 * short name below it. Items arrive through AddItem and OnPaint draws them in the order they were
 * added. The constructor turns on user painting with double buffering, so the whole row is drawn
 * off-screen first.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using norlatec.iKeyHelper.Properties;

namespace norlatec.iKeyHelper
{
    public class ErrorBox : PictureBox
    {
        private List<ListBoxItemEx> list = new List<ListBoxItemEx>();

        public ErrorBox()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }

        public List<ListBoxItemEx> Items
        {
            get { return list; }
        }

        /// <summary>
        /// Duplicates are judged by ListBoxItemEx.Equals, which compares IDs, so a later item whose
        /// ID is already present is dropped.
        /// </summary>
        public void AddItem(ListBoxItemEx item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (list.Count > 0)
            {
                int x = 14;
                int y = 2;
                Image img;
                foreach (ListBoxItemEx item in list)
                {
                    img = null;
                    // For ID "21" the icon is that of the browser named in the error message; if
                    // several names appear, the last one in this array wins.
                    if ("21".Equals(item.ID))
                    {

                        foreach (string item2 in new string[] { Browser.TYPE_IE, Browser.TYPE_360, Browser.TYPE_CHROME, Browser.TYPE_FIREFOX, Browser.TYPE_SOGOU })
                        {
                            if (item.ErrMsg.IndexOf(item2) >= 0)
                            {
                                string resName = item2;
                                if ("360".Equals(item2))
                                {
                                    resName = "_" + item2;
                                }
                                img = (Image)Resources.ResourceManager.GetObject(resName + "_50");
                            }
                        }
                    }
                    else
                    {
                        // Other items use ImgResName, an underscore and ErrorFlag, e.g. "net" with
                        // flag 2 gives "net_2"; when no such resource exists, only the text is
                        // drawn.
                        img = (Image)Resources.ResourceManager.GetObject(item.ImgResName + "_" + item.ErrorFlag);
                    }

                    if (img != null)
                    {
                        e.Graphics.DrawImage(img, new Rectangle(x + 3, y, 36, 36));
                        // The resource manager gives a new image on each call.
                        img.Dispose();
                    }
                    using (Font font = new Font("微软雅黑", 10))
                    using (SolidBrush brush = item.ErrorFlag == 2 ? new SolidBrush(Color.FromArgb(255, 136, 9)) : new SolidBrush(Color.FromArgb(127, 127, 127)))
                    {
                        // Centring assumes 13 pixels per character: a 4-character name at x=14
                        // starts at 14 + (91-52)/2 - 26 = 7.
                        e.Graphics.DrawString(item.ShortName, font, brush, new PointF(x + ((91 - item.ShortName.Length * 13) / 2) - 26, y + 35));
                    }
                    x += 91;
                }
            }
        }
    }
}
