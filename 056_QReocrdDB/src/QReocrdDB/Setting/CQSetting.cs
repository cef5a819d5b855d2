/*
 * Holds limits on devices and streams, an HTTP endpoint and a minimum disk space, with defaults
 * set in the constructor.
 */
namespace QReocrdDB.Setting
{
    public class CQSetting
    {
        public int MaxDevice { get; set; }
        public int MaxStream { get; set; }
        public CQServerParam Http { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays 0 unless assigned.
        /// </summary>
        public int MinDiskSpace { get; set; }
        public CQSetting() 
        {
            // Http is created here, so a new instance never has a null Http.
            this.Http = new CQServerParam();
            this.Http.IP = "127.0.0.1";
            this.Http.Port = 3333;
            this.MaxDevice = 128;
            this.MaxStream = 3;
        }
    }
}
