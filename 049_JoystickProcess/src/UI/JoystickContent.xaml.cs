/*
 * User control showing joystick content; its constructor only loads the layout declared in its
 * XAML.
 */
using JoystickProcess.UIData;
using System.Windows.Controls;

namespace JoystickProcess.UI
{
	/// <summary>
	/// 遥杆显示内容
	/// </summary>
	public partial class JoystickContent : UserControl
	{
		public JoystickContent()
		{
			InitializeComponent();
		}
	}
}
