namespace Nullables
{
	/// <summary>
	/// The build stage a file mapping or preprocessor script runs in; aez is the default stage.
	/// </summary>
	public enum DeliveryStage
	{
		aez
	}
}
