/*
 * Holds one row of the check list. The two-argument constructor builds a category heading; the
 * six-argument one builds a check item with a short name, details and an image resource name. The
 * status fields are volatile so that writes from one thread, such as WebSocketClient's message
 * handler, are seen by the code that paints. Equality rests on the type and ID alone, so
 * collections treat items with the same ID as one.
 */
using System;
using System.Collections.Generic;

namespace norlatec.iKeyHelper
{
    public class ListBoxItemEx
    {
        private String id;
        private String short_name;
        private String name;
        private String titel;
        private String infos;
        private bool is_category;
        private String img_name;

        //扩展字段
        private volatile String result = "正在准备检测...";
        private volatile String err_msg = String.Empty;
        /// <summary>
        /// ErrorBox turns this flag into an icon suffix and draws flag 2 in orange.
        /// </summary>
        private volatile int error_flag = -1;//0正常，1警告，2错误,-1未检测
        private volatile int options = 0;
        /// <summary>
        /// Parent, SubItems and ExtParams are never set by the constructors; SubItems and ExtParams
        /// start empty, and only their contents can change.
        /// </summary>
        private ListBoxItemEx parent;
        private List<String> subItems = new List<string>();
        private Dictionary<string, string> extParams = new Dictionary<string, string>();

        public ListBoxItemEx()
        {

        }

        /// <summary>
        /// Name and Titel both take the title, while ShortName, Infos and ImgResName stay null.
        /// </summary>
        public ListBoxItemEx(String ID, String Titel)
        {
            this.ID = ID;
            this.Name = Titel;
            this.Titel = Titel;

            isCategory = true;
        }

        public ListBoxItemEx(String ID, String Name, String Titel, String ShortName, String Infos, String ImgResName)
        {
            this.ID = ID;
            this.Name = Name;
            this.Titel = Titel;
            this.ShortName = ShortName;
            this.Infos = Infos;

            isCategory = false;

            this.ImgResName = ImgResName;
        }

        public String ID
        {
            get { return id; }
            set { id = value; }
        }

        public String ShortName
        {
            get { return short_name; }
            set { short_name = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Titel
        {
            get { return titel; }
            set { titel = value; }
        }

        public String Infos
        {
            get { return infos; }
            set { infos = value; }
        }

        public String Result
        {
            get { return result; }
            set { result = value; }
        }

        public String ErrMsg
        {
            get { return err_msg; }
            set { err_msg = value; }
        }

        public bool isCategory
        {
            get { return is_category; }
            set { is_category = value; }
        }

        public int ErrorFlag
        {
            get { return error_flag; }
            set { error_flag = value; }
        }

        public String ImgResName
        {
            get { return img_name; }
            set { img_name = value; }
        }

        public int Options
        {
            get { return options; }
            set { options = value; }
        }

        public ListBoxItemEx Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public List<String> SubItems
        {
            get { return subItems; }
        }

        public Dictionary<string, string> ExtParams
        {
            get { return extParams; }
        }

        /// <summary>
        /// Requires both objects to have exactly the same runtime type, so a subclass instance
        /// never equals a base instance with the same ID.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }
            else if (this == obj)
            {
                return true;
            }
            else
            {
                ListBoxItemEx tobj = (ListBoxItemEx)obj;
                return this.ID.Equals(tobj.ID);
            }
        }

        public override int GetHashCode()
        {
            // Built from the same type and ID as Equals, so equal items hash alike; ID must be set
            // before an item goes into a hashed collection.
            return GetType().GetHashCode() * 31 + this.ID.GetHashCode();
        }

    }
}
