/*
 * Holds a tag tree: Tagging holds a Tags list, and each Tags holds Targets and SimpleTags. Every
 * type here has only the data constructor and no CalculateSizeCore of its own. The lists are
 * created empty, while Targets and the simple tag's strings stay null until a caller assigns them.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.MKV.Define
{
    public class CQTagging : CQEbmlData
    {
        public CQTagging(CQEbmlData data)
            : base(data)
        {
            Tags = new List<CQTags>();
        }

        public List<CQTags> Tags { get; set; }
    }

    public class CQTags : CQEbmlData
    {
        public CQTags(CQEbmlData data)
            : base(data)
        {
            SimpleTags = new List<CQSimpleTag>();
        }

        public CQTargets Targets { get; set; }
        public List<CQSimpleTag> SimpleTags { get; set; }
    }

    public class CQSimpleTag : CQEbmlData
    {
        public CQSimpleTag(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_String TagName { get; set; }
        public CQEbmlData_String TagString { get; set; }

        /// <summary>
        /// Formats the two string elements through their own ToString, not their Value. A null one
        /// formats as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name:{0} String:{1}", TagName, TagString);
        }
    }

    public class CQTargets : CQEbmlData
    {
        public CQTargets(CQEbmlData data)
            : base(data)
        {
        }

        public CQEbmlData_UINT32 TagTrackUID { get; set; }
    }
}
