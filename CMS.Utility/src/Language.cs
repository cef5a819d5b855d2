namespace CMS.Utility
{
    /// <summary>
    /// The language of the CMS screens. The live player (001) creates one with the defaults and reads nothing from it,
    /// so it has no members yet.
    /// </summary>
    public class Language
    {
    }
}
