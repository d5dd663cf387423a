// Placeholders for the two screens the top bar opens, until their own issues bring
// StatePlayerProfile.cs and StateGameAvatar.cs into the build; then this file goes.
public class StatePlayerProfile : StateGameMenuBar
{
}

public partial class StateGameAvatar : State
{
}
