/*
 * A paged horizontal carousel of instruction slides, with one dot per page, an "n/N" counter and
 * help text for each page. While the user drags, the page index follows the page nearest the
 * scroll position. When the drag ends, a move of more than a quarter page from the start steps one
 * page. When not dragging, Update eases the scroll toward the current page with SmoothDamp. A
 * click on a dot jumps to its page. The page count is the number of ScrollContent children at
 * Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
    public class InstructionsCarousel : MonoBehaviour, IThemeElement {
		public GameObject DotPrefab;
		public TMPro.TMP_Text PageNumberText;
		public TMPro.TMP_Text HelpText;
		public DragEventScrollRect ScrollRect;
		public Transform ScrollContent;
		public Transform DotsContainer;

		private int CurrentPageIndex ;
		private int PageCount ;

		private List<ScrollDot> dots;

		/// <summary>
		/// These three fields record a snapshot at drag start, which OnScrollRectEndDrag compares
		/// against.
		/// </summary>
		private bool scrollIsDragging;
		private int pageOnBeginDrag;
		private float scrollOnBeginDrag;

		/// <summary>
		/// The page seen last frame, so UpdatePageDisplay runs only when the page changes.
		/// </summary>
		private int prevPage = 0;
		/// <summary>
		/// Holds SmoothDamp's velocity when not dragging and the scroll change per frame while
		/// dragging, so easing resumes from the drag's last movement.
		/// </summary>
		private float scrollVel = 0.0f;
		private float prevScroll;
		private bool lastScrollWasRight;

		void Start() {
			Theme.RegisterThemeElement(this);

			PageNumberText.color = Theme.LightGrayColor;
			HelpText.color = Theme.LightGrayColor;

			PageCount = ScrollContent.childCount;

			// remove any dots from Editor mode
			for (int i = DotsContainer.childCount - 1; i >= 0; i--) {
				Destroy(DotsContainer.GetChild(i).gameObject);
			}
			dots = new List<ScrollDot>(PageCount);
			for (int i = 0; i < PageCount; i++) {
				var dot = Instantiate(DotPrefab, DotsContainer).GetComponent<ScrollDot>();
				dot.Index = i;
				dot.OnClick = OnDotClick;
				dots.Add(dot);
			}

			// No elasticity or inertia, so after release only Update's SmoothDamp moves the
			// content.
			ScrollRect.elasticity = 0;
			ScrollRect.inertia = false;
			ScrollRect.OnEndDragEvent = OnScrollRectEndDrag;
			ScrollRect.OnBeginDragEvent = OnScrollRectBeginDrag;

			CurrentPageIndex = 0;
			ScrollRect.normalizedPosition = Vector2.zero;

			UpdatePageDisplay();
		}

		void OnDestroy() {
			Theme.UnRegisterThemeElement(this);
		}

		private void OnDotClick(int index) {
			CurrentPageIndex = index;
			UpdatePageDisplay();
		}

		void UpdatePageDisplay() {
			// Shows one-based numbers; index 2 of 7 pages shows "3/7".
			PageNumberText.text = (CurrentPageIndex + 1).ToString() + '/' + PageCount;
			HelpText.text = GetHelpText(CurrentPageIndex + 1);

			for (int i = 0; i < dots.Count; i ++) {
				dots[i].IsOn = (i == CurrentPageIndex);
			}
		}

		private string GetHelpText(int pageNumber) {
			switch(pageNumber) {
				case 1:
					return "Move around by dragging and dropping new cells.";
				case 2:
					return "Drag over an existing link to change it's direction";
				case 3:
					return "Grow larger by leeching mass from either food or other fungi.";
				case 4:
					return "Once you reach a certain mass, you can upgrade your reach.";
				case 5:
					return "Transport mass fast by using the burst button or right mouse click on the cell core.";
				case 6:
					return "Use block to protect yourself.";
				case 7:
					return "Grab and transport powerups to a cell by moving them along your links. Use the powerup by dragging the powerup from the cell.";
				default:
					return string.Empty;
			}
		}

		public void OnScrollRectBeginDrag() {
			scrollIsDragging = true;
			pageOnBeginDrag = CurrentPageIndex;

			scrollOnBeginDrag = ScrollRect.horizontalNormalizedPosition;
		}

		public void OnScrollRectEndDrag() {
			scrollIsDragging = false;

			
			if (CurrentPageIndex != pageOnBeginDrag) { // if we already decided what page we're going to, don't change anything
				return;
			}

			var normPageDiff = ScrollRect.horizontalNormalizedPosition - scrollOnBeginDrag;
			// A quarter page of scroll; pages lie 1/(PageCount-1) apart. With 5 pages the threshold
			// is 0.25 * 0.25 = 0.0625.
			if (normPageDiff > 0.25f * (1f/(PageCount-1))) { // if dragged more than 1/4 of a single page right
				CurrentPageIndex = Mathf.Clamp(CurrentPageIndex + 1, 0, PageCount - 1);
			} else if (normPageDiff < -0.25f * (1f/(PageCount-1))) { // if dragged more than 1/4 of a single page left
				CurrentPageIndex = Mathf.Clamp(CurrentPageIndex - 1, 0, PageCount - 1);
			}
		}

		void Update() {
			if (!scrollIsDragging) {
				// apply handling
				float targetHorizontalNormalizedPosition = (float)CurrentPageIndex / (PageCount - 1);
				ScrollRect.horizontalNormalizedPosition = Mathf.SmoothDamp(ScrollRect.horizontalNormalizedPosition, targetHorizontalNormalizedPosition, ref scrollVel, 0.15f);
			} else {
				scrollVel = ScrollRect.horizontalNormalizedPosition - prevScroll;
				lastScrollWasRight = (scrollVel < 0);
				// Rounds to the nearest page; position 0.6 with 5 pages gives round(2.4) = 2. A
				// drag past halfway therefore already changes the page, and OnScrollRectEndDrag
				// returns early.
				CurrentPageIndex = Mathf.RoundToInt(ScrollRect.horizontalNormalizedPosition * (PageCount-1));
			}

			// Recorded every frame so the next dragging frame can take the scroll change.
			prevScroll = ScrollRect.horizontalNormalizedPosition;

			if (CurrentPageIndex != prevPage) {
				UpdatePageDisplay();
			}
			prevPage = CurrentPageIndex;
		}

		public void OnColorUpdate() {
			PageNumberText.color = Theme.LightGrayColor;
			HelpText.color = Theme.LightGrayColor;
		}
	}
}
