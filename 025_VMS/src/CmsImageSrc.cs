namespace VMS
{
    /// <summary>
    /// One image of CmsAdImage's ImageList (one Data element each): the image file and the address it links to.
    /// </summary>
    public class CmsImageSrc
    {
        public string Source { get; set; }
        public string Link { get; set; }
    }
}
