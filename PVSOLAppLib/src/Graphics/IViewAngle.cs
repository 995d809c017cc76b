/*
 * Contract for objects whose integer angle can be set and read.
 */
namespace PVSOLAppLib.Graphics
{
	public interface IViewAngle
	{
		void SetAngle (int angle);

		int GetAngle ();
	}
}
