/*
 * Seven gizmo kinds: three sliders, two flip switches and two hex buttons.
 */
namespace VALVATOR.CoreTypes
{
	public enum GizmoType
	{
		SliderA,
		SliderB,
		SliderC,
		FlipSwitchA,
		FlipSwitchB,
		HexButtonA,
		HexButtonB
	}
}
