/*
 * Event data carrying a downloading flag, plus a width and height that start at 248 by 54.
 */
using System;


namespace PlayBack
{
    public class QEventArgs : EventArgs
    {
        public bool IsDownloading
        {
            get;
            set;
        }
        public int Width
        {
            get;
            set;
        }
        public int Height
        {
            get;
            set;
        }
        public QEventArgs(bool isdownloading)
        {
            // The setters are public, so handlers may overwrite these starting sizes.
            this.Width = 248;
            this.Height = 54;
            this.IsDownloading = isdownloading;
        }
    }
}
