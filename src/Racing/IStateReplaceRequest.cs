namespace Racing
{
    /// <summary>
    /// Request carrying one State in NewState.
    /// </summary>
    public class IStateReplaceRequest
    {
        public State NewState;
    }
}
