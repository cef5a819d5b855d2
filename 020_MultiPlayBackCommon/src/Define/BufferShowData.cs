using System;
using System.Collections.Generic;
using System.Linq;

namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// One recorded range of a channel, as the search found it. Ranges sort by Begin.
    /// </summary>
    public class BufferShowData : IComparable<BufferShowData>
    {
        public BufferShowData(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }

        public BufferShowData(BufferShowData data)
            : this(data.Begin, data.End)
        {
        }

        public DateTime Begin { get; set; }
        public DateTime End { get; set; }

        public int CompareTo(BufferShowData other)
        {
            return Begin.CompareTo(other.Begin);
        }
    }

    /// <summary>
    /// The recorded ranges of the channels on one timeline, by channel key.
    /// </summary>
    public class BufferShowDataManager : Dictionary<int, List<BufferShowData>>
    {
        public void Add(int key)
        {
            Add(key, new List<BufferShowData>());
        }

        /// <summary>
        /// The ranges of the first key.
        /// </summary>
        public List<BufferShowData> First()
        {
            return Values.First();
        }

        /// <summary>
        /// The latest end over all channels; DateTime.MinValue when none has a range.
        /// </summary>
        public DateTime Max()
        {
            DateTime max = DateTime.MinValue;
            foreach (BufferShowData data in Values.SelectMany(x => x))
            {
                if (data.End > max)
                {
                    max = data.End;
                }
            }
            return max;
        }
    }

    /// <summary>
    /// A device of an export with the file its range is downloaded to.
    /// </summary>
    public class IPDeviceExportData : IPDevice
    {
        public IPDeviceExportData(IPDevice data, string downloadFile)
            : base(data)
        {
            DownloadFile = downloadFile;
        }

        public string DownloadFile { get; set; }
    }

    /// <summary>
    /// Whether each handle of a timeline's selected range is held at the edge while the timeline scrolls.
    /// </summary>
    public class SelectRangeData
    {
        public bool IsBoundLeft { get; set; }
        public bool IsBoundRight { get; set; }
    }
}
