using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace LayoutSetupWindow
{
    /// <summary>
    /// One block of the layout, split into ILayout slots. A slot is a Border tagged "ch0"; a device placed in it is a
    /// channel Border tagged "ch" + device id, filling the slot, whose StackPanel holds the device name and a remove
    /// button. Pressing a channel starts its drag (OnDraggingChannel); the remove button asks the layout to take it out
    /// (OnRemovingChannel); channels the block drops itself, on ClearBlock or a smaller split, are reported by
    /// OnRemovedChannel.
    /// </summary>
    public partial class BlockSetup : UserControl
    {
        public delegate void BlockEventHandler(object sender, object data);

        public event BlockEventHandler OnLoadedBlock;
        public event BlockEventHandler OnDraggingChannel;
        public event BlockEventHandler OnRemovingChannel;
        public event BlockEventHandler OnRemovedChannel;

        /// <summary>The splits the live windows can lay out; a block's stored split joins them when it is another.</summary>
        private static readonly int[] Splits = { 1, 4, 6, 9, 12, 16 };

        public List<Border> ListBorder { get; private set; }
        public int ILayout { get; private set; }
        public int IChannels { get; set; }

        public BlockSetup(int splitLayout, Hashtable htLang)
        {
            InitializeComponent();
            ListBorder = new List<Border>();
            if (htLang["LS:uiSplit"] != null)
                txtSplit.Text = htLang["LS:uiSplit"].ToString();
            SetSplit(splitLayout);
            cbSplit.ItemsSource = Splits.Union(new[] { splitLayout }).OrderBy(s => s).ToArray();
            cbSplit.SelectedItem = splitLayout;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (OnLoadedBlock != null)
                OnLoadedBlock(this, null);
        }

        private void cbSplit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbSplit.SelectedItem != null && (int)cbSplit.SelectedItem != ILayout)
                SetSplit((int)cbSplit.SelectedItem);
        }

        /// <summary>
        /// Rebuilds the slots (1 is 1x1, 4 is 2x2, 6 is 3x2, 9 is 3x3, 12 is 4x3, 16 is 4x4). Channels keep their slot;
        /// those past the new count, and NVRs in a block of more than one slot, are dropped.
        /// </summary>
        private void SetSplit(int split)
        {
            List<Border> channels = ListBorder.Select(slot => (Border)slot.Child).ToList();
            foreach (Border slot in ListBorder)
                slot.Child = null;
            ListBorder.Clear();
            gridSlots.Children.Clear();
            ILayout = split;
            gridSlots.Columns = split == 1 ? 1 : split <= 4 ? 2 : split <= 9 ? 3 : 4;
            gridSlots.Rows = (split + gridSlots.Columns - 1) / gridSlots.Columns;
            for (int i = 0; i < split; i++)
            {
                Border slot = new Border { Tag = "ch0", Background = Brushes.Black, BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(1) };
                ListBorder.Add(slot);
                gridSlots.Children.Add(slot);
            }
            for (int i = 0; i < channels.Count; i++)
            {
                if (channels[i] == null)
                    continue;
                if (i < split && !(split > 1 && ((Device)channels[i].DataContext).IsParent))
                    ListBorder[i].Child = channels[i];
                else
                    RemoveChannel(channels[i]);
            }
        }

        /// <summary>
        /// Puts the device into an empty slot, or in place of the channel when given a channel Border.
        /// </summary>
        public void DropDevice(Border border, Device dev)
        {
            Border slot = border.Tag.ToString() == "ch0" ? border : (Border)border.Parent;
            if (slot.Child == null)
                IChannels++;
            slot.Child = NewChannel(dev);
        }

        public void ClearBlock()
        {
            foreach (Border slot in ListBorder)
            {
                if (slot.Child != null)
                {
                    Border channel = (Border)slot.Child;
                    slot.Child = null;
                    RemoveChannel(channel);
                }
            }
        }

        private void RemoveChannel(Border channel)
        {
            IChannels--;
            if (OnRemovedChannel != null)
                OnRemovedChannel(this, channel.Tag.ToString().Replace("ch", ""));
        }

        private Border NewChannel(Device dev)
        {
            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = dev.DeviceName, Foreground = Brushes.White, TextTrimming = TextTrimming.CharacterEllipsis });
            Button remove = new Button { Content = "\u2715", HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(4, 0, 4, 0) };
            panel.Children.Add(remove);

            Border channel = new Border { Tag = "ch" + dev.DeviceId, DataContext = dev, Child = panel, Background = (Brush)new BrushConverter().ConvertFrom("#FF333333") };
            remove.Click += delegate
            {
                BlockSetup block = Owner(channel);
                if (block.OnRemovingChannel != null)
                    block.OnRemovingChannel(block, dev.DeviceId);
            };
            channel.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                ((TextBlock)panel.Children[0]).Foreground = (Brush)new BrushConverter().ConvertFrom("#FF4BB4F1");
                BlockSetup block = Owner(channel);
                if (block.OnDraggingChannel != null)
                    block.OnDraggingChannel(block, channel);
            };
            return channel;
        }

        /// <summary>The block that holds the channel now: the layout moves channels between blocks.</summary>
        private static BlockSetup Owner(FrameworkElement element)
        {
            while (!(element is BlockSetup))
                element = (FrameworkElement)element.Parent;
            return (BlockSetup)element;
        }
    }
}
