/*
 * Holds a floor's name and path; both start as empty strings rather than null.
 */
namespace EventMonitorCommon.Define
{
    public class FloorData
    {
        public FloorData()
        {
            this.FloorPath = this.Name = "";
        }
        public string FloorPath { get; set; }
        public string Name { get; set; }
    }
}
