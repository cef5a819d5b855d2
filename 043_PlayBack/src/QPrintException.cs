using System;
using System.Diagnostics;

namespace PlayBack
{
    /// <summary>
    /// Writes the errors and notes of one module to Trace, each line headed by the application and module names.
    /// </summary>
    public class QPrintException
    {
        private readonly string m_Head;

        public QPrintException(string app, string module)
        {
            m_Head = app + " " + module + " ";
        }

        public void Print(Exception ex)
        {
            Print(ex, "");
        }

        public void Print(Exception ex, string message)
        {
            Trace.WriteLine(m_Head + message + " " + ex.Message);
            Trace.WriteLine(m_Head + ex.StackTrace);
        }

        public void Print(string message)
        {
            Trace.WriteLine(m_Head + message);
        }
    }
}
