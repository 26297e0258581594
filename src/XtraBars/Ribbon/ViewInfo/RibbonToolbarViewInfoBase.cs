using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars.Ribbon.Handler;
using DevExpress.XtraBars.Ribbon.ViewInfo;

namespace DevExpress.XtraBars.Ribbon.Drawing {
	public class RibbonToolbarInfoArgs : ObjectInfoArgs {
		public RibbonToolbarInfoArgs(RibbonToolbarViewInfoBase viewInfo) : this(viewInfo, null) { }
		public RibbonToolbarInfoArgs(RibbonToolbarViewInfoBase viewInfo, GraphicsCache cache) : this(viewInfo, cache, viewInfo.Bounds, ObjectState.Normal) { }
		public RibbonToolbarInfoArgs(RibbonToolbarViewInfoBase viewInfo, GraphicsCache cache, Rectangle bounds, ObjectState state) {
			BaseViewInfo = viewInfo;
			Cache = cache;
			Bounds = bounds;
			State = state;
		}
		public RibbonToolbarViewInfoBase BaseViewInfo { get; private set; }
	}
	/// <summary>
	/// Paints a toolbar: its skin element, then each item that got bounds.
	/// </summary>
	public class RibbonToolbarPainterBase : ObjectPainter {
		public override void DrawObject(ObjectInfoArgs e) {
			RibbonToolbarViewInfoBase viewInfo = ((RibbonToolbarInfoArgs)e).BaseViewInfo;
			SkinElementInfo border = viewInfo.GetToolbarInfo();
			if(border != null)
				DrawBackgroundCore(e, border);
			foreach(RibbonItemViewInfo item in viewInfo.Items.Where(item => !item.Bounds.IsEmpty))
				item.Draw(e.Cache);
		}
		protected virtual void DrawBackgroundCore(ObjectInfoArgs e, SkinElementInfo border) {
			border.Cache = e.Cache;
			SkinElementPainter.Default.DrawObject(border);
		}
	}
}
namespace DevExpress.XtraBars.Ribbon.ViewInfo {
	using DevExpress.XtraBars.Ribbon.Drawing;
	/// <summary>
	/// Lays out one toolbar's items: Left-aligned ones from the left, Right-aligned ones from the
	/// right; an item that does not fit between the two gets empty bounds.
	/// </summary>
	public abstract class RibbonToolbarViewInfoBase {
		protected RibbonToolbarViewInfoBase(RibbonViewInfo viewInfo) {
			ViewInfo = viewInfo;
		}
		public RibbonViewInfo ViewInfo { get; private set; }
		public RibbonControl Ribbon { get { return ViewInfo.Ribbon; } }
		public UserLookAndFeel Provider { get { return ViewInfo.Provider; } }
		public GraphicsInfo GInfo { get; } = new GraphicsInfo();
		public Rectangle Bounds { get; private set; }
		public List<RibbonItemViewInfo> Items { get; } = new List<RibbonItemViewInfo>();
		public Rectangle LeftArea { get; private set; }
		public Rectangle RightArea { get; private set; }
		public virtual bool CanShowToolbar { get { return true; } }
		protected abstract RibbonToolbarBase ToolbarBase { get; }
		public virtual int VisibleButtonCount { get { return Items.Count; } }
		protected virtual bool IsSingleToolbar { get { return true; } }
		protected virtual bool IsFirstBelowToolbar { get { return false; } }
		protected virtual bool IsLastBelowToolbar { get { return false; } }
		public Rectangle ItemsBounds {
			get {
				SkinElementInfo info = GetToolbarInfo();
				if(info == null)
					return Bounds;
				SkinPaddingEdges margins = info.Element.ContentMargins;
				return Rectangle.FromLTRB(Bounds.Left + margins.Left, Bounds.Top + margins.Top, Bounds.Right - margins.Right, Bounds.Bottom - margins.Bottom);
			}
		}
		public ObjectPainter Painter { get { return CreatePainter(); } }
		protected abstract RibbonToolbarPainterBase CreatePainter();
		/// <summary>
		/// The toolbar's skin element, its frame chosen by where the bar stands among the bars.
		/// </summary>
		protected internal virtual SkinElementInfo GetToolbarInfo() {
			int frame = IsSingleToolbar ? 0 : IsFirstBelowToolbar ? 1 : IsLastBelowToolbar ? 3 : 2;
			return new SkinElementInfo(RibbonSkins.GetSkin(Provider)[RibbonSkins.SkinQuickToolbarBelowBackground], Bounds) { ImageIndex = frame };
		}
		public virtual int CalcMinHeight(SkinElementInfo info) {
			return Items.Count == 0 ? 0 : Items.Max(item => item.Bounds.Height);
		}
		public virtual void CalcViewInfo(Rectangle bounds) {
			Bounds = bounds;
			Items.Clear();
			CreateItemsViewInfo();
			UpdateItemsLayout(ItemsBounds, 0, Items.Count);
		}
		protected internal virtual void CreateItemsViewInfo() {
			foreach(BarItemLink link in ToolbarBase.ItemLinks)
				AddPrivateItem(link);
		}
		protected virtual void AddPrivateItem(BarItemLink link) {
			RibbonItemViewInfo item = ViewInfo.CreateItemViewInfo(link);
			item.Owner = this;
			Items.Add(item);
		}
		protected virtual BarItemLinkAlignment GetDefaultItemAlignment(RibbonItemViewInfo item) {
			return BarItemLinkAlignment.Left;
		}
		protected internal virtual BarItemLinkAlignment GetItemAlignment(RibbonItemViewInfo item) {
			return item.Link.Alignment != BarItemLinkAlignment.Default ? item.Link.Alignment : GetDefaultItemAlignment(item);
		}
		/// <summary>
		/// Whether the item's alignment is honoured: such an item is dropped when it does not fit.
		/// </summary>
		protected internal virtual bool CheckItemAlignment(RibbonItemViewInfo item) {
			return true;
		}
		protected internal virtual void UpdateItemsLayout(Rectangle contentRect, int beginIndex, int count) {
			int left = contentRect.Left, right = contentRect.Right;
			RightArea = Rectangle.FromLTRB(right, contentRect.Top, right, contentRect.Bottom);
			for(int i = beginIndex; i < beginIndex + count; i++) {
				RibbonItemViewInfo item = Items[i];
				int oldLeft = left, oldRight = right;
				Rectangle bounds = CalcItemBounds(contentRect, item, ref left, ref right, item.CalcBestSize());
				if(CheckItemAlignment(item) && left > right) {
					bounds = Rectangle.Empty;
					left = oldLeft;
					right = oldRight;
				}
				item.Bounds = bounds;
				LeftArea = Rectangle.FromLTRB(contentRect.Left, contentRect.Top, left, contentRect.Bottom);
				RightArea = Rectangle.FromLTRB(right, contentRect.Top, contentRect.Right, contentRect.Bottom);
			}
		}
		protected virtual Rectangle CalcItemBounds(Rectangle contentRect, RibbonItemViewInfo item, ref int left, ref int right, Size size) {
			int top = contentRect.Top + (contentRect.Height - size.Height) / 2;
			if(GetItemAlignment(item) == BarItemLinkAlignment.Right) {
				right -= size.Width;
				return new Rectangle(right, top, size.Width, size.Height);
			}
			left += size.Width;
			return new Rectangle(left - size.Width, top, size.Width, size.Height);
		}
		protected virtual NavigationObjectRibbonToolbarItemBase CreateNavigationObjectItem(RibbonItemViewInfo item) {
			return null;
		}
		internal IEnumerable<NavigationObjectRibbonToolbarItemBase> GetNavigationObjects() {
			return Items.Where(item => !item.Bounds.IsEmpty).Select(CreateNavigationObjectItem).Where(item => item != null);
		}
		public void Draw(GraphicsCache cache) {
			Painter.DrawObject(new RibbonToolbarInfoArgs(this, cache));
		}
	}
}
