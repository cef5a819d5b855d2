using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;


#if QEAGLEEYESPLAYBACKCOMMON
namespace QEagleEyesPlaybackCommon.UI
#else
namespace PlaybackSkin
#endif
{
    /// <summary>
    /// 用來表達 NVR or NVSIP Player 所使用的影像按鈕。
    /// </summary>
    public class QImageButton : Button
    {
        /// <summary>
        /// 初始化。
        /// </summary>
        static QImageButton()
        {
            //鎖住 QImageButton 是用來取得 Generic.xaml 預設的 Template
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QImageButton), new FrameworkPropertyMetadata((typeof(QImageButton))));
        }

        /// <summary>
        /// The four image properties have no default and no change callback; the template from
        /// Generic.xaml decides how each is shown.
        /// </summary>
        static readonly DependencyProperty ImageSource_NormalProperty = DependencyProperty.Register("ImageSource_Normal", typeof(ImageSource), typeof(QImageButton));
        static readonly DependencyProperty ImageSource_HoverProperty = DependencyProperty.Register("ImageSource_Hover", typeof(ImageSource), typeof(QImageButton));
        static readonly DependencyProperty ImageSource_DisableProperty = DependencyProperty.Register("ImageSource_Disable", typeof(ImageSource), typeof(QImageButton));
        static readonly DependencyProperty ImageSource_PressProperty = DependencyProperty.Register("ImageSource_Press", typeof(ImageSource), typeof(QImageButton));

        /// <summary>
        /// 初始化。
        /// </summary>
        public QImageButton()
        {
            // Marking drag-enter, mouse-enter and mouse-move as handled stops them reaching the
            // containing control, so a drag set up on the parent does not start over the button.
            this.PreviewDragEnter  += new DragEventHandler(QImageButton_PreviewDragEnter);
            this.MouseEnter += new MouseEventHandler(QImageButton_MouseEnter);
            this.MouseMove += new MouseEventHandler(QImageButton_MouseMove);
        }

        /// <summary>
        /// 當滑鼠移動到本功能時將不執行任何動作。
        /// 此功能為了配合 CQPlayer 拖曳功能但卻不會拖曳該按鈕用的。
        /// </summary>
        /// <param name="sender">當觸發此功能後，sender 表示觸發此功能的物件。
        /// 為 Object 型態。
        /// </param>
        /// <param name="e">MouseEventArgs。</param>
        void QImageButton_MouseMove(object sender, MouseEventArgs e)
        {
            // Routed handlers on ancestors registered without handledEventsToo no longer see this
            // move.
            e.Handled = true;
        }


        /// <summary>
        /// 當滑鼠移動到本功能時將不執行任何動作。
        /// 此功能為了配合 CQPlayer 拖曳功能但卻不會拖曳該按鈕用的。
        /// </summary>
        /// <param name="sender">當觸發此功能後，sender 表示觸發此功能觸發此功能的物件。
        /// 為 Object 型態。
        /// </param>
        /// <param name="e">MouseEventArgs。</param>

        void QImageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 當滑鼠移動到本功能時將不執行任何動作。
        /// 此功能為了配合 CQPlayer 拖曳功能但卻不會拖曳該按鈕用的。
        /// </summary>
        /// <param name="sender">觸發此功能的物件。為 Object 型態。</param>
        /// <param name="e">DragEventArgs。</param> 
        void QImageButton_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // This is the preview (tunnelling) event, so marking it handled also stops the
            // bubbling DragEnter on this button.
            e.Handled = true;
        }


        /// <summary>
        /// 正常狀態下的影像來源。
        /// </summary>
        /// <value>為 System.Windows.Media.ImageSource 型態。</value>
        [Category("QImageButton")]    //加上在Property Browser中被分類的屬性
        public ImageSource ImageSource_Normal
        {
            get { return (ImageSource)GetValue(ImageSource_NormalProperty); }
            set { SetValue(ImageSource_NormalProperty, value); }
        }

        /// <summary>
        /// 當滑鼠停留在按鈕範圍上的時候之影像來源。
        /// </summary>
        /// <value>為 System.Windows.Media.ImageSource。</value>
        [Category("QImageButton")]
        public ImageSource ImageSource_Hover
        {
            get { return (ImageSource)GetValue(ImageSource_HoverProperty); }
            set { SetValue(ImageSource_HoverProperty, value); }
        }

        /// <summary>
        /// 無效狀態下之影像來源。
        /// </summary>
        /// <value>為 System.Windows.Media.ImageSource。</value>
        [Category("QImageButton")]
        public ImageSource ImageSource_Disable
        {
            get { return (ImageSource)GetValue(ImageSource_DisableProperty); }
            set { SetValue(ImageSource_DisableProperty, value); }
        }

        /// <summary>
        /// 按下按鈕時之影像來源。
        /// </summary>
        /// <value>為 System.Windows.Media.ImageSource。</value>
        [Category("QImageButton")]
        public ImageSource ImageSource_Press
        {
            get { return (ImageSource)GetValue(ImageSource_PressProperty); }
            set { SetValue(ImageSource_PressProperty, value); }
        }

    }

}
