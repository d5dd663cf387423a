/*
 * Initialization state that places the main application node under the control root and then
 * removes itself once loading finishes. It does nothing until the application's GUI skin exists.
 * While it has children, it attaches the application only if CanAddApplicationWhileChildrenActive
 * is set, and it does not close. A LoadError event reverses the process: it adds the retry screen
 * as a child, detaches the application, and sets a flag that blocks closing until ResetState
 * clears it.
 */
using Utilities;
using UnityEngine;

public class StateInitApplication : State
{
	public bool CanAddApplicationWhileChildrenActive;

	private bool m_retryAbort;

	public StateInitApplication()
	{
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (State.FetchOrCreate<MagicApplication>().GuiSkin == null)
		{
			return;
		}
		// Any child, such as the retry screen, keeps this state open.
		bool hasChildren = this.ChildList.Count != 0;
		if (!State.FetchOrCreate<MagicApplication>().IsAttached() && (!hasChildren || this.CanAddApplicationWhileChildrenActive))
		{
			ControlNode.Instance.AddChild(State.FetchOrCreate<MagicApplication>());
		}
		if (hasChildren)
		{
			return;
		}
		// Once a load error has happened, m_retryAbort stays set, so a finished loading phase no
		// longer closes this state.
		if (ControlNode.Instance.LoadingPhase == LoadingPhase.FINISHED && !this.m_retryAbort)
		{
			this.Close();
		}
	}

	public override void OnChildAttached(ControlNode child)
	{
		base.OnChildAttached(child);
		// This runs each time a retry screen attaches under this state.
		if (child is StateInitRetry)
		{
			this.SwitchState(this);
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
		if (inEvent is LoadError)
		{
			this.AddChild(State.FetchOrCreate<StateInitRetry>());
			MagicApplication magicApplication = State.FetchOrCreate<MagicApplication>();
			if (magicApplication.IsAttached())
			{
				ControlNode.Instance.CloseState(State.FetchOrCreate<MagicApplication>());
			}
			this.m_retryAbort = true;
		}
	}
}
