using UnityEngine;

namespace Cameras
{
	/// <summary>
	/// The starting number on the skier's bib: Number is the number to show, ShowNumber() draws it.
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class SkierStartingNumber : MonoBehaviour
	{
		public int Number { get; set; }

		/// <summary>
		/// The number the bib shows.
		/// </summary>
		public int ShownNumber { get; private set; }

		public void ShowNumber()
		{
			ShownNumber = Number;
		}
	}
}
