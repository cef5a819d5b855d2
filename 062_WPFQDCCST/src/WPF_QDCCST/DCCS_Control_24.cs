namespace WPF_QDCCST
{
    /// <summary>
    /// The panel of a camera that reports 24 settings: DCCS_Control_25's without the 2D noise reduction (MainWindow
    /// reads the same settings less Denoise2D). MainWindow hands it the camera as m_CGI.
    /// </summary>
    public class DCCS_Control_24 : DCCS_Control_25
    {
        public DCCS_Control_24()
        {
            outlinedtextblock.Visibility = System.Windows.Visibility.Collapsed;
            slider_noisereducation_2d.Visibility = System.Windows.Visibility.Collapsed;
        }

        public RenbeVik.CQCGI m_CGI
        {
            get { return Gateway; }
            set { Gateway = value; }
        }
    }
}
