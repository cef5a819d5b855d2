/*
 * CheckBox that carries a corner radius and three background images, for the checked, unchecked
 * and disabled looks, as dependency properties. The static constructor points the default style
 * key at this type and registers all four properties once. The class itself never reads them, so
 * they appear only through a style or template that binds them by their registered names.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QEagleEyesPlaybackCommon.UI
{
    public class QImageChekcbox : CheckBox
    {
        #region 属性来源
        public static readonly DependencyProperty CornerRadiusPeoperty;

        public static readonly DependencyProperty Background_TrueProperty;

        public static readonly DependencyProperty Background_FalseProperty;

        public static readonly DependencyProperty Background_DisableProperty;
        #endregion
        #region 构造函数
        static QImageChekcbox()
        {
            // Without this override the control keeps the plain CheckBox style instead of a style
            // keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QImageChekcbox), new FrameworkPropertyMetadata(typeof(QImageChekcbox)));

            // Registered as "CornerRadius" with no metadata, so it defaults to a zero radius on
            // every corner.
            CornerRadiusPeoperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(QImageChekcbox));

            // The image properties have no default value, so each reads null until it is set.
            Background_TrueProperty = DependencyProperty.Register("Background_True", typeof(ImageSource), typeof(QImageChekcbox));

            Background_FalseProperty = DependencyProperty.Register("Background_False", typeof(ImageSource), typeof(QImageChekcbox));

            Background_DisableProperty = DependencyProperty.Register("Background_Disable", typeof(ImageSource), typeof(QImageChekcbox));
        }
        #endregion
        #region 属性成员（自带属性的外在表现）
        /// <summary>
        /// The designer groups these properties under "QImageRadioButton", not under this class
        /// name.
        /// </summary>
        [Category("QImageRadioButton")]
        public CornerRadius CornerRadius
        {
            set
            {
                SetValue(CornerRadiusPeoperty, value);
            }
            get
            {
                return (CornerRadius)GetValue(CornerRadiusPeoperty);
            }        
        }
        [Category("QImageRadioButton")]
        public ImageSource Background_True
        {
            set
            {
                SetValue(Background_TrueProperty, value);
            }
            get
            {
                return (ImageSource)GetValue(Background_TrueProperty);
            }
        }
        [Category("QImageRadioButton")]
        public ImageSource Background_False
        {
            set
            {
                SetValue(Background_FalseProperty, value);
            }
            get
            {
                return (ImageSource)GetValue(Background_FalseProperty);
            }
        }
        [Category("QImageRadioButton")]
        public ImageSource Background_Disable
        {
            set
            {
                SetValue(Background_DisableProperty, value);
            }
            get
            {
                return (ImageSource)GetValue(Background_DisableProperty);
            }
        }
        #endregion
    }
}
