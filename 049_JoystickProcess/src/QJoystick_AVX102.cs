/*
 * Overrides Z-axis handling to read the first slider, turning each change into a direction and a
 * speed outside a dead zone around the centre.
 */
using SharpDX.DirectInput;

namespace JoystickProcess
{
	public class QJoystick_AVX102 : QJoystick
	{
		public QJoystick_AVX102(Joystick joystick, int id)
			: base(joystick, id)
		{
		}

		/// <summary>
		/// 軸Z 処理
		/// </summary>
		/// <param name="state"></param>
		protected override void Axis_Z(JoystickState state)
		{
			int vv = state.Sliders[0];

			if (AbsPosZ != vv)
			{
				//Z座標が変わったとき
				AbsPosZ = vv;
				Directions direct = Directions.None;

				int speed = 0;
				// With CenterZ 1000, values below 31767 give Min with speed 31767 minus the value,
				// values above 33768 give Max, and values between give None with speed 0.
				if (vv < 32767 - CenterZ)
				{
					speed = 32767 - CenterZ - vv;
					direct = Directions.Min;
				}
				else if (vv > 32768 + CenterZ)
				{
					speed = vv - (32768 + CenterZ);
					direct = Directions.Max;
				}
				DirectionZ = direct;
				SpeedZ = speed;
			}
		}
	}
}
