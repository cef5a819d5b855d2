using JoystickProcess.UIData;
using System.Windows;
using System.Windows.Controls;

namespace JoystickProcess.UI
{
	/// <summary>
	/// 显示遥控器
	/// </summary>
	public partial class ShowInput : Window
	{
		public ShowInput()
		{
			InitializeComponent();
		}

		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Other types and null are ignored, so the content view keeps its previous
			// DataContext.
			if (e.NewValue is JoystickMontiorUIData)
			{
				ui_joystick_content.DataContext = e.NewValue;
			}
		}
	}
}
