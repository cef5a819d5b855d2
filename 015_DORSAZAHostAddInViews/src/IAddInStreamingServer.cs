using System;

namespace DORSAZA.HostAddInViews
{
    /// <summary>
    /// Init must run first. The shorter overload omits tempFolder, which holds MP4-FLV transfer
    /// results. scale has no default value in the signature, so callers pass 1.0f for normal speed.
    /// userPort and autoStartFlag are passed on every call, to both GetHttpStreamingUrl and
    /// GetRtpStreamingUrl, and both return a string. StartById and StopById refer to items defined
    /// in app.ini. Errors arrive through StreamingServerException. State changes arrive through
    /// StreamingStateChanged, whose IChangedState gives the item id, the source and the new state.
    /// </summary>
    public interface IAddInStreamingServer
    {
        /// <summary>
        /// streaming exception handling event
        /// </summary>
        event EventHandler<StreamingServerExceptionEventArgs> StreamingServerException;
        /// <summary>
        /// streaming state change notification event
        /// </summary>
        event EventHandler<StreamingStateChangedEventArgs> StreamingStateChanged;

        /// <summary>
        /// Initialize IAddInStreamingServer Addin. Must call this function first.
        /// </summary>
        /// <param name="config">full path string for configuraion file name(app.ini)</param>
        /// <param name="serverIP">ip address string for gathering streaming information for user utility</param>
        void Init(string config, string serverIP, bool loggerFlag);
        /// <summary>
        /// opitional initialize 
        /// </summary>
        /// <param name="config">full path string for configraution file name(app.ini)</param>
        /// <param name="serverIP">ip string of streaming server for gathering streaming hosting information</param>
        /// <param name="loggerFlag">flag of logging toggle (true/false)</param>
        /// <param name="tempFolder">te,porary folder hosting MP4-FLV transfer results</param>
        void Init(string config, string serverIP, bool loggerFlag,string tempFolder);
      
        /// <summary>
        /// stop specific item 
        /// </summary>
        /// <param name="itemId">item identifier in app.ini</param>
        void StopById(string itemId);

        /// <summary>
        /// start specific item
        /// </summary>
        /// <param name="itemId">item identifier defined in app.ini</param>
        void StartById(string itemId);

        /// <summary>
        /// get streamId for http streaming with explicit url
        /// </summary>
        /// <param name="itemId">item identifier defined in app.ini</param>
        /// <param name="mrl">media resource locator. source url</param>
        /// <param name="scale">playback speed for vod. default 1.0</param>
        /// <param name="userPort">user auto streming port</param>
        /// <param name="autoStartFlag">user auto startup flag</param>
        /// <returns></returns>
        string GetHttpStreamingUrl(string itemId, string mrl, float scale, int userPort, bool autoStartFlag);

        /// <summary>
        /// get streamId for RTSP streaming with explicit url
        /// </summary>
        /// <param name="itemId">item identifier defined in app.ini</param>
        /// <param name="mrl">media resource locator. source url</param>
        /// <param name="scale">playback speed for vod. default 1.0</param>
        /// <param name="userPort">user auto streming port</param>
        /// <param name="autoStartFlag">user auto startup flag</param>
        /// <returns></returns>
        string GetRtpStreamingUrl(string itemId, string mrl, float scale, int userPort, bool autoStartFlag);
    }
}
