using Utilities;
using UnityEngine;

public class StateInitApplication : State
{
	public bool CanAddApplicationWhileChildrenActive;

	private bool m_retryAbort;

	public StateInitApplication()
	{
	}

	/// <summary>
	/// Adds the application when allowed and, once loading finished without an error, proceeds;
	/// nothing happens until a GuiSkin exists.
	/// </summary>
	public override void UpdateState()
	{
		base.UpdateOrdered();
		if (MagicApplication.ag().GuiSkin == null)
		{
			return;
		}
		bool flag = this.ChildList.Count != 0;
		// The application is added only if not already active and either no children are running
		// or the flag permits it.
		if (!MagicApplication.ag().au() && (!flag || this.CanAddApplicationWhileChildrenActive))
		{
			ControlNode.aFD.d(MagicApplication.ag());
		}
		if (flag)
		{
			return;
		}
		if (ControlNode.aFD.af() == LoadingPhase.FINISHED && !this.m_retryAbort)
		{
			this.b();
		}
	}

	public override void OnChildAttached(ControlNode inBehaviour)
	{
		base.OnChildAttached(inBehaviour);
		if (inBehaviour is StateInitRetry)
		{
			this.a(this);
		}
	}

	public override void ResetState()
	{
		base.ResetState();
		this.CanAddApplicationWhileChildrenActive = false;
		this.m_retryAbort = false;
	}

	public override void HandleEvent(object inEvent, ref bool setInputAsHandled)
	{
		base.HandleEvent(inEvent, ref setInputAsHandled);
		// A load error attaches the retry screen, removes an active application, and blocks the
		// finished step until ResetState.
		if (inEvent is LoadError)
		{
			this.d(State.ar<StateInitRetry>());
			MagicApplication magicApplication = State.ar<MagicApplication>();
			if (magicApplication.au())
			{
				ControlNode.aFD.e(State.ar<MagicApplication>());
			}
			this.m_retryAbort = true;
		}
	}
}
