using System.Collections.Generic;

namespace VMS
{
    /// <summary>
    /// A device group (device_group): its name, its devices, its type (0 video, 1 audio) and the live layout it opens
    /// with; 050 steps through the groups in the order of MappingGroupId, and 024 opens GroupId.
    /// </summary>
    public class DeviceGroup
    {
        public int GroupId { get; set; }
        public int MappingGroupId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Layout { get; set; }
        public List<int> DeviceIds { get; set; }
    }
}
