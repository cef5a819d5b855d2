/*
 * Wraps an IPDevice with list-selection state and a list of child items, so devices can be shown
 * as a tree with selectable rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MultiPlayBackCommon.Define;

namespace MultiPlayBack.Define
{
    public class IPDeviceItem : IPDevice
    {
        private SelectTypes m_SelectType;
        private bool m_IsSelect;

        /// <summary>
        /// Both constructors create an empty list, so it is never null unless a caller assigns
        /// null.
        /// </summary>
        public List<IPDeviceItem> SubList { get; set; }

        public IPDeviceItem()
        {
            SubList = new List<IPDeviceItem>();
        }

        public IPDeviceItem(IPDevice data)
            : base(data)
        {
            SubList = new List<IPDeviceItem>();
        }

        /// <summary>
        /// Each setter stores the value first and then passes the property name to the base class's
        /// Update.
        /// </summary>
        public SelectTypes SelectType
        {
            get
            {
                return m_SelectType;
            }
            set
            {
                m_SelectType = value;
                Update("SelectType");
            }
        }

        public bool IsSelect
        {
            get { return m_IsSelect; }
            set
            {
                m_IsSelect = value;
                Update("IsSelect");
            }
        }

        /// <summary>
        /// Builds a one-line summary of the connection and selection fields.
        /// </summary>
        public override string ToString()
        {
            StringBuilder d = new StringBuilder();

            d.Append("IP:" + IP);
            d.Append(" Port:" + Port);
            d.Append(" Channel:" + Channel);
            d.Append(" DeviceType:" + DeviceType);
            d.Append(" IsSelect:" + IsSelect);

            return d.ToString();
        }

        public enum SelectTypes
        {
            None, ListViewSelect, OCXSelect
        }
    }
}
