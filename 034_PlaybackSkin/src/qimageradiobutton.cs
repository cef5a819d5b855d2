using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
#if QEAGLEEYESPLAYBACKCOMMON
namespace QEagleEyesPlaybackCommon.UI
#elif MULTIPLAYBACKCOMMON
namespace MultiPlayBackCommon.UI
#else
namespace PlaybackSkin
#endif
{
    /// <summary>
    /// RadioButton drawn from eight images: a checked set and an unchecked set, each with normal,
    /// hover, disabled and pressed states. Grouping and mutual exclusion come from RadioButton
    /// itself.
    /// </summary>
    public  class QImageRadioButton :RadioButton 
    {
        static QImageRadioButton()
        {
            // Makes the default style lookup use this type as key. Without it the plain
            // RadioButton style applies, and its template does not use any of these images.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(QImageRadioButton), new FrameworkPropertyMetadata(typeof(QImageRadioButton)));
        }

        #region 依赖属性

        /// <summary>
        /// Checked-state images. Any image left unset stays null.
        /// </summary>
        public ImageSource ImageSource_CheckNormal
        {
            get { return (ImageSource)GetValue(ImageSource_CheckNormalProperty); }
            set { SetValue(ImageSource_CheckNormalProperty, value); }
        }
        public ImageSource ImageSource_CheckHover
        {
            get { return (ImageSource)GetValue(ImageSource_CheckHoverProperty); }
            set { SetValue(ImageSource_CheckHoverProperty, value); }
        }
        public ImageSource ImageSource_CheckDisable
        {
            get { return (ImageSource)GetValue(ImageSource_CheckDisableProperty); }
            set { SetValue(ImageSource_CheckDisableProperty, value); }
        }
        public ImageSource ImageSource_CheckPress
        {
            get { return (ImageSource)GetValue(ImageSource_CheckPressProperty); }
            set { SetValue(ImageSource_CheckPressProperty, value); }
        }

        /// <summary>
        /// Unchecked-state images, covering the same four states as the checked set.
        /// </summary>
        public ImageSource ImageSource_UnCheckNormal
        {
            get { return (ImageSource)GetValue(ImageSource_UnCheckNormalProperty); }
            set { SetValue(ImageSource_UnCheckNormalProperty, value); }
        }
        public ImageSource ImageSource_UnCheckHover
        {
            get { return (ImageSource)GetValue(ImageSource_UnCheckHoverProperty); }
            set { SetValue(ImageSource_UnCheckHoverProperty, value); }
        }
        public ImageSource ImageSource_UnCheckDisable
        {
            get { return (ImageSource)GetValue(ImageSource_UnCheckDisableProperty); }
            set { SetValue(ImageSource_UnCheckDisableProperty, value); }
        }
        public ImageSource ImageSource_UnCheckPress
        {
            get { return (ImageSource)GetValue(ImageSource_UnCheckPressProperty); }
            set { SetValue(ImageSource_UnCheckPressProperty, value); }
        }

        /// <summary>
        /// Registered names must equal the wrapper property names. XAML and bindings use the
        /// dependency property directly, so the wrappers must hold no extra logic.
        /// </summary>
        private static readonly DependencyProperty ImageSource_CheckNormalProperty
            = DependencyProperty.Register("ImageSource_CheckNormal", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_CheckHoverProperty
            = DependencyProperty.Register("ImageSource_CheckHover", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_CheckDisableProperty
            = DependencyProperty.Register("ImageSource_CheckDisable", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_CheckPressProperty
            = DependencyProperty.Register("ImageSource_CheckPress", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_UnCheckNormalProperty
            = DependencyProperty.Register("ImageSource_UnCheckNormal", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_UnCheckHoverProperty
            = DependencyProperty.Register("ImageSource_UnCheckHover", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_UnCheckDisableProperty
            = DependencyProperty.Register("ImageSource_UnCheckDisable", typeof(ImageSource), typeof(QImageRadioButton));

        private static readonly DependencyProperty ImageSource_UnCheckPressProperty
            = DependencyProperty.Register("ImageSource_UnCheckPress", typeof(ImageSource), typeof(QImageRadioButton));



        #endregion

    }
}
