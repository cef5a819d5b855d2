/*
 * A CheckBox drawn as a sliding switch. OnApplyTemplate looks up the template parts Grid_Root and
 * Border_Thumb and hooks their mouse events. The thumb sits in grid column 0 when unchecked and
 * column 1 when checked. Pressing the thumb captures the mouse and records where the drag started,
 * and moves then shift the thumb through its margin. On release, the half of the control under the
 * pointer decides whether to toggle or snap back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SolteNix.UI
{
	public class QSwitchButton : CheckBox
	{
		System.Windows.FrameworkElement m_TextBlock_Left;
		System.Windows.FrameworkElement m_TextBlock_Right;
		System.Windows.FrameworkElement m_Border_Thumb;
		Grid m_Grid_Root;
		bool m_IsDrag = false;
		Point m_OldPoint;
		Thickness m_OldMargin;
		int m_OldColumn;

		static QSwitchButton()
		{
			// Makes the control look up a style keyed on its own type, so it gets its own template
			// rather than the CheckBox one.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(QSwitchButton), new FrameworkPropertyMetadata(typeof(QSwitchButton)));
		}

		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			UpdateIsChecked();
		}

		protected override void OnUnchecked(RoutedEventArgs e)
		{
			base.OnUnchecked(e);
			UpdateIsChecked();
		}

		/// <summary>
		/// Clears any drag offset and puts the thumb in the column for the current state; a null
		/// (indeterminate) IsChecked lands in column 0. It returns early until the template has
		/// been applied, and OnApplyTemplate calls it again once the thumb is found.
		/// </summary>
		private void UpdateIsChecked()
		{
			if (m_Border_Thumb == null)
				return;

			m_Border_Thumb.Margin = new Thickness(0, 0, 0, 0);
			if (IsChecked == true)
			{
				m_Border_Thumb.SetValue(Grid.ColumnProperty, 1);
			}
			else
			{
				m_Border_Thumb.SetValue(Grid.ColumnProperty, 0);
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_Grid_Root = GetTemplateChild("Grid_Root") as Grid;
			m_Grid_Root.MouseMove += M_Grid_Root_MouseMove;
			m_Grid_Root.MouseLeftButtonDown += M_Grid_Root_MouseLeftButtonDown;

			m_TextBlock_Left = GetTemplateChild("TextBlock_Left") as FrameworkElement;
			m_TextBlock_Right = GetTemplateChild("TextBlock_Right") as FrameworkElement;
			m_Border_Thumb = GetTemplateChild("Border_Thumb") as FrameworkElement;
			m_Border_Thumb.MouseLeftButtonDown += M_Border_Thumb_MouseLeftButtonDown;
			m_Border_Thumb.MouseLeftButtonUp += M_Border_Thumb_MouseLeftButtonUp;

			UpdateIsChecked();
		}

		private void M_Grid_Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void M_Grid_Root_MouseMove(object sender, MouseEventArgs e)
		{
			if(m_IsDrag==true)
			{
				var p = e.GetPosition(m_Grid_Root);
				double x;
				double tx;

				// The drag direction depends on the starting column: from column 0 the thumb can
				// only move right, from column 1 only left.
				if(m_OldColumn==0)
				{
					// For example, with old margin 0, a press at x 10, a pointer at x 90, a thumb
					// 50 wide and a grid 100 wide, x is 80 and tx is 130, so x is clamped to 50.
					// Equal and opposite left and right margins shift the thumb without resizing
					// it.
					x = m_OldMargin.Left + p.X - m_OldPoint.X;
					if(x<0)
						x = 0;

					tx = x + m_Border_Thumb.ActualWidth;
					if (tx > m_Grid_Root.ActualWidth)
					{
						x = m_Grid_Root.ActualWidth - m_Border_Thumb.ActualWidth;
					}

					m_Border_Thumb.Margin = new Thickness(x, 0, -x, 0);
				}
				else
				{
					// Here x is how far the pointer has moved left, clamped to 0 through half the
					// grid width; moving from 80 to 20 on a grid 100 wide gives 60, which is
					// clamped to 50.
					x = m_OldMargin.Left + m_OldPoint.X - p.X;
					if (x < 0)
						x = 0;
					if (x > m_Grid_Root.ActualWidth / 2)
						x = m_Grid_Root.ActualWidth / 2;
					m_Border_Thumb.Margin = new Thickness(-x, 0, x, 0);
				}
			}
		}

		private void M_Border_Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			m_IsDrag = false;
			m_Border_Thumb.ReleaseMouseCapture();

			var p = e.GetPosition(m_Grid_Root);
			var center = this.ActualWidth / 2;

			// The release point decides the state: on a control 100 wide, releasing at x 60 checks
			// it. A change is a click, as on the other half: it toggles and raises Click.
			var isChecked = center < p.X;
			if (isChecked != IsChecked)
			{
				// OnClick toggles IsChecked, which runs OnChecked or OnUnchecked and thereby
				// resets the thumb's margin and column.
				OnClick();
			}
			else
			{
				UpdateIsChecked();
			}

		}

		private void M_Border_Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Capturing the mouse keeps moves routed to the thumb, and they bubble to Grid_Root,
			// whose handler then follows the pointer even outside the control.
			m_IsDrag = true;
			m_OldPoint = e.GetPosition(m_Grid_Root);
			m_OldMargin = m_Border_Thumb.Margin;
			m_Border_Thumb.CaptureMouse();
			m_OldColumn = (int)m_Border_Thumb.GetValue(Grid.ColumnProperty);
			// Marking the press handled keeps it from the CheckBox's own click handling, so a
			// thumb press toggles only through the release logic.
			e.Handled = true;
		}
	}
}
