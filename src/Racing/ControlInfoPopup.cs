/*
 * Message object posted by the controls screen when a swipe page is released; it carries only an
 * owner state.
 */
namespace Racing
{
	public class ControlInfoPopup
	{
		public State owner;

		public ControlInfoPopup()
		{
		}
	}
}
