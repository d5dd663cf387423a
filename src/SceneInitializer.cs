/// <summary>
/// Runs once a scene that State.LoadAssetScene loads is there; false asks to be called again on the
/// next frame.
/// </summary>
public delegate bool SceneInitializer();
