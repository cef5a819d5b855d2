using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlaybackSkin
{
    /// <summary>
    /// 主要利用 Skin Kit 做可以顯示目前進度值的進度條。
    /// 須搭配Sub相關Property。
    /// </summary>
    public class CQProgressBar : ProgressBar
    {
        #region 宣告 Property
        //==============================================
        // Dependency properties
        //==============================================
        /// <summary>
        /// 目前進度值的顯示。
        /// 請參考 SubValue Property 取得更詳細的使用說明。
        /// </summary>
        static readonly DependencyProperty SubValueProperty = DependencyProperty.Register("SubValue", typeof(double), typeof(CQProgressBar), new PropertyMetadata(SubPropertyChange));

        /// <summary>
        /// 目前進度值的顯示裡面的最大值。
        /// 請參考 SubMaximum Property 取得更詳細的使用說明。
        /// </summary>
        static readonly DependencyProperty SubMaximumProperty = DependencyProperty.Register("SubMaximum", typeof(double), typeof(CQProgressBar), new PropertyMetadata(SubPropertyChange));

        /// <summary>
        /// 目前進度值的顯示裡面的最小值。
        /// 請參考 SubMinimum Property 取得更詳細的使用說明。
        /// </summary>
        static readonly DependencyProperty SubMinimumProperty = DependencyProperty.Register("SubMinimum", typeof(double), typeof(CQProgressBar), new PropertyMetadata(SubPropertyChange));

        /// <summary>
        /// 目前進度值的顯示裡面的顏色。
        /// 請參考 SubForeground Property 取得更詳細的使用說明。
        /// </summary>
        static readonly DependencyProperty SubForegroundProperty = DependencyProperty.Register("SubForeground", typeof(Brush), typeof(CQProgressBar), new PropertyMetadata(SubPropertyChange));



        /// <summary>
        /// Sub 相關 Property 改變時更新進度值的顯示。
        /// </summary>
        /// <param name="obj">CQProgressBar。</param>
        /// <param name="args">DependencyPropertyChangedEventArgs。</param>
        private static void SubPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is shared by all four Sub properties, and each change redraws the
            // overlay.
            CQProgressBar l_Ctl = (CQProgressBar)obj;
            l_Ctl.Update();         
        }

        #endregion


        /// <summary>
        /// 設定或取得目前的 ProgressBar 顯示。開啟進度值。
        /// 請配合 ValueProperty 一起使用。
        /// </summary>
        /// <value>System.Double。</value>
        public double SubValue
        {
            get { return (double)GetValue(SubValueProperty); }
            set { SetValue(SubValueProperty, value); }
        }

        /// <summary>
        /// 設定或取得目前的 ProgressBar 顯示進度值最大值。
        /// 與 MaximumProperty 不同之處。此處僅只是用來計算 SubValue 進度值。
        /// </summary>
        /// <value>System.Double。</value>
        public double SubMaximum
        {
            get { return (double)GetValue(SubMaximumProperty); }
            set { SetValue(SubMaximumProperty, value); }
        }
        /// <summary>
        /// 設定或取得目前的 ProgressBar 顯示進度值最小值。
        /// 與 MinimumProperty 不同之處。此處僅只是用來計算 SubValue 進度值。
        /// </summary>
        /// <value>System.Double。</value>

        public double SubMinimum
        {
            get { return (double)GetValue(SubMinimumProperty); }
            set { SetValue(SubMinimumProperty, value); }
        }
        /// <summary>
        /// 設定或取得 ProgressBar 進度值的前景影像。
        /// 此處僅只是用來計算 SubValue 進度值。
        /// </summary>
        /// <value>System.Windows.Media.Brush。</value>
        public Brush SubForeground
        {
            get { return (Brush)GetValue(SubForegroundProperty); }
            set { SetValue(SubForegroundProperty, value); }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public CQProgressBar()
            : base()
        {
            this.SubForeground = Brushes.Red;
            this.SubMaximum = 100;
            this.SubMinimum = 0;
            this.SubValue = 0;
            // This start width is replaced by the first Update, which runs when any Sub property
            // is set or the size changes.
            this.m_SubPos = 50;

            // The overlay width depends on ActualWidth, so it has to be worked out again whenever
            // the control is resized.
            this.SizeChanged += new SizeChangedEventHandler(CQProgressBar_SizeChanged);
        }

        /// <summary>
        /// 當尺寸大小改變後執行 Update 的動作。
        /// </summary>
        /// <param name="sender">當觸發此功能後，sender 表示觸發此功能的物件。
        /// 為 Object 型態。
        /// </param>
        /// <param name="e">EventArgs。 </param>
        private void CQProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Update();
        }

        /// <summary>
        /// 目前進度值的顯示。
        /// </summary>
        double m_SubPos;

        /// <summary>
        /// 更新目前進度值。
        /// </summary>
        void Update()
        {
            try
            {
                // Width per unit is the control width over the Sub range: at 200 pixels wide,
                // range 0 to 100 and SubValue 25, the rectangle is 50 pixels wide.
                double l_JG = SubMaximum - SubMinimum;
                // A zero range divides doubles without throwing and gives infinity or NaN, so the
                // try block does not catch it.
                double l_FG = this.ActualWidth / l_JG;

                // SubMinimum is subtracted from SubValue, so SubMinimum maps to the left edge.
                m_SubPos = l_FG * (SubValue - SubMinimum);
                this.InvalidateVisual();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);//繪圖
            // The rectangle is drawn after the base ProgressBar, so it sits on top of the normal
            // bar, from the left edge.
            drawingContext.DrawRectangle(SubForeground, null, new Rect(0, 0, this.m_SubPos, this.ActualHeight));//在控件上,加畫一個矩形
        }
    }
}
