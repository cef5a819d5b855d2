/*
 * Holds one camera edit: an integer ID, which of five edit kinds applies, and the camera data
 * involved.
 */
using QRecordUIDB.Define;

namespace QRecordService.Define
{
    public class CQCameraEdit_PushData
    {
        public int ID { get; set; }
        public CameraEditTypes EditType { get; set; }
        public CameraData Data { get; set; }

        public enum CameraEditTypes
        {
            Add = 0,
            Delete = 1,
            Update = 2,
            Off_Line = 3,
            On_Line = 4,
        }
    }
}
