using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Appearance
{
	/// <summary>
	/// One swipe page of the track catalog: a copy of the page template whose "CanvasTrack" slots hold
	/// the page's tracks in order; slots without a track are removed (the swipe shows every control of a page
	/// in view). The page's id starts with "CanvasContent", which makes it an item of the swipe.
	/// </summary>
	public class TrackPage
	{
		private readonly Canvas page;

		private readonly List<TrackCard> cards = new List<TrackCard>();

		public TrackPage(State owner, Canvas template, int index, List<XmlAppTrack> tracks, Action<TrackCard> selectedCallback)
		{
			this.page = (Canvas)template.Clone(true);
			this.page.Id = "CanvasContentPage" + index;
			this.page.IsVisible = true;
			List<Canvas> slots = this.page.FindControls<Canvas>("CanvasTrack").ToList();
			for (int i = 0; i < slots.Count; i++)
			{
				if (i < tracks.Count)
				{
					this.cards.Add(new TrackCard(owner, slots[i], tracks[i], selectedCallback));
				}
				else
				{
					slots[i].Destroy();
				}
			}
		}

		/// <summary>
		/// The page's canvas.
		/// </summary>
		public Control PageControl()
		{
			return this.page;
		}

		/// <summary>
		/// The cards of the page, in slot order.
		/// </summary>
		public List<TrackCard> Cards()
		{
			return this.cards;
		}

		/// <summary>
		/// Makes the page the index-th one: it is placed that many page widths to the right of the
		/// first.
		/// </summary>
		public void SetIndex(int index)
		{
			if (this.page.Parent != null)
			{
				this.page.SetX(this.page.Parent.Bounds.x + (index * this.page.Bounds.width));
			}
		}

		/// <summary>
		/// Refreshes the cards.
		/// </summary>
		public void Refresh()
		{
			foreach (TrackCard card in this.cards)
			{
				card.Refresh();
			}
		}
	}
}
