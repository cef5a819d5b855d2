/*
 * Holds a GOP duration, a GOP count and a key index, and formats them as a single readable line.
 */
using System;

namespace JalbeRen.MP4
{
    public class CQSeekData
    {
        public CQSeekData()
        {
            GOP_Duration = new TimeSpan();
        }

        //
        // Summary:
        //     Gets or sets GOP_Duration
        public TimeSpan GOP_Duration
        {
            get;
            set;
        }

        //
        // Summary:
        //     Gets or sets GOP_Count
        public int GOP_Count
        {
            get;
            set;
        }

        //
        // Summary:
        //     Gets or sets KeyIndex
        public int KeyIndex
        {
            get;
            set;
        }

        public override string ToString()
        {
            // GOP_Duration is printed as hours, minutes, seconds and milliseconds, so 1 min 5.25 s
            // prints as 00:01:05.250. TimeSpan.Hours only runs from 0 to 23, so whole days are not
            // shown.
            return string.Format("GOP_Duration:{0} GOP_Count:{1} KeyIndex:{2}"                
                , string.Format("{0:00}:{1:00}:{2:00}.{3:000}", GOP_Duration.Hours, GOP_Duration.Minutes, GOP_Duration.Seconds, GOP_Duration.Milliseconds)
                , GOP_Count
                , KeyIndex);
        }
    }
}
