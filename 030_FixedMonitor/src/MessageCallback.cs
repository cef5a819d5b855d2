/*
 * Shows each callback message to the user as a modal information dialog captioned FixedMonitor.
 */
using CMSMessageInterface;
using System.Windows.Forms;

namespace FixedMonitor
{
     public class MessageCallback : ICallbackService
     {
          public void SendCallbackMessage(string message)
          {
               // Blocks the calling thread until the user presses OK.
               MessageBox.Show(message, "FixedMonitor", MessageBoxButtons.OK, MessageBoxIcon.Information);
          }
     }
}
