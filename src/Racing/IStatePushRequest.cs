/*
 * Holds one public field, the State given as SecondaryState.
 */
namespace Racing
{
    public class IStatePushRequest
    {
        public State SecondaryState;
    }
}
