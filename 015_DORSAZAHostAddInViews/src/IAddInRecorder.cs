using System;

namespace DORSAZA.HostAddInViews
{
    /// <summary>
    /// Init must run before any other call. Its overloads take the same config path and add
    /// checkSpaceFlag, then loggerFlag. Record and RecordByMP4 take period as a DateTime, while
    /// Search takes a TimeSpan, so callers convert between the two. interval is in minutes, so 1.5
    /// means 90 seconds; the overloads without it take no interval at all. Stop, Record and
    /// RecordByMP4 all take an itemId string. The record methods get their source from mrl, not
    /// from the item in app.ini. Errors come through RecorderException and state changes through
    /// OnStreamingStateChanged, whose IChangedState names the item and its source.
    /// </summary>
    public interface IAddInRecorder
    {
        /// <summary>
        /// Initialize IAddInRecorder Addin. Must call this function first.
        /// </summary>
        /// <param name="config">full path string for configuraion file name(app.ini)</param>
        void Init(string config);
        /// <summary>
        /// Initialize IAddInRecorder Addin. Must call this function first.
        /// </summary>
        /// <param name="config">full path string for configuraion file name(app.ini)</param>
        /// <param name="checkSpaceFlag">automatic delete flag on time over</param>
	    void Init(string config,bool checkSpaceFlag);
        /// <summary>
        /// Initialize IAddInRecorder Addin. Must call this function first.
        /// </summary>
        /// <param name="config">full path string for configuraion file name(app.ini)</param>
        /// <param name="checkSpaceFlag">automatic delete flag on time over</param>
        /// <param name="loggerFlag">log flag</param>
        void Init(string config,bool checkSpaceFlag,bool loggerFlag);
        /// <summary>
        /// Stop streaming item
        /// </summary>
        /// <param name="itemId">an item id to stop streaming </param>
        void Stop(string itemId);
        /// <summary>
        /// Recording time period by FLV ignoring itemId in app.ini config file.
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <param name="mrl">source url</param>
        /// <param name="store">http url to save</param>
        /// <param name="date">start date</param>
        /// <param name="period">duation timespan</param>
        /// <param name="interval">interval time in minutes</param>
        void Record(string itemId,string mrl,string store,DateTime date,DateTime period, double interval);
        /// <summary>
        /// Recording time period by FLV ignoring itemId in app.ini config file.
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <param name="mrl">source url</param>
        /// <param name="store">http url to save</param>
        /// <param name="date">start date</param>
        /// <param name="period">duation time</param>
        void Record(string itemId, string mrl, string store, DateTime date, DateTime period);
        /// <summary>
        /// Recording time period by MP4 ignoring itemId in app.ini config file.
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <param name="mrl">source url</param>
        /// <param name="store">http url to save</param>
        /// <param name="date">start date</param>
        /// <param name="period">duation time</param>
        /// <param name="interval">interval time in minutes</param>
        void RecordByMP4(string itemId, string mrl, string store, DateTime date, DateTime period, double interval);
        /// <summary>
        /// Recording time period by MP4 ignoring itemId in app.ini config file.
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <param name="mrl">source url</param>
        /// <param name="store">http url to save</param>
        /// <param name="date">start date</param>
        /// <param name="period">duation time</param>
        void RecordByMP4(string itemId, string mrl, string store, DateTime date, DateTime period);
        /// <summary>
        /// Search file lists made by Record function
        /// </summary>
        /// <param name="baseFolder">recording folder</param>
        /// <param name="date">date</param>
        /// <param name="period">duration time</param>
        /// <param name="flagCheckData">flag to check file has valid information</param>
        /// <returns>file path lists</returns>
        string[] Search(string baseFolder,DateTime date,TimeSpan period,bool flagCheckData);
        /// <summary>
        /// recorder exception handling event
        /// </summary>
        event EventHandler<RecorderExceptionEventArgs> RecorderException;
        /// <summary>
        /// streaming state change notification event
        /// </summary>
        event EventHandler<StreamingStateChangedEventArgs> OnStreamingStateChanged;
    }
}
