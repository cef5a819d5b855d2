namespace DraneFen.Protocol.Http
{
    public enum QHttpCacheResults
    {
        /// <summary>
        /// No cache is registered.
        /// </summary>
        NoCache,
        /// <summary>
        /// The cache answered the request: no later cache gets it.
        /// </summary>
        OK,
        /// <summary>
        /// The request is not this cache's: the next cache gets it.
        /// </summary>
        Continue
    }
}
