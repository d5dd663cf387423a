/*
 * Only holds public references to a skier's transforms, renderers, snow particle emitters and
 * shadow blob objects; it defines no methods of its own.
 */
using UnityEngine;

/// <summary>
/// Provides all references to skier objects.
/// </summary>
[AddComponentMenu("Skier/Skier Setup"), ObfuscatorSkipMonoBehaviour]
public class SkierSetup : MonoBehaviour
{
	public Transform MeshesRoot;
	public Transform CamTargetRoot;
	public Transform[] Models;
	public Renderer[] RenderersToDisableForFirstPersonMode;
	public Transform SkierRig;
	public Transform LeftFoot;
	public Transform RightFoot;
	public ParticleEmitter[] SkierSnowParticles;
	public ParticleEmitter[] SkierLargeSnowParticles;
	public Material ShadowBlobMaterial;
	public GameObject ShadowBlobMaterialSwitcher;
	public Transform SkierAnimationRoot;
}
