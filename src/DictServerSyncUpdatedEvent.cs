/// <summary>
/// Posted to the states when a server-synced progress dictionary took new server values.
/// </summary>
public class DictServerSyncUpdatedEvent
{
	public string Id;
}
