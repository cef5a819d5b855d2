using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

#if REMOTEBACKUPCOMMON
namespace RemoteBackupCommon.UI
#elif MULTIPLAYBACKCOMMON
namespace MultiPlayBackCommon.UI
#else
namespace QEagleEyesPlaybackCommon.UI
#endif
{
    /// <summary>
    /// Date collection that makes the owning calendar recompute its blocked-out days after every
    /// insert, remove, replace or clear.
    /// </summary>
    public class QCalendar_BlockoutList : ObservableCollection<DateTime>
    {
        public QCalendar_BlockoutList(QCalendar calendar)
        {
            m_Owner = calendar;
        }

        protected override void InsertItem(int index, DateTime item)
        {
            base.InsertItem(index, item);
            // The call comes after the base insert, so the owner already sees the new date.
            m_Owner.UpdateBlockoutMode();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Clear raises only Reset, with no RemoveItem per item, so this is the only place a
            // clear reaches the owner. The owner runs before subscribers are notified.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                m_Owner.UpdateBlockoutMode();
            base.OnCollectionChanged(e);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            m_Owner.UpdateBlockoutMode();
        }

        protected override void SetItem(int index, DateTime item)
        {
            base.SetItem(index, item);
            m_Owner.UpdateBlockoutMode();
        }

        /// <summary>
        /// Set only in the constructor; a null calendar makes the first change throw.
        /// </summary>
        private QCalendar m_Owner;
    }
}
