using System.Linq;
using System.Windows;
using VMS.WPFControls;

namespace VMS.CustomMessageBox.WPFControls
{
    public enum WPFMessageBoxButtons { OK, YesNo }

    public enum WPFMessageBoxImage { Information, Error, Question, Tick }

    /// <summary>
    /// None when the box is closed without a button.
    /// </summary>
    public enum WPFMessageBoxResult { None, OK, Yes, No }

    /// <summary>
    /// The CMS message box: a modal dialog over the active window of the program, with a caption, a text, an image and
    /// its buttons; Show returns the button that closed it.
    /// </summary>
    public static class WPFMessageBox
    {
        public static WPFMessageBoxResult Show(string caption, string text, WPFMessageBoxImage image)
        {
            return Show(caption, text, WPFMessageBoxButtons.OK, image);
        }

        public static WPFMessageBoxResult Show(string caption, string text, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            WPFMessageBoxWindow box = new WPFMessageBoxWindow(caption, text, buttons, image);
            if (Application.Current != null)
            {
                Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && owner != box)
                {
                    box.Owner = owner;
                    box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            box.ShowDialog();
            return box.Result;
        }
    }
}
