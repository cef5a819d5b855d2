using System.ComponentModel;

namespace JoystickProcess.UIData
{
    /// <summary>
    /// What the input window shows: the function and mode of the keypad, the number entered, and
    /// any extra text.
    /// </summary>
    public class JoystickMontiorUIData : INotifyPropertyChanged
    {
        private string m_Function = "";
        private string m_Mode = "";
        private string m_Data = "";
        private string m_Extra = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Function
        {
            get { return m_Function; }
            set { m_Function = value; Changed("Function"); }
        }

        public string Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; Changed("Mode"); }
        }

        public string Data
        {
            get { return m_Data; }
            set { m_Data = value; Changed("Data"); }
        }

        public string Extra
        {
            get { return m_Extra; }
            set { m_Extra = value; Changed("Extra"); }
        }

        private void Changed(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
