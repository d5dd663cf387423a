/// <summary>
/// Mobile startup load state whose start step only runs the inherited game loading.
/// </summary>
public class StateMobileGameInitLoad : StateGameInitLoadBase
{
  public StateMobileGameInitLoad() {}
  
  public override void OnStart()
  {
    base.OnStart();
  }
}
