// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Render targets are plain pixel buffers; nothing draws into them but Graphics.Blit.
using System;

namespace UnityEngine
{
	/// <summary>An image a camera or a blit renders into.</summary>
	public class RenderTexture : Texture
	{
		internal Color[] pixels;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.pixels = new Color[width * height];
		}

		/// <summary>Tells the GPU the contents need not be kept; the stand-in keeps them.</summary>
		public void DiscardContents()
		{
		}
	}

	public static class Graphics
	{
		/// <summary>Copies the source's pixels into dest (there are no shaders to run); a null dest is the screen,
		/// where the blit is drawn as a full-screen "Blit" of the source.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture from = source as RenderTexture;
			if (dest == null)
			{
				EngineHost.RecordDraw("Blit", new Rect(0f, 0f, Screen.width, Screen.height), null, source != null ? source.name : null, true);
			}
			else if (from != null)
			{
				Array.Copy(from.pixels, dest.pixels, Math.Min(from.pixels.Length, dest.pixels.Length));
			}
		}
	}

	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4,
	}

	/// <summary>A renderer of an animated mesh; without animation its pose is the mesh as it is.</summary>
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public SkinQuality quality { get; set; }

		/// <summary>Writes the current pose into mesh.</summary>
		public void BakeMesh(Mesh mesh)
		{
			mesh.CopyFrom(sharedMesh);
		}
	}

	/// <summary>Level-of-detail switching; the stand-in draws nothing, so it only sits on the object.</summary>
	public class LODGroup : Component
	{
	}
}
