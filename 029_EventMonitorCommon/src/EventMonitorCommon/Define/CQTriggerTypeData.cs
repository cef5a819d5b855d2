/*
 * Holds one selectable trigger type (its name, icon and index) with a selection flag that raises
 * PropertyChanged, so bound views refresh when the selection changes. Only IsSelected sends a
 * notification; Name, ICon and Index are plain auto-properties, and setting them after binding
 * does not update the view.
 */
using System;
using System.Linq;

using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace EventMonitorCommon.Define
{
    /// <summary>
    /// 選択できるイベントタイプと選択しているイベント番号
    /// </summary>
    public class CQTriggerTypeData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>選択状況</summary>
        private bool m_IsSelected;

        public CQTriggerTypeData()
        {
            m_IsSelected = false;
        }

        /// <summary>選択状況</summary>
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                // The notification is raised on every set, even when the value does not change.
                m_IsSelected = value;
                Update("IsSelected");
            }
        }

        /// <summary>イベント名</summary>
        public string Name { get; set; }

        /// <summary>アイコン画像</summary>
        public BitmapImage ICon { get; set; }

        /// <summary>TriggerTypeIndex</summary>
        public int Index { get; set; }

        /// <summary>プロパティの変更</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティの変更処理
        /// </summary>
        /// <param name="name">変更するプロパティ名</param>
        void Update(string name)
        {
            // The null check skips raising the event when no handler is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            // For example, Index 2, Name "X" and selected give "Index:2 Name:X IsSelected:True".
            return String.Format("Index:{0} Name:{1} IsSelected:{2}", this.Index, this.Name, this.IsSelected);
        }

    }
}
