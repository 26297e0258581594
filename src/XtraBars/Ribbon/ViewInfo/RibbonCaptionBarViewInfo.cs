/*
 * Lays out the ribbon caption bar's items. Ordinary items are packed from the right into
 * RightArea. When the ribbon can show search in the caption, a search edit item is appended and
 * centred in the caption between the title text and the right-side areas.
 * CalcCaptionSearchItemBounds sets ViewInfo.SearchCollapsed and GetItemAlignment reads it, so
 * search bounds must be calculated before the search item's alignment is trusted. After base
 * layout, each placed right-aligned item is passed through BarUtilites.ConvertBoundsToRTL against
 * RightArea.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon.Drawing;
using DevExpress.XtraBars.Ribbon.Handler;
using DevExpress.XtraBars.Ribbon.Internal;
using DevExpress.Accessibility;
using System.Collections;
using DevExpress.XtraBars.Utils;
using DevExpress.Skins;
using System.Windows.Forms;
namespace DevExpress.XtraBars.Ribbon.ViewInfo {
	public class RibbonCaptionBarViewInfo : RibbonToolbarViewInfoBase {
		public RibbonCaptionBarViewInfo(RibbonViewInfo viewInfo)
			: base(viewInfo) {
		}
		public override bool CanShowToolbar { get { return Ribbon.CanShowCaptionBar; } }
		protected override RibbonToolbarBase ToolbarBase { get { return Ribbon.CaptionBar; } }
		protected override RibbonToolbarPainterBase CreatePainter() {
			return new RibbonToolbarPainterBase();
		}
		protected override BarItemLinkAlignment GetDefaultItemAlignment(RibbonItemViewInfo item) {
			// The search item's default alignment is Default, which CalcItemBounds takes to mean
			// the bounds from the position event are used as they are.
			if(item is RibbonSearchEditItemViewInfo)
				return BarItemLinkAlignment.Default;
			return BarItemLinkAlignment.Right;
		}
		public Rectangle CenterArea { get { return SearchItem?.Bounds ?? Rectangle.Empty; } }
		public RibbonSearchEditItemViewInfo SearchItem { get { return Items.FirstOrDefault(item => item is RibbonSearchEditItemViewInfo) as RibbonSearchEditItemViewInfo; } }
		protected internal override void CreateItemsViewInfo() {
			base.CreateItemsViewInfo();
			if(ViewInfo.CanShowSearchInCaption) {
				RibbonItemViewInfo item = ViewInfo.CreateItemViewInfo(Ribbon.SearchEditItemLink);
				item.Owner = this;
				this.Items.Add(item);
			}
		}
		protected internal override bool CheckItemAlignment(RibbonItemViewInfo item) {
			if(item is RibbonSearchEditItemViewInfo)
				return ViewInfo.SearchCollapsed;
			return base.CheckItemAlignment(item);
		}
		protected internal override BarItemLinkAlignment GetItemAlignment(RibbonItemViewInfo item) {
			// A collapsed search item is treated as right-aligned, so it is packed and mirrored
			// with the other right-side items.
			if(item is RibbonSearchEditItemViewInfo && ViewInfo.SearchCollapsed)
				return BarItemLinkAlignment.Right;
			return base.GetItemAlignment(item);
		}
		protected internal override void UpdateItemsLayout(Rectangle contentRect, int beginIndex, int count) {
			base.UpdateItemsLayout(contentRect, beginIndex, count);
			for(int i = 0; i < Items.Count; i++) {
				RibbonItemViewInfo item = Items[i];
				// Empty bounds mark items that CalcItemBounds hid, so they are skipped.
				if(!item.Bounds.IsEmpty && GetItemAlignment(item) == BarItemLinkAlignment.Right) {
					item.Bounds = BarUtilites.ConvertBoundsToRTL(item.Bounds, RightArea);
				}
			}
		}
		protected override Rectangle CalcItemBounds(Rectangle contentRect, RibbonItemViewInfo item, ref int left, ref int right, Size size) {
			RibbonSearchEditItemViewInfo searchItem = item as RibbonSearchEditItemViewInfo;
			if(searchItem != null) {
				var args = new RibbonCustomSearchItemPositionArgs();
				// This call sets ViewInfo.SearchCollapsed, which the alignment check below reads.
				// CustomSearchItemPosition handlers get the proposed bounds and the widest free
				// caption span, and they may replace SearchItemBounds.
				args.SearchItemBounds = CalcCaptionSearchItemBounds(size);
				args.Bounds = CalcCaptionEmptySpace(Bounds, CaptionRects.ToArray());
				args.IsCollapsed = ViewInfo.SearchCollapsed;
				args.IsActive = ViewInfo.SearchActive;
				Ribbon.RaiseCustomSearchItemPosition(args);
				size = args.SearchItemBounds.Size;
				if(GetItemAlignment(item) == BarItemLinkAlignment.Default)
					return args.SearchItemBounds;
			}
			int top = contentRect.Top + (contentRect.Height - size.Height) / 2;
			int x = 0;
			if(GetItemAlignment(item) == BarItemLinkAlignment.Right) {
				// If page categories are shown in the caption and the item's left edge would land
				// on one, the item is hidden with empty bounds, but only while RightArea is at
				// least the toolbar's minimum width.
				if(ViewInfo.CanShowCategoryInCaption && (ViewInfo.Caption.PageCategoriesContains(new Point(right - size.Width, 0)))) {
					if(RightArea.Width >= ToolbarBase.MinWidth)
						return Rectangle.Empty;
				}
				right = right - size.Width;
				x = right;
			}
			else {
				x = left;
				left = left + size.Width;
			}
			return new Rectangle(new Point(x, top), size);
		}
		protected virtual Rectangle CalcCaptionSearchItemBounds(Size size) {
			var result = CalcCaptionNormalSearchItemBounds(size);
			var minWidth = ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(ViewInfo.SearchMinWidth);
			// The search collapses when the normal box is narrower than the DPI-scaled minimum
			// width, and it is then recomputed in collapsed form.
			ViewInfo.SearchCollapsed = result.Width < minWidth;
			if(ViewInfo.SearchCollapsed)
				result = CalcCaptionCollapsedSearchItemBounds(size, ViewInfo.SearchActive);
			return result;
		}
		internal Rectangle CalcCaptionNormalSearchItemBounds(Size size) {
			var captionViewInfo = ViewInfo.Caption;
			var maxWidth = ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(ViewInfo.SearchMaxWidth);
			// The width is the smaller of the scaled maximum and 30% of the caption width. For
			// example, a 1000 px caption with a 400 maximum gives 300, centred at 350..650.
			size = new Size(Math.Min(maxWidth, (int)(captionViewInfo.Bounds.Width * 0.3f)), size.Height);
			var rect = RectangleHelper.GetCenterBounds(Rectangle.FromLTRB(captionViewInfo.Bounds.Left, captionViewInfo.ClientBounds.Top, captionViewInfo.Bounds.Right, captionViewInfo.ClientBounds.Bottom), size);
			using(new ForcedToolbarCalculationFlags(Ribbon.ViewInfo, RibbonToolbarCalculationFlags.WithoutRTL)) {
				var contentRight = captionViewInfo.CalcTextBoundsInternal().Right;
				// This value is an x limit, not a width. Worked example: 1000-100-150 = 750, so
				// diff = 650-750 = -100 and there is no left shift. If the title text ends at 500,
				// indent is 150, X moves to 500, and the width shrinks by max(0, -100+150) = 50 to
				// 250, ending at 750.
				var rightAreaWidth = captionViewInfo.Bounds.Right - captionViewInfo.GetCaptionBarRightArea().Width - captionViewInfo.GetCaptionButtonsArea().Width;
				var diff = rect.Right - rightAreaWidth;
				if(diff > 0)
					rect.X -= diff;
				var indent = Math.Max(0, contentRight - rect.Left);
				rect.X += indent;
				if(diff > 0)
					rect.Width -= indent;
				else
					rect.Width -= Math.Max(0, diff + indent);
			}
			return ViewInfo.IsRightToLeft
				? BarUtilites.ConvertBoundsToRTL(rect, captionViewInfo.Bounds)
				: rect;
		}
		internal Rectangle CalcCaptionCollapsedSearchItemBounds(Size size, bool forceMinWidth) {
			var result = RectangleHelper.GetCenterBounds(ViewInfo.Caption.Bounds, size);
			result.X = RightArea.Left;
			if(forceMinWidth) {
				// An active search box grows leftward from RightArea.Left by up to the scaled
				// minimum width, limited by X minus Y, with an extra adjustment when it would
				// start before the form icon.
				int searchWidth = Math.Min(result.X - result.Y, ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(ViewInfo.SearchMinWidth));
				result.X -= searchWidth;
				int iconCorrection = 0;
				if(result.Left < ViewInfo.Caption.IconBounds.Right)
					iconCorrection -= result.X - result.Y;
				result.X -= iconCorrection;
				result.Width = searchWidth + iconCorrection;
			}
			else {
				Skin skin = RibbonSkins.GetSkin(Provider);
				// The margin falls back from the collapsed-search skin element to the bar button
				// element, then to zero. The box ends up one width plus that right margin to the
				// left of RightArea.Left.
				Padding buttonPadding = (skin[RibbonSkins.SkinRibbonCaptionSearchEditCollapsed] ?? BarSkins.GetSkin(Provider)[RibbonSkins.SkinButton])?.Properties.GetPadding("Margin", SkinPaddingEdges.Empty).ToPadding() ?? Padding.Empty;
				result.X -= result.Width + buttonPadding.Right;
			}
			return result;
		}
		protected virtual Rectangle CalcCaptionEmptySpace(Rectangle ownerRect, Rectangle[] rects) {
			// Each column counts the occupied caption rectangles over it. The result is the widest
			// uncovered run (the first one on ties) at the owner's height, or the whole owner
			// rectangle if no run is free. Columns are indexed by absolute x.
			var zBuffer = BarUtilites.CreateZBuffer(ownerRect);
			foreach(var captionRect in rects) {
				if(captionRect.IsEmpty || !ownerRect.IntersectsWith(captionRect))
					continue;
				int x1 = Math.Max(ownerRect.Left, captionRect.Left);
				int x2 = Math.Min(ownerRect.Right, captionRect.Right);
				for(int x = x1; x < x2; x++) {
					if(x < zBuffer[1].Length) zBuffer[1][x]++;
				}
			}
			List<Rectangle> emptyAreas = BarUtilites.GetEmptyAreas(zBuffer, ownerRect.Width);
			if(emptyAreas.Count == 0) return ownerRect;
			var maxWidth = emptyAreas.Max(max => max.Width);
			var firstMaxArea = emptyAreas.Where(x => x.Width == maxWidth).First();
			return new Rectangle(firstMaxArea.X, ownerRect.Y, firstMaxArea.Width, ownerRect.Height);
		}
		protected virtual int EditorIndent { get { return new SkinElementInfo(RibbonSkins.GetSkin(ViewInfo.Provider)[RibbonSkins.SkinButton]).Element.ContentMargins.Left; } }
		/// <summary>
		/// These rectangles are re-evaluated on each enumeration, so they reflect current bounds.
		/// </summary>
		protected virtual IEnumerable<Rectangle> CaptionRects {
			get {
				yield return ViewInfo.ApplicationButton.Bounds;
				yield return ViewInfo.Caption.GetFormIconArea();
				yield return ViewInfo.Caption.GetCaptionToolbarArea();
				yield return ViewInfo.Caption.GetCaptionButtonsArea();
				yield return ViewInfo.Caption.GetCaptionBarLeftArea();
				yield return ViewInfo.Caption.GetCaptionBarRightArea();
			}
		}
		public override int VisibleButtonCount {
			get {
				return Items.Count(x => !x.Bounds.IsEmpty);
			}
		}
		protected internal override SkinElementInfo GetToolbarInfo() {
			return null;
		}
		protected override NavigationObjectRibbonToolbarItemBase CreateNavigationObjectItem(RibbonItemViewInfo item) {
			return new NavigationObjectRibbonCapionItem(this.Ribbon, item);
		}
	}
}
