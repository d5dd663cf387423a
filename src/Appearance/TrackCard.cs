using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Image = Magic.Gui.Unity.Controls.Image;

namespace Appearance
{
	/// <summary>
	/// One track in a "CanvasTrack" slot of a track page: its picture (ImageTrack) and its name on the
	/// button (ButtonTrack) that selects it.
	/// </summary>
	public class TrackCard
	{
		private readonly State owner;

		private readonly XmlAppTrack track;

		private readonly Button button;

		private readonly Image image;

		public TrackCard(State owner, Canvas slot, XmlAppTrack track, Action<TrackCard> selectedCallback)
		{
			this.owner = owner;
			this.track = track;
			this.button = slot.GetControlById<Button>("ButtonTrack");
			this.image = slot.GetControlById<Image>("ImageTrack");
			this.button.OnClick = delegate (Button button)
			{
				selectedCallback(this);
			};
			this.Refresh();
		}

		/// <summary>
		/// The track's name.
		/// </summary>
		public string TrackName()
		{
			return this.track.Name;
		}

		/// <summary>
		/// Shows the track's translated name and its loading picture.
		/// </summary>
		public void Refresh()
		{
			this.button.Text = Localizer.Translate(this.track.Name);
			string picture = string.IsNullOrEmpty(this.track.UnityTrack) ? this.track.Name : this.track.UnityTrack;
			Texture2D texture = AssetBundleManager.LoadAsset(this.owner, "Gui/Textures/Loading" + picture + ".jpg", true) as Texture2D;
			if (this.image != null && texture != null)
			{
				this.image.SetImage(texture);
			}
		}
	}
}
