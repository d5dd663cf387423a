using UnityEngine;

/// <summary>
/// The ski tracks left in the snow behind the skier: the two skis' alphas (by steering and
/// slip), paused in the air; each resume starts a new stripe. There is no renderer: the stripes
/// are not drawn.
/// </summary>
public class SkierTracks : MonoBehaviour
{
	public bool Paused;
	public float AlphaRight;
	public float AlphaLeft;

	public void Reset(bool all)
	{
		Paused = true;
	}

	/// <summary>
	/// Ends the current stripe, fading over the time given.
	/// </summary>
	public void A(float fadeTime)
	{
	}

	/// <summary>
	/// Starts a new stripe.
	/// </summary>
	public void A(bool locked, bool continued)
	{
	}

	/// <summary>
	/// A ghost started ahead: its tracks start with a fresh stripe.
	/// </summary>
	public void doGhostOffset()
	{
		A(false, false);
	}
}
