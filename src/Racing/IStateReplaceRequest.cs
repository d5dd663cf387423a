namespace Racing
{
    /// <summary>
    /// Holds one public field, the State given as PrimaryState.
    /// </summary>
    public class IStateReplaceRequest
    {
        public State PrimaryState;
    }
}
