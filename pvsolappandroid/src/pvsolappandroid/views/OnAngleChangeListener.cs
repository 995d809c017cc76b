/*
 * Callback interface that receives a new angle as a whole number.
 */
namespace pvsolappandroid.views
{
	public interface OnAngleChangeListener
	{
		void OnAngleChange (int angle);
	}
}
