using JoystickProcess.UIData;
using QJoystickProcess;
using System.Windows;
using System.Windows.Controls;

namespace JoystickProcess.UI
{
	/// <summary>
	/// 显示遥控器
	/// The keypad's entry, shown through a JoystickMontiorUIData (its DataContext); the keypad's control calls
	/// IQShowInput from its polling thread, and the bindings bring the changes to the window.
	/// </summary>
	public partial class ShowInput : Window, IQShowInput
	{
		private JoystickMontiorUIData m_UIData = new JoystickMontiorUIData();

		public ShowInput()
		{
			InitializeComponent();
			Lang = JoystickProcess.Language.Create();
			DataContext = m_UIData;
		}

		public JoystickProcess.Language Lang { get; private set; }

		public void SetData(string text)
		{
			m_UIData.Data = text;
		}

		public void Clear()
		{
			m_UIData.Data = "";
		}

		public void SetFunction(string function, string mode, string extra)
		{
			m_UIData.Function = function;
			m_UIData.Mode = mode;
			m_UIData.Extra = extra;
		}

		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Other types and null are ignored, so the content view keeps its previous
			// DataContext.
			if (e.NewValue is JoystickMontiorUIData)
			{
				m_UIData = (JoystickMontiorUIData)e.NewValue;
				ui_joystick_content.DataContext = e.NewValue;
			}
		}
	}
}
