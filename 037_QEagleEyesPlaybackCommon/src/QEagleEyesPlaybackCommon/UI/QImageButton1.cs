using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#if MULTIPLAYBACKCOMMON
namespace MultiPlayBackCommon.UI
#elif QRECORDUI_CMS
namespace QRecordUI_CMS.UI
#else
namespace QEagleEyesPlaybackCommon.UI
#endif
{
    /// <summary>
    /// Button with a thumbnail image, a content area and per-state background images; ShowType
    /// decides whether the image, the content or both are visible.
    /// </summary>
    public class QImageButton1 : Button
    {
        #region 属性来源
        /// <summary>
        /// Registered under the name "CornerRadius", so XAML and bindings use that name whatever
        /// this field is called.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusPeoperty;
        /// <summary>
        /// 缩略图 一般显示状态图片
        /// </summary>
        public static readonly DependencyProperty ThumbImage_NoramlProperty;
        /// <summary>
        /// 缩略图 按下图片
        /// </summary>
        public static readonly DependencyProperty ThumbImage_PressProperty;
        /// <summary>
        /// 缩略图 经过图片
        /// </summary>
        public static readonly DependencyProperty ThumbImage_HoverProperty;
        /// <summary>
        /// 缩略图 不可用的状态图片
        /// </summary>
        public static readonly DependencyProperty ThumbImage_DisableProperty;
        /// <summary>
        /// 缩略图 的自边距
        /// </summary>
        public static readonly DependencyProperty ThumbImage_MarginProperty;
        /// <summary>
        /// 内容的外边距
        /// </summary>
        public static readonly DependencyProperty Content_MarginProperty;
        /// <summary>
        /// 背景一般显示状态图片
        /// </summary>
        public static readonly DependencyProperty Background_NormalProperty;
        /// <summary>
        /// 背景按下图片
        /// </summary>
        public static readonly DependencyProperty Background_PressProperty;
        /// <summary>
        /// 背景经过图片
        /// </summary>
        public static readonly DependencyProperty Background_HoverProperty;
        /// <summary>
        /// 背景不可用的状态图片
        /// </summary>
        public static readonly DependencyProperty Background_DisableProperty;
        /// <summary>
        /// 控制显示方式
        /// </summary>
        public static readonly DependencyProperty ShowTypeProperty;

        #endregion
        #region 字段

        Image m_Image_Thumb;

        ContentPresenter m_ContentPresent; 

        Grid m_Grid_Show;
        #endregion

        #region 构造函数
        static QImageButton1()
        {
            // Without this the control keeps the plain Button style, and the PART_ elements looked
            // up in OnApplyTemplate would never be found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QImageButton1), new FrameworkPropertyMetadata(typeof(QImageButton1)));
            CornerRadiusPeoperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(QImageButton1));

            ThumbImage_NoramlProperty = DependencyProperty.Register("ThumbImage_Noraml", typeof(ImageSource), typeof(QImageButton1));

            ThumbImage_PressProperty = DependencyProperty.Register("ThumbImage_Press", typeof(ImageSource), typeof(QImageButton1));

            ThumbImage_HoverProperty = DependencyProperty.Register("ThumbImage_Hover", typeof(ImageSource), typeof(QImageButton1));

            ThumbImage_DisableProperty = DependencyProperty.Register("ThumbImage_Disable", typeof(ImageSource), typeof(QImageButton1));

            // Defaults to 5 left and right and 0 top and bottom, so the thumbnail is spaced from
            // the content without any setting.
            ThumbImage_MarginProperty = DependencyProperty.Register("ThumbImage_Margin", typeof(Thickness), typeof(QImageButton1), new PropertyMetadata(new Thickness(5, 0, 5, 0)));

            // Defaults to 8 horizontal and 3 vertical around the content.
            Content_MarginProperty = DependencyProperty.Register("Content_Margin", typeof(Thickness), typeof(QImageButton1), new PropertyMetadata(new Thickness(8, 3, 8, 3)));

            // Registered as "Background_Normal" while the CLR wrapper is named Backgrond_Normal,
            // so XAML and bindings must use the registered name. The same holds for the other
            // three background properties.
            Background_NormalProperty = DependencyProperty.Register("Background_Normal", typeof(ImageSource), typeof(QImageButton1));

            Background_PressProperty = DependencyProperty.Register("Background_Press", typeof(ImageSource), typeof(QImageButton1));

            Background_HoverProperty = DependencyProperty.Register("Background_Hover", typeof(ImageSource), typeof(QImageButton1));

            Background_DisableProperty = DependencyProperty.Register("Background_Disable", typeof(ImageSource), typeof(QImageButton1));

            // Defaults to ThumbAndContent. The callback only fires on a change, so OnApplyTemplate
            // also applies the current value for the case where it was never changed.
            ShowTypeProperty = DependencyProperty.Register("ShowType", typeof(ShowTypes), typeof(QImageButton1), new PropertyMetadata(ShowTypes.ThumbAndContent,new PropertyChangedCallback(ShowTypePropertyChange)));
        }
        #endregion
        #region 属性成员（自带属性的外在表现）
        /// <summary>
        /// 圆角半径
        /// </summary>
        [Category("QImageButton1")]
        public CornerRadius CornerRadius
        {
            set
            {
                SetValue(CornerRadiusPeoperty, value);
            }
            get
            {
                return (CornerRadius)this.GetValue(CornerRadiusPeoperty);
            }
        }
        /// <summary>
        /// 缩略图的一般显示状态图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource ThumbImage_Noraml
        {
                set
                {
                    SetValue(ThumbImage_NoramlProperty, value);
                }
                get
                {
                    return (ImageSource)this.GetValue(ThumbImage_NoramlProperty);
                }
        }
        /// <summary>
        /// 缩略图的按下图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource ThumbImage_Press
        {
            set
            {
                SetValue(ThumbImage_PressProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(ThumbImage_PressProperty);
            }
        }
        /// <summary>
        /// 缩略图的特写图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource ThumbImage_Hover
        {
            set
            {
                SetValue(ThumbImage_HoverProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(ThumbImage_HoverProperty);
            }
        }
        /// <summary>
        /// 缩略图不可用显示图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource ThumbImage_Disable
        {
            set
            {
                SetValue(ThumbImage_DisableProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(ThumbImage_DisableProperty);
            }
        }
        /// <summary>
        /// 缩略图外边距
        /// </summary>
        [Category("QImageButton1")]
        public Thickness ThumbImage_Margin
        {
             set
            {
                SetValue(ThumbImage_MarginProperty, value);
            }
            get
            {
                return (Thickness)this.GetValue(ThumbImage_MarginProperty);
            }
        }
        /// <summary>
        /// 内容的外边距
        /// </summary>
        [Category("QImageButton1")]
        public Thickness Content_Margin
        {
             set
            {
                SetValue(Content_MarginProperty, value);
            }
            get
            {
                return (Thickness)this.GetValue(Content_MarginProperty);
            }
        }

        /// <summary>
        /// 背景的一般显示状态图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource Backgrond_Normal
        {
             set
            {
                SetValue(Background_NormalProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(Background_NormalProperty);
            }
        }
        /// <summary>
        /// 背景的按下图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource Backgrond_Press
        {
            set
            {
                SetValue(Background_PressProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(Background_PressProperty);
            }
        }
        /// <summary>
        /// 背景的特写图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource Backgrond_Hover
        {
            set
            {
                SetValue(Background_HoverProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(Background_HoverProperty);
            }
        }
        /// <summary>
        /// 背景不可用显示图片
        /// </summary>
        [Category("QImageButton1")]
        public ImageSource Backgrond_Disable
        {
            set
            {
                SetValue(Background_DisableProperty, value);
            }
            get
            {
                return (ImageSource)this.GetValue(Background_DisableProperty);
            }
        }
        /// <summary>
        /// 显示图片方式
        /// </summary>
        [Category("QImageButton1")]
        public ShowTypes ShowType
        {
            set
            {
                SetValue(ShowTypeProperty, value);
            }
            get
            {
                return (ShowTypes)GetValue(ShowTypeProperty);
            }
        }

        #region 属性变化
        /// <summary>
        /// Shared static callback for every instance; it forwards to the instance that changed. The
        /// type check keeps it from acting on anything that is not a QImageButton1.
        /// </summary>
        private static void ShowTypePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QImageButton1 cs = obj as QImageButton1;
            if (cs != null)
            {
                cs.UpdateShowType();
            }
        }

        #endregion
        #endregion
        #region 方法成员（重写和常用方法）
        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name; a missing or wrongly typed part gives null,
            // and UpdateShowType then does nothing.
            m_Image_Thumb = this.GetTemplateChild("PART_Image_Thumb") as Image;

            m_ContentPresent = this.GetTemplateChild("PART_ContentPresentrt") as ContentPresenter;

            m_Grid_Show = this.GetTemplateChild("PART_Grid_Show") as Grid;

            // Runs here because a ShowType set before the template loads had no parts to act on.
            UpdateShowType();

            base.OnApplyTemplate();
        
        }


        private void UpdateShowType()
        {
            // Only the image and presenter are checked. m_Grid_Show is used unchecked below and
            // must be present with at least two column definitions, or indexing it throws.
            if (m_Image_Thumb == null || m_ContentPresent == null)
            {
                return;
            }
            else
            {
                // Column 0 holds the image and column 1 the content. The visible part gets the
                // Star column so it fills the spare width, and the other column is Auto. Hidden
                // keeps the hidden element's layout space, unlike Collapsed.
                switch (ShowType)
                { 
                    case ShowTypes.Content:
                        m_Grid_Show.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                        m_Grid_Show.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        m_ContentPresent.Visibility = Visibility.Visible;
                        m_Image_Thumb.Visibility = Visibility.Hidden;
                        break;
                    case ShowTypes.Thumb:
                        m_Grid_Show.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                        m_Grid_Show.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                        m_ContentPresent.Visibility = Visibility.Hidden;
                        m_Image_Thumb.Visibility = Visibility.Visible;
                        break;
                    // Same columns as Content, so the image takes its natural width and the
                    // content fills the rest.
                    case ShowTypes.ThumbAndContent:
                        m_Grid_Show.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                        m_Grid_Show.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                        m_ContentPresent.Visibility = Visibility.Visible;
                        m_Image_Thumb.Visibility = Visibility.Visible;
                        break;
                }
            }
        }
        #endregion
        #region 内部枚举
        public enum ShowTypes
        {
            Thumb,
            Content,
            ThumbAndContent
        }

        #endregion

    }

}
