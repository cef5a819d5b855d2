using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace VMS
{
    /// <summary>
    /// A popup that stays over its window without staying over every other program: WPF opens popups as topmost
    /// windows, so when it opens, and again when its window is activated, its window is taken out of the topmost band.
    /// </summary>
    public class PopupNonTopmost : Popup
    {
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;
        private Window m_Owner;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            Window owner = Window.GetWindow(this);
            if (owner != m_Owner)
            {
                if (m_Owner != null) m_Owner.Activated -= Owner_Activated;
                m_Owner = owner;
                if (m_Owner != null) m_Owner.Activated += Owner_Activated;
            }
            SetNotTopmost();
        }

        private void Owner_Activated(object sender, EventArgs e)
        {
            if (IsOpen) SetNotTopmost();
        }

        private void SetNotTopmost()
        {
            HwndSource source = Child == null ? null : PresentationSource.FromVisual(Child) as HwndSource;
            if (source != null)
                SetWindowPos(source.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}
