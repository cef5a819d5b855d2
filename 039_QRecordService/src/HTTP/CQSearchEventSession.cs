namespace QRecordService.HTTP
{
    /// <summary>
    /// An event search kept between requests (CQRecordService keeps a table of them by name).
    /// </summary>
    public class CQSearchEventSession
    {
    }
}
