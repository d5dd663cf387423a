namespace Racing
{
    /// <summary>
    /// Request carrying one State in SubState.
    /// </summary>
    public class IStatePushRequest
    {
        public State SubState;
    }
}
