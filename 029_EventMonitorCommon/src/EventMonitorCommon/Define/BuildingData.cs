/*
 * Holds a building's name and info; both start as empty strings rather than null.
 */
namespace EventMonitorCommon.Define
{
    public class BuildingData
    {
        public BuildingData()
        {
            this.Info = this.Name = "";
        }
        public string Name { get; set; }
        public string Info { get; set; }
    }
}
