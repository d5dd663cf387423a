/*
 * Builds swipeable pages of track cards from the current edition's tracks for the configured game
 * type, then serves lookups over those pages. Each page's capacity is the number of controls with
 * id "CanvasTrack" in the "CanvasPage" template, and the tracks are cut into consecutive chunks of
 * that size in their listed order. Every page is added to the "CanvasSwipeContent" canvas and
 * shares the owner state, the template canvas and the selection callback. The constructor builds
 * the pages at once, so the owner's RootControl must already hold the layout when the catalog is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Appearance;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Appearance
{
	public class TrackCatalog
	{
		/// <summary>
		/// Pages are built here, so the owner's RootControl is read at construction time and must
		/// already contain both canvases.
		/// </summary>
		public TrackCatalog(State owner, Action<TrackCard> selectedCallback)
		{
			this.SelectedCallback = selectedCallback;
			this.OwnerState = owner;
			this.MenuRoot = owner.RootControl;
			this.BuildPages();
		}

		/// <summary>
		/// Holds the pages in display order; page i holds the i-th chunk of tracks.
		/// </summary>
		protected System.Collections.Generic.List<TrackPage> Pages;

		protected State OwnerState;

		protected Action<TrackCard> SelectedCallback;

		private bool active;

		protected Control MenuRoot;

		protected Canvas SwipeContent;

		protected Canvas PageCanvas;

		public bool IsActive()
		{
			return this.active;
		}

		public int PageCount()
		{
			return this.Pages.Count;
		}

		/// <summary>
		/// This is the single point where pages are made, so a subclass can supply its own page
		/// type. Every page receives the same template canvas and callback.
		/// </summary>
		protected virtual TrackPage CreatePage(int index, System.Collections.Generic.List<XmlAppTrack> tracks)
		{
			return new TrackPage(this.OwnerState, this.PageCanvas, index, tracks, this.SelectedCallback);
		}

		/// <summary>
		/// Fills Pages and SwipeContent. It does not clear SwipeContent first.
		/// </summary>
		public void BuildPages()
		{
			this.SwipeContent = this.MenuRoot.GetControlById<Canvas>("CanvasSwipeContent");
			Canvas canvas = this.MenuRoot.GetControlById<Canvas>("CanvasPage");
			// A missing canvas is only logged; the method then carries on.
			if (this.SwipeContent == null || canvas == null)
			{
				AppGlobals.LogErrorCategory(LogCat.MENU, "TrackCatalog: necessary CanvasSwipeContent or CanvasPage not found", null);
			}
			XmlGameEdition edition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
			XmlGameUserConfig config = State.FetchOrCreate<UserConfigManager>().Config as XmlGameUserConfig;
			this.PageCanvas = canvas;
			this.Pages = new System.Collections.Generic.List<TrackPage>();
			// The working copy is consumed from the front as pages are cut, which keeps the
			// edition's track order across pages.
			System.Collections.Generic.List<XmlAppTrack> tracks = edition.GetTracksByGameType(config.GameType).ToList<XmlAppTrack>();
			// The number of "CanvasTrack" slots in the template sets how many tracks one page
			// holds.
			System.Collections.Generic.List<Canvas> trackSlots = this.PageCanvas.FindControls<Canvas>("CanvasTrack").ToList<Canvas>();
			int slotsPerPage = trackSlots.Count;
			// Example: 10 tracks and 4 slots give CeilToInt(2.5) = 3 pages, holding 4, 4 and 2
			// tracks.
			int pageCount = Mathf.CeilToInt((float)tracks.Count / slotsPerPage);
			for (int i = 0; i < pageCount; i++)
			{
				// Only the last page can receive fewer tracks than there are slots.
				int tracksOnPage = Math.Min(slotsPerPage, tracks.Count);
				System.Collections.Generic.List<XmlAppTrack> pageTracks = tracks.GetRange(0, tracksOnPage);
				TrackPage page = this.CreatePage(i, pageTracks);
				// Removing the handed-out tracks makes the next iteration start at the following
				// chunk.
				tracks.RemoveRange(0, tracksOnPage);
				this.SwipeContent.Add(page.PageControl());
				this.Pages.Add(page);
			}
		}

		public TrackPage PageOf(TrackCard card)
		{
			return this.FindPageByTrack(card.TrackName());
		}

		/// <summary>
		/// An index at or past the end returns null instead of throwing.
		/// </summary>
		public TrackPage GetPage(int index)
		{
			if (index < this.Pages.Count)
			{
				return this.Pages[index];
			}
			return null;
		}

		public TrackPage FindPageByTrack(string trackName)
		{
			// Returns the first page with a card whose TrackName equals trackName
			// (case-sensitive), or null when no page has one.
			return this.Pages.Find((TrackPage page) => page.Cards().Find((TrackCard card) => card.TrackName().Equals(trackName)) != null);
		}

		/// <summary>
		/// Expects at least one page; with none, the indexer throws.
		/// </summary>
		public TrackPage FirstPage()
		{
			return this.Pages[0];
		}

		/// <summary>
		/// Returns null when there are no pages.
		/// </summary>
		public TrackCard FirstCard()
		{
			if (this.Pages.Count > 0)
			{
				return this.Pages[0].Cards()[0];
			}
			return null;
		}

		public System.Collections.Generic.List<TrackCard> GetAllCards()
		{
			System.Collections.Generic.List<TrackCard> list = new System.Collections.Generic.List<TrackCard>();
			foreach (TrackPage page in this.Pages)
			{
				list.AddRange(page.Cards());
			}
			return list;
		}

		/// <summary>
		/// Resets each page's index to its current position in Pages.
		/// </summary>
		public void UpdatePageIndices()
		{
			if (this.Pages.Count == 0)
			{
				return;
			}
			for (int i = 0; i < this.Pages.Count; i++)
			{
				this.Pages[i].SetIndex(i);
			}
		}

		/// <summary>
		/// Does nothing unless the catalog is active.
		/// </summary>
		public virtual void Refresh()
		{
			if (!this.active)
			{
				return;
			}
			for (int i = 0; i < this.Pages.Count; i++)
			{
				this.Pages[i].Refresh();
			}
		}

		/// <summary>
		/// Unlike Refresh, this refreshes every card whether or not the catalog is active.
		/// </summary>
		public void RefreshCards()
		{
			foreach (TrackCard card in this.Pages.SelectMany((TrackPage page) => page.Cards()))
			{
				card.Refresh();
			}
		}
	}
}
