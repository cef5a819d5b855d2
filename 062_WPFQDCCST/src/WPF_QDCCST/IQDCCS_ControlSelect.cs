/*
 * Declares a contract for implementers that take a string-keyed dictionary of CQEzumItem values
 * and expose parameterless Switch_ and AllHidden operations, each returning a bool.
 */
using RenbeVik;
using System.Collections.Generic;

namespace WPF_QDCCST
{
    public interface IQDCCS_ControlSelect
    {
        bool SetEzumData(Dictionary<string , CQEzumItem> items);

        bool Switch_DayNight();

        bool Switch_LightControl();

        bool Switch_NoiseReducation();

        bool Switch_Optical();

        bool Switch_Color();

        bool Switch_ImageEnhance();

        bool Switch_Zoom();

        bool Switch_AdvanceConfig();

        bool AllHidden();
    }
}
