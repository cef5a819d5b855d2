using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RenbeVik;

namespace WPF_QDCCST
{
    /// <summary>
    /// The panel of a camera that reports one setting, its IR level (IRIntensityCtrl). MainWindow keeps only the zoom
    /// button of the main menu for it, so there are no settings groups to switch: the IR level stays shown under the
    /// menu while the panel is.
    /// </summary>
    public partial class DCCS_Control_1 : UserControl, IQDCCS_ControlSelect
    {
        public CQCGI m_CGI;

        public DCCS_Control_1()
        {
            InitializeComponent();
        }

        public bool SetEzumData(Dictionary<string, CQEzumItem> items) { return true; }
        public bool Switch_DayNight() { return true; }
        public bool Switch_LightControl() { return true; }
        public bool Switch_NoiseReducation() { return true; }
        public bool Switch_Optical() { return true; }
        public bool Switch_Color() { return true; }
        public bool Switch_ImageEnhance() { return true; }
        public bool Switch_Zoom() { return true; }
        public bool Switch_AdvanceConfig() { return true; }
        public bool AllHidden() { return true; }

        private void slider_lightingcontrol_irlevel_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetIRlevel((int)slider.Value);
            }
        }
    }
}
