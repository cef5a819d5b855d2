namespace CMSDataModel
{
    /// <summary>
    /// The size a settings window is laid out for.
    /// </summary>
    public class ViewModel
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public ViewModel(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
