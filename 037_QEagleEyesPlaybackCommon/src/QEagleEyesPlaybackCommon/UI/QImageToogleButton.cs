/*
 * ToggleButton carrying eight image sources, one for each pairing of checked or unchecked with the
 * normal, hover, disabled and pressed look. The static constructor sets the default style key to
 * this type and registers all eight dependency properties with no default value and no change
 * callback. Each one therefore reads null until it is set, and nothing in the class reacts to a
 * change. The images reach the screen only through a style or template that binds them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace QEagleEyesPlaybackCommon.UI
{
    public class QImageToogleButton : ToggleButton
    {
        #region 属性来源

        /// <summary>
        /// The field is private, so C# code outside this class can't pass it to SetValue, GetValue
        /// or SetBinding and has to use the public wrapper instead.
        /// </summary>
        private static readonly DependencyProperty ImageSource_CheckNormalProperty;

        private static readonly DependencyProperty ImageSource_CheckHoverProperty;

        private static readonly DependencyProperty ImageSource_CheckDisableProperty;

        private static readonly DependencyProperty ImageSource_CheckPressProperty;

        private static readonly DependencyProperty ImageSource_UnCheckNormalProperty;

        private static readonly DependencyProperty ImageSource_UnCheckHoverProperty;

        private static readonly DependencyProperty ImageSource_UnCheckDisableProperty;

        private static readonly DependencyProperty ImageSource_UnCheckPressProperty;

        #endregion

        #region 构造函数

        /// <summary>
        /// Runs once per type before first use. Registering the same name twice on one owner type
        /// throws, which is why registration sits here and not in an instance constructor.
        /// </summary>
        static QImageToogleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QImageToogleButton), new FrameworkPropertyMetadata(typeof(QImageToogleButton)));

            // Styles and bindings use the registered name, not the field name; here it matches
            // each wrapper's name.
            ImageSource_CheckNormalProperty =  System.Windows.DependencyProperty.Register("ImageSource_CheckNormal", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_CheckHoverProperty = DependencyProperty.Register("ImageSource_CheckHover", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_CheckDisableProperty = DependencyProperty.Register("ImageSource_CheckDisable", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_CheckPressProperty = DependencyProperty.Register("ImageSource_CheckPress", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_UnCheckNormalProperty = DependencyProperty.Register("ImageSource_UnCheckNormal", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_UnCheckHoverProperty = DependencyProperty.Register("ImageSource_UnCheckHover", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_UnCheckDisableProperty = DependencyProperty.Register("ImageSource_UnCheckDisable", typeof(ImageSource), typeof(QImageToogleButton));

            ImageSource_UnCheckPressProperty = DependencyProperty.Register("ImageSource_UnCheckPress", typeof(ImageSource), typeof(QImageToogleButton));
       
        }

        #endregion

        #region 属性成员（自带属性的外在表现）

        /// <summary>
        /// Bindings, styles and XAML set the value through the dependency property system without
        /// calling this setter, so logic added to it would not run for them.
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
        /// These are the unchecked counterparts of the four checked properties above, each
        /// registered under the same name as its wrapper.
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


        #endregion
    }
}
