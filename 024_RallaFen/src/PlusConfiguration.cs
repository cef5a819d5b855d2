/*
 * Holds display and event-alert settings whose defaults are set in the constructor, plus a small
 * TriggerType record pairing an id and name with a selection flag.
 */
using System.Runtime.Serialization.Json;

namespace RallaFen
{
    public class PlusConfiguration
    {
        public bool IsMultiDisplay { get; set; }   //是否为多显示屏
        public bool IsEventSoundOn { get; set; }   //事件声音是否开启
        public bool IsShowLiveFlashBox { get; set; }   //是否在视频视图闪烁现场事件信息提示
        public int FlashBoxTime { get; set; }   //现场事件信息提示闪烁显示时长
        public string FlashEventTypes { get; set; }   //闪烁提示的事件类型
        /// <summary>
        /// A new instance starts single-display, with sound and the flashing live-event box on,
        /// lasting 20.
        /// </summary>
        public PlusConfiguration()
        {
            IsMultiDisplay = false;
            IsEventSoundOn = true;
            IsShowLiveFlashBox = true;
            FlashBoxTime = 20;
            // Stored as free text, so the default "all" is just a string here.
            FlashEventTypes = "all";
        }
    }

    public class TriggerType
    {
        public int ID { get; set; }
        /// <summary>
        /// The only trigger state besides its identity, settable after construction.
        /// </summary>
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public TriggerType(int id, bool isSelected, string name)
        {
            ID = id;
            IsSelected = isSelected;
            Name = name;
        }
    }
}
