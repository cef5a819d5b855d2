/*
 * Describes a site as nested data: each Building holds its Floor list, and each Floor holds its
 * Area list. The constructors only assign values. They store the given lists by reference, with no
 * copy and no null check, so a caller that later edits a list also changes the object it built.
 */
using System.Collections.Generic;

namespace HealthCheck
{
    public class Building
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Sequence { get; set; }
        /// <summary>
        /// Holds null if the caller passed null; nothing here substitutes an empty list.
        /// </summary>
        public List<Floor> ListFloor { get; set; }

        public Building(int id, string name, int sequence, List<Floor> listFloor)
        {
            ID = id;
            Name = name;
            Sequence = sequence;
            ListFloor = listFloor;
        }
    }

    public class Floor
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public double MapZoom { get; set; }
        public double CamScale { get; set; }
        public double FenceScale { get; set; }
        public int Sequence { get; set; }
        public bool HasImage { get; set; }
        public List<Area> ListArea { get; set; }

        /// <summary>
        /// Zoom and scale values are stored exactly as given; nothing here checks their range.
        /// </summary>
        public Floor(int id, string name, double mapZoom, double camScale, double fenceScale, int sequence, bool hasImage, List<Area> listArea)
        {
            ID = id;
            Name = name;
            MapZoom = mapZoom;
            CamScale = camScale;
            FenceScale = fenceScale;
            Sequence = sequence;
            HasImage = hasImage;
            ListArea = listArea;
        }
    }

    /// <summary>
    /// One area of a floor.
    /// </summary>
    public class Area
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public Area(int id, string name)
        {
            ID = id;
            Name = name;
        }
    }
}
