/*
 * Plain component holding Transform references assigned in the Inspector: a camera target, a skier
 * mount point, and one node for each of several skier sounds.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Base Setup")]
[ObfuscatorSkipMonoBehaviour]
public class SkierBaseSetup : MonoBehaviour
{
	public Transform CamTarget;

	public Transform SkierMountPoint;

	public Transform SoundBaseNode;

	public Transform SoundCrashing;

	public Transform SoundFlagHit;

	public Transform SoundLanding;

	public Transform SoundSki;

	public Transform SoundSkiDesktopHard;

	public Transform SoundSkiDesktopSoft;

	public Transform SoundWindDesktop;
}
