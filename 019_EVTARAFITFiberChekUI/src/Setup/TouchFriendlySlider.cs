using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// A slider that jumps to the point that is touched or clicked, instead of stepping towards it.
	/// </summary>
	public class TouchFriendlySlider : Slider
	{
		public TouchFriendlySlider()
		{
			IsMoveToPointEnabled = true;
		}
	}
}
