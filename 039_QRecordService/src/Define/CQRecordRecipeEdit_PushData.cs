/*
 * Holds one record-recipe edit: an integer ID, whether it is an add, delete or update, and the
 * recipe data.
 */
using QRecordUIDB.Define;

namespace QRecordService.Define
{
    public class CQRecordRecipeEdit_PushData
    {
        public int ID { get; set; }
        public RecordRecipeEditTypes EditType { get; set; }
        public RecordRecipeData Data { get; set; }

        public enum RecordRecipeEditTypes
        {
            Add = 0,
            Delete = 1,
            Update = 2,
        }
    }
}
