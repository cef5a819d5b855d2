/*
 * Root binding data for the main window. It holds collections of entries, devices and partitions,
 * a grouped view over the devices, and a ViewModel. The grouped view wraps the ListDevices
 * instance, so adds and removes show up in the grouping. Assigning a new collection to ListDevices
 * leaves the view on the old one until UpdateDeviceGroupInfo is called again.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using RecordSetting.Define;
using CMSDataModel;
using System.Windows.Data;

namespace RecordSetting.UIData
{
    public class CQMainUI : INotifyPropertyChanged
    {
        private ViewModel m_ViewModel;

        public ObservableCollection<CQFosData> FosDatas { get; set; }

        public ObservableCollection<Device> ListDevices { get; set; }

        private ListCollectionView m_listDeviceGroup;

        public ObservableCollection<Partition> ListPartition { get; set; }

        //构造函数
        public CQMainUI()
        {
            FosDatas = new ObservableCollection<CQFosData>();
            ListDevices = new ObservableCollection<Device>();
            ListPartition = new ObservableCollection<Partition>();

            // Must run after ListDevices is created, because the view wraps that collection.
            UpdateDeviceGroupInfo();
            m_ViewModel = new ViewModel(765, 359);
        }

        /// <summary>
        /// 数据界面属性包装
        /// </summary>

        public ViewModel ViewModel
        {
            get { return m_ViewModel; }
            set { m_ViewModel = value; Update("ViewModel"); }
        }

        public ListCollectionView ListDeviceGroup
        {
            get { return m_listDeviceGroup; }
            set { m_listDeviceGroup = value; Update("ListDeviceGroup"); }
        }

        //事件绑定
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Builds a fresh view on each call and groups devices by the property named in
        /// strGroupByInfo. Devices sharing a ParentID by default land in one group. Setting the
        /// property raises PropertyChanged, so bindings switch to the new view.
        /// </summary>
        public void UpdateDeviceGroupInfo(string strGroupByInfo = "ParentID"
            , bool isSort = true, string strSortByInfo = "Name")
        {
            ListDeviceGroup = new ListCollectionView(ListDevices);
                //构造PropertyGroupDescription实例
            ListDeviceGroup.GroupDescriptions.Add(new PropertyGroupDescription(strGroupByInfo));
        }

    }
}
