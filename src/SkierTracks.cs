using UnityEngine;

/// <summary>
/// The ski tracks left in the snow behind the skier: the two skis' alphas (by steering and
/// slip), paused in the air; each resume starts a new stripe.
/// </summary>
public class SkierTracks : MonoBehaviour
{
	public bool Paused;
	public float AlphaRight;
	public float AlphaLeft;

	/// <summary>
	/// Stripes laid so far.
	/// </summary>
	public int Stripes;

	/// <summary>
	/// Seconds the last stripe takes to fade out.
	/// </summary>
	public float FadeTime;

	public void Reset(bool all)
	{
		Stripes = 0;
		FadeTime = 0f;
		Paused = true;
	}

	/// <summary>
	/// Ends the current stripe, fading over the time given.
	/// </summary>
	public void EndStripe(float fadeTime)
	{
		FadeTime = fadeTime;
	}

	/// <summary>
	/// Starts a new stripe.
	/// </summary>
	public void StartStripe(bool locked, bool continued)
	{
		Stripes++;
	}

	/// <summary>
	/// A ghost started ahead: its tracks start with a fresh stripe.
	/// </summary>
	public void doGhostOffset()
	{
		StartStripe(false, false);
	}
}
