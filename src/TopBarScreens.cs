// Placeholder for the profile screen the top bar opens, until its own issue brings
// StatePlayerProfile.cs into the build; then this file goes.
public class StatePlayerProfile : StateGameMenuBar
{
}
