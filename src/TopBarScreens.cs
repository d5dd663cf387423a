// Placeholder for the avatar editor the top bar opens, until its own issue brings StateGameAvatar.cs
// into the build; then this file goes.
public partial class StateGameAvatar : State
{
}
