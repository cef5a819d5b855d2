/*
 * CheckBox subclass that carries four images, for normal, hover, disabled and pressed looks, as
 * dependency properties that a style or template can bind to. It draws nothing itself; its look
 * comes from whatever style is keyed to this type.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PlaybackSkin
{
    public class QCheckBoxButton: CheckBox 
    {
        static QCheckBoxButton()
        {
            
            // Makes the default style lookup use this type as key; without it the plain CheckBox
            // style applies and these images go unused.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(QCheckBoxButton), new FrameworkPropertyMetadata(typeof(QCheckBoxButton)));
        }

        #region 依赖属性

        public ImageSource ImageSource_Normal
        {
            get { return (ImageSource)GetValue(ImageSource_NormalProperty); }
            set { SetValue(ImageSource_NormalProperty, value); }
        }
        public ImageSource ImageSource_Hover
        {
            get { return (ImageSource)GetValue(ImageSource_HoverProperty); }
            set { SetValue(ImageSource_HoverProperty, value); }
        }
        public ImageSource ImageSource_Disable
        {
            get { return (ImageSource)GetValue(ImageSource_DisableProperty); }
            set { SetValue(ImageSource_DisableProperty, value); }
        }
        public ImageSource ImageSource_Press
        {
            get { return (ImageSource)GetValue(ImageSource_PressProperty); }
            set { SetValue(ImageSource_PressProperty, value); }
        }

        /// <summary>
        /// Registered with no metadata, so each image defaults to null and a change runs no
        /// callback. The registered names match the wrapper properties so that XAML and bindings
        /// can find them.
        /// </summary>
        private static readonly DependencyProperty ImageSource_NormalProperty
            = DependencyProperty.Register("ImageSource_Normal", typeof(ImageSource), typeof(QCheckBoxButton));

        private static readonly DependencyProperty ImageSource_HoverProperty
            = DependencyProperty.Register("ImageSource_Hover", typeof(ImageSource), typeof(QCheckBoxButton));

        private static readonly DependencyProperty ImageSource_DisableProperty
            = DependencyProperty.Register("ImageSource_Disable", typeof(ImageSource), typeof(QCheckBoxButton));

        private static readonly DependencyProperty ImageSource_PressProperty
            = DependencyProperty.Register("ImageSource_Press", typeof(ImageSource), typeof(QCheckBoxButton));

        #endregion
    }

}
