namespace QCommon.Configure
{
    /// <summary>
    /// Holds the namespace QCommon.Configure, which 052 imports and takes nothing from.
    /// </summary>
    internal static class Configure
    {
    }
}
