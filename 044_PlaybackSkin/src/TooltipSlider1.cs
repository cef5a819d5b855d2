using System;
using System.Windows;
using System.Windows.Controls;


namespace PlaybackSkin
{
    /// <summary>
    /// 繼承自 SeekBar1
    /// 僅多一個 Property 設定最大值與最小值，並呈現 tooltip 的時間
    /// </summary>
    public class TooltipSlider1 : SeekBar1
    {

        /// <summary>
        /// 顯示最小時間 System.DateTime。
        /// </summary>
        /// <value>System.DateTime。</value>
        public System.DateTime StartTime { get; set; }

        /// <summary>
        /// 顯示最大時間 System.DateTime。
        /// </summary>
        /// <value>System.DateTime。</value>
        public System.DateTime EndTime { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public TooltipSlider1()
        {
            StartTime = System.DateTime.Now.ToLocalTime();
            EndTime = System.DateTime.Now.ToLocalTime().AddHours(1);
        }



        /// <summary>
        /// 顯示目前滾輪之時間
        /// </summary>
        /// <param name="data">依照 tooltip 顯示範圍轉換成 time 格式 data</param>
        protected override void Caulate(Point data)
        {
            base.Caulate(data);

            double l_DateTicks;
            DateTime l_NewDateTime;

            // The span is the whole slider range; a zero or negative span shows an empty tip.
            l_DateTicks = (EndTime - StartTime).Ticks;

           if (l_DateTicks > 0)
            {
                // Value is treated as a percentage from 0 to 100: with a one-hour span and Value
                // 25 the tip shows StartTime plus 15 minutes.
                l_DateTicks = (l_DateTicks / 100) * ((this.Value));
                l_NewDateTime = StartTime.AddTicks((long)l_DateTicks);
                this.UpdateThumbTip(l_NewDateTime.ToString("HH:mm:ss"));
            }
            else
            {
                this.UpdateThumbTip("");
            }
 
        }
    }
}
