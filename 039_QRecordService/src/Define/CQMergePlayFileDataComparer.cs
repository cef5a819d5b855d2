using System.Collections.Generic;

namespace QRecordService.Define
{
    /// <summary>
    /// Two merged ranges are the same when their file and both spans are.
    /// </summary>
    public class CQMergePlayFileDataComparer : IEqualityComparer<CQMergePlayFileData>
    {
        public bool Equals(CQMergePlayFileData x, CQMergePlayFileData y)
        {
            return x.File == y.File && x.Begin == y.Begin && x.End == y.End && x.Begin_Merge == y.Begin_Merge && x.End_Merge == y.End_Merge;
        }

        public int GetHashCode(CQMergePlayFileData obj)
        {
            return (obj.File ?? "").GetHashCode() ^ obj.Begin.GetHashCode() ^ obj.End_Merge.GetHashCode();
        }
    }
}
