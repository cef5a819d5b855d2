using System;
using System.Windows.Input;

namespace VMS
{
    /// <summary>
    /// A user group of the user tab (privilege_user_group); id 0 holds the users in no group.
    /// </summary>
    public class UserGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A row of the user table (privilege_controller_user): the login name (user_name, also the name shown), the level,
    /// and the row's edit and delete buttons.
    /// </summary>
    public class UserRow
    {
        public int UserId { get; set; }
        public string LoginName { get; set; }
        public string UserName { get; set; }
        public int UserType { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
    }

    /// <summary>
    /// A row of the permission table: a device and the user's live, playback and record rights on it. A right changed
    /// through the row (its check box) is stored at once.
    /// </summary>
    public class PermissionRow
    {
        private readonly DB.DataBase m_DB;
        private readonly int m_UserId;
        private bool m_Live, m_Playback, m_Record;

        public int DeviceId { get; private set; }
        public string DeviceName { get; set; }
        public string IPAddress { get; set; }

        public PermissionRow(DB.DataBase db, int userId, int deviceId, bool live, bool playback, bool record)
        {
            m_DB = db;
            m_UserId = userId;
            DeviceId = deviceId;
            m_Live = live;
            m_Playback = playback;
            m_Record = record;
        }

        public bool Live
        {
            get { return m_Live; }
            set { m_Live = value; m_DB.SetPermission(m_UserId, DeviceId, "live", value); }
        }

        public bool Playback
        {
            get { return m_Playback; }
            set { m_Playback = value; m_DB.SetPermission(m_UserId, DeviceId, "playback", value); }
        }

        public bool Record
        {
            get { return m_Record; }
            set { m_Record = value; m_DB.SetPermission(m_UserId, DeviceId, "record", value); }
        }
    }

    /// <summary>
    /// A button's command that runs an action.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action m_Action;

        public Command(Action action)
        {
            m_Action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Action();
        }
    }
}
