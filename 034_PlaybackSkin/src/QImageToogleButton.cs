/*
 * Declares a ToggleButton that carries eight image sources, one for each mix of checked or
 * unchecked with normal, hover, disabled or pressed. The static constructor points the default
 * style key at this type, so its look comes from a style keyed on QImageToogleButton in a theme
 * resource dictionary. That style's template is where the images are picked for each state and
 * shown. The properties are plain registrations with no default value and no change callback, so
 * nothing in this class itself reacts when an image is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace PlaybackSkin
{
    public class QImageToogleButton : ToggleButton
    {
        /// <summary>
        /// The fields are private, but XAML and code still set the values through the public
        /// wrappers below.
        /// </summary>
        private static readonly DependencyProperty ImageSource_CheckNormalProperty;
        private static readonly DependencyProperty ImageSource_CheckHoverProperty;
        private static readonly DependencyProperty ImageSource_CheckDisableProperty;
        private static readonly DependencyProperty ImageSource_CheckPressProperty;

        private static readonly DependencyProperty ImageSource_UnCheckNormalProperty;
        private static readonly DependencyProperty ImageSource_UnCheckHoverProperty;
        private static readonly DependencyProperty ImageSource_UnCheckDisableProperty;
        private static readonly DependencyProperty ImageSource_UnCheckPressProperty;
        static QImageToogleButton()
        {
            // Without this override the control would take the plain ToggleButton style, which
            // does not use these image properties.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(QImageToogleButton),
                new FrameworkPropertyMetadata(typeof(QImageToogleButton))
            );

            // Registered without metadata, so each image is null until set in XAML, a style or
            // code.
            ImageSource_CheckNormalProperty 
                = DependencyProperty.Register("ImageSource_CheckNormal", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_CheckHoverProperty
                = DependencyProperty.Register("ImageSource_CheckHover", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_CheckDisableProperty
                = DependencyProperty.Register("ImageSource_CheckDisable", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_CheckPressProperty
                = DependencyProperty.Register("ImageSource_CheckPress", typeof(ImageSource), typeof(QImageToogleButton));

            // The unchecked set mirrors the checked set name for name.
            ImageSource_UnCheckNormalProperty
                = DependencyProperty.Register("ImageSource_UnCheckNormal", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_UnCheckHoverProperty
                = DependencyProperty.Register("ImageSource_UnCheckHover", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_UnCheckDisableProperty
                = DependencyProperty.Register("ImageSource_UnCheckDisable", typeof(ImageSource), typeof(QImageToogleButton));
            ImageSource_UnCheckPressProperty
                = DependencyProperty.Register("ImageSource_UnCheckPress", typeof(ImageSource), typeof(QImageToogleButton));
        }

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly, so any extra logic added to
        /// these wrappers would be skipped for them.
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
    }
}
