/*
 * Shows one device's status as a tile. UpdateBlock copies an EMStatus into the text fields. For
 * each threshold in the stored list whose Name matches a metric, it classifies the parsed reading
 * with CheckEMThreshold and paints that metric's border through SetStateColor. The threshold list
 * is shared state: the constructor sets it and UpdateThreshold replaces it. Clicking the top panel
 * raises OnClick with the ID that UpdateBlock last stored. MainBlockFlag and HDDInfo only hold the
 * values passed to their constructors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace HealthCheck
{
    public partial class BlockEMDevice : UserControl
    {
        /// <summary>
        /// From this control, handlers receive the tile as sender and the boxed int ID as data.
        /// </summary>
        public delegate void BlockEventHandler(object sender, object data);
        public event BlockEventHandler OnClick;
        /// <summary>
        /// Only the constructor reads this, while it is still empty, so a new tile always starts
        /// with the default layout. Later layout changes need a direct SetBlockMode call.
        /// </summary>
        public string BlockMode = "";
        private int ID;
        private System.Windows.Media.BrushConverter BrushConvert;
        /// <summary>
        /// Keeps the list reference it was given, not a copy, so a caller's edits to that list
        /// apply on the next UpdateBlock.
        /// </summary>
        private List<EMThreshold> ListEMThreshold;

        public BlockEMDevice(EMStatus data, List<EMThreshold> listEMThreshold)
        {
            InitializeComponent();
            BrushConvert = new System.Windows.Media.BrushConverter();
            ListEMThreshold = listEMThreshold;
            SetBlockMode(BlockMode);
            UpdateBlock(data, listEMThreshold);
        }

        public void SetBlockMode(string Mode)
        {
            // Only the exact string "Small" selects the side-by-side layout. Any other value,
            // including empty or different casing, gets the stacked default. Each branch sets
            // orientation and margin together, so the value sits 5 to the left of its neighbour
            // when horizontal and 10 below it when vertical.
            switch (Mode)
            {
                case "Small":
                    StackPnlTemperature.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    StackPnlHumidity.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    StackPnlPM25.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    StackPnlCO.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    StackPnlCO2.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    txtTemperature.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    txtHumidity.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    txtPM25.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    txtCO.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    txtCO2.Margin = new System.Windows.Thickness(5, 0, 0, 0);
                    break;
                default:
                    StackPnlTemperature.Orientation = System.Windows.Controls.Orientation.Vertical;
                    StackPnlHumidity.Orientation = System.Windows.Controls.Orientation.Vertical;
                    StackPnlPM25.Orientation = System.Windows.Controls.Orientation.Vertical;
                    StackPnlCO.Orientation = System.Windows.Controls.Orientation.Vertical;
                    StackPnlCO2.Orientation = System.Windows.Controls.Orientation.Vertical;
                    txtTemperature.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    txtHumidity.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    txtPM25.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    txtCO.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    txtCO2.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Classifies against two ascending bounds, with Moderate inclusive. With moderate 30 and
        /// high 40: 29.9 gives Normal, 30 gives Moderate and 40 gives High. If moderate exceeds
        /// high, say 50 and 40, then 45 gives High and 30 gives Normal. A NaN value fails both
        /// comparisons and ends in High.
        /// </summary>
        public string CheckEMThreshold(float value, float moderate, float high)
        {
            var state = "";

            if (value < moderate)
            {
                state = "Normal";
            }
            else if ((value >= moderate) && (value < high))
            {
                state = "Moderate";
            }
            else
            { // (value >= high)
                state = "High";
            }

            return state;
        }

        /// <summary>
        /// Maps the three state strings from CheckEMThreshold to fixed brushes. Any other string,
        /// including empty, gets the default brush. Each call parses a new brush from its hex
        /// string.
        /// </summary>
        public void SetStateColor(Border border, string state)
        {
            switch (state)
            {
                case "Normal":
                    border.Background = (System.Windows.Media.SolidColorBrush)BrushConvert.ConvertFrom("#FF00FF00");
                    break;
                case "Moderate":
                    border.Background = (System.Windows.Media.SolidColorBrush)BrushConvert.ConvertFrom("#FFEFAF38");
                    break;
                case "High":
                    border.Background = (System.Windows.Media.SolidColorBrush)BrushConvert.ConvertFrom("#FFDD0000");
                    break;
                default:
                    border.Background = (System.Windows.Media.SolidColorBrush)BrushConvert.ConvertFrom("#FF000000");
                    break;
            }
        }

        /// <summary>
        /// Swaps only the stored reference. Borders keep their colours until the next UpdateBlock.
        /// </summary>
        public void UpdateThreshold(List<EMThreshold> newThreshold)
        {
            ListEMThreshold = newThreshold;
        }

        public void UpdateBlock(EMStatus data, List<EMThreshold> listEMThreshold)
        {
            ID = data.ID;
            txtEMName.Text = data.DeviceName;
            txtIP.Text = data.IP;
            txtPort.Text = data.Port.ToString();
            txtGroupID.Text = data.EMGroupID.ToString();
            txtAreaName.Text = data.AreaName;
            txtFloorName.Text = data.FloorName;

            // Convert.ToSingle parses with the current culture. A null reading becomes 0.
            // Non-numeric text throws FormatException, and by then the header fields have already
            // been written.
            txtTemperature.Text = Convert.ToSingle(data.Temperature).ToString();
            txtHumidity.Text = Convert.ToSingle(data.Humidity).ToString();
            txtPM25.Text = Convert.ToSingle(data.PM2_5).ToString();
            txtCO.Text = Convert.ToSingle(data.CO).ToString();
            txtCO2.Text = Convert.ToSingle(data.CO2).ToString();

            var state = "";
            // Iterates the stored list, not the argument. Names must match exactly, case included,
            // and unmatched names are skipped. A metric with no entry keeps its previous border
            // colour, and when names repeat the last entry wins.
            foreach (EMThreshold newParam in ListEMThreshold)
            {
                if (newParam.Name == "Temperature")
                {
                    state = CheckEMThreshold(Convert.ToSingle(data.Temperature), newParam.Moderate, newParam.High);
                    SetStateColor(borderTemperature, state);
                }
                if (newParam.Name == "Humidity")
                {
                    state = CheckEMThreshold(Convert.ToSingle(data.Humidity), newParam.Moderate, newParam.High);
                    SetStateColor(borderHumidity, state);
                }
                if (newParam.Name == "PM2.5")
                {
                    state = CheckEMThreshold(Convert.ToSingle(data.PM2_5), newParam.Moderate, newParam.High);
                    SetStateColor(borderPM25, state);
                }
                if (newParam.Name == "CO")
                {
                    state = CheckEMThreshold(Convert.ToSingle(data.CO), newParam.Moderate, newParam.High);
                    SetStateColor(borderCO, state);
                }
                if (newParam.Name == "CO2")
                {
                    state = CheckEMThreshold(Convert.ToSingle(data.CO2), newParam.Moderate, newParam.High);
                    SetStateColor(borderCO2, state);
                }
            }
        }
        private void panelTop_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void panelTop_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void panelTop_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The null check stops a click with no subscribers from throwing.
            if (OnClick != null)
                OnClick(this, ID);
        }
    }

    public class MainBlockFlag
    {
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public string HddTotalFree { get; set; }

        public MainBlockFlag(int id, DateTime time, string hddTotalFree)
        {
            Id = id;
            Time = time;
            HddTotalFree = hddTotalFree;
        }
    }

    public class HDDInfo
    {
        public int ID { get; set; }
        public string Serial { get; set; }
        public string Size { get; set; }
        public string Free { get; set; }
        public string Temperature { get; set; }
        public string Healthy { get; set; }

        public HDDInfo(int id, string serial, string size, string free, string temperature, string healthy)
        {
            ID = id;
            Serial = serial;
            Size = size;
            Free = free;
            Temperature = temperature;
            Healthy = healthy;
        }
    }
}
