using System;
using System.Collections.Generic;


namespace QRecord_sd
{
    /// <summary>
    /// 消息块类
    /// </summary>
    public class CQMessgae
    {
        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 控制码  0正常 （可扩张状态）
        /// </summary>
        public RecordStates State{ get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 这是事件标记，Join消息保存是事件类型
        /// </summary>
        public List<QRecordComponent.DB.Define.CQEventManagerData> EventDatas { get; set; }

        /// <summary>
        /// 这是事件标记，Join消息保存是RTP端口
        /// </summary>
        public int RTP_Port { get; set; }

        /// <summary>
        /// 这是事件标记，Join消息保存是RTCP端口
        /// </summary>
        public int RTCP_Port { get; set; }


        /// <summary>
        /// 写硬盘消息
        /// </summary>
        public CQWriteDiskMessag WriteDiskMessgae { get; set; }

        /// <summary>
        /// 开始录制的时间
        /// </summary>
        public DateTime FirstRecordTime { get; set; }

        public CQMessgae()
        {
            // Every new message begins in the Wait state (connecting), one that the supervisor knows, until a
            // stage changes it.
            State = RecordStates.Wait;
            // Created here so stages can update disk-write statistics without a null check;
            // replacing it with null would break that.
            WriteDiskMessgae = new CQWriteDiskMessag();
            // Time is taken from local clock at construction; a message reused across stages keeps
            // its creation time unless reassigned.
            Time = DateTime.Now;
            // Starts as an empty list, never null, so consumers can iterate or add events
            // directly.
            EventDatas = new List<QRecordComponent.DB.Define.CQEventManagerData>();
        }
    }

    /// <summary>
    /// 写硬盘消息
    /// </summary>
    public class CQWriteDiskMessag
    {
        /// <summary>
        /// 上一次写一个GOP的时间
        /// </summary>
        public DateTime LastWriteGOPTime { get; set; }

        /// <summary>
        /// 上次数据GOP数量
        /// </summary>
        public int GOPCount { get; set; }

        /// <summary>
        /// 上次转码的时间
        /// </summary>
        public DateTime LastTransEventTime { get; set; }


        /// <summary>
        /// 没有进行转换次数
        /// </summary>
        public int NonTransformEventCount { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        public CQWriteDiskMessag()
        {
            // Both times start at construction, so elapsed-time checks measure from when the
            // statistics object was created, not from an unset minimum date.
            LastTransEventTime = DateTime.Now;
            LastWriteGOPTime = DateTime.Now;
        }
    }
}
