/*
 * Player contract: Play takes locator and option arrays, Stop halts it, GetControl embeds it.
 */
using System.Windows.Forms.Integration;

namespace DORSAZA.HostAddInViews
{
    public interface IAddInControl
    {
        void Play( string[] mrlList, string[] options);
        void Stop();
        ElementHost GetControl();
    }
}
