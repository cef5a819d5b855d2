/*
 * Turns joystick button presses into named functions: the constructor subscribes to button-down
 * events, and each press is looked up in FunctionMap and passed to Trig_ButtonDown.
 */
using SharpDX.DirectInput;

namespace JoystickProcess.Control
{
	//汎用システム
	public class QJoystick_Control_General : QJoystick_Control
	{
		public QJoystick_Control_General(QJoystick jj)
			: base(jj)
		{
			Joystick.OnButtonDown += new QJoystick.ButtonDownDelegate(this.m_Joystick_OnButtonDown);
		}

		//動作開始ボタン
		private void m_Joystick_OnButtonDown(JoystickOffset data)
		{
			this.ButtonDown(data);
		}

		protected override void ButtonDown(JoystickOffset data)
		{
			int start = (int)JoystickOffset.Buttons0;
			int index = (int)data;
			// Offsetting from Buttons0 gives zero-based keys, so Buttons0 itself becomes key 0.
			index -= start;
			if(FunctionMap.ContainsKey(index) == false)
			{
				System.Diagnostics.Trace.WriteLine("Joystick Buttons > FuntionList");
				return;
			}
			string function = FunctionMap[index];
			Trig_ButtonDown(function, "");
		}
	}
}
