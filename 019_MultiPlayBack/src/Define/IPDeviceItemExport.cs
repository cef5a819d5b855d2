/*
 * Extends IPDevice with the selection flag, export state and playback mode used for one row of a
 * device export list.
 */
using MultiPlayBackCommon.Define;
using MultiPlayBack.UIData;

namespace MultiPlayBack.Define
{
    public class IPDeviceItemExport : IPDevice
    {
        private bool m_IsSelect;
        private StateTypes m_StateType;

        public MultiPlayBackUIData.SelectModes PlaybackMode { get; set; }


        /// <summary>
        /// Copies the device through the base constructor; the state defaults to OK unless the
        /// caller passes another value.
        /// </summary>
        public IPDeviceItemExport(IPDevice data, StateTypes statetype = StateTypes.OK)
            : base(data)
        {
            m_StateType = statetype;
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
        /// As with IsSelect, the setter passes its name to the base class's Update after storing
        /// the value.
        /// </summary>
        public StateTypes StateType
        {
            get
            {
                return m_StateType;
            }
            set
            {
                m_StateType = value;
                Update("StateType");
            }
        }


        public enum StateTypes
        {
            OK, NoRecordData, NoPermessionBuckup
        }
    }
}
