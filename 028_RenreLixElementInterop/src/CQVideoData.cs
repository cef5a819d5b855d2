/*
 * Bindable state for one video view: the frame bitmap plus zoom and no-data flags. Setting Video,
 * IsShowZoom or IsNoData raises PropertyChanged with that property's name, so bound WPF elements
 * refresh, while Key raises nothing.
 */
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace RenreLixElement_Interop
{
    public class CQVideoData : INotifyPropertyChanged
    {
        private bool m_IsNoData { get; set; }

        public int Key { get; set; }
        private WriteableBitmap m_Video;
        public WriteableBitmap Video { get { return m_Video; } set { m_Video = value; Update("Video"); } }
        private bool m_IsShowZoom = false;
        public bool IsShowZoom { get { return m_IsShowZoom; } set { m_IsShowZoom = value; Update("IsShowZoom"); } }
        public bool IsNoData { get { return m_IsNoData; } set { m_IsNoData = value; Update("IsNoData"); } }


        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            // When nothing has subscribed, the event is null and raising is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
