using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars.Ribbon.Internal;
using DevExpress.XtraBars.Utils;

namespace DevExpress.XtraBars.Ribbon.ViewInfo {
	/// <summary>
	/// The ribbon's layout: the caption row with its caption bar, then one row per message bar.
	/// </summary>
	public class RibbonViewInfo {
		public RibbonViewInfo(RibbonControl ribbon) {
			Ribbon = ribbon;
			Caption = new RibbonCaptionViewInfo(this);
			CaptionBar = new RibbonCaptionBarViewInfo(this);
		}
		public RibbonControl Ribbon { get; private set; }
		public RibbonCaptionViewInfo Caption { get; private set; }
		public RibbonCaptionBarViewInfo CaptionBar { get; private set; }
		public List<RibbonMessageBarViewInfo> Messages { get; } = new List<RibbonMessageBarViewInfo>();
		public Rectangle Bounds { get; private set; }
		public RibbonToolbarCalculationFlags CalculationFlags { get; set; }
		public bool IsRightToLeft { get { return Ribbon.RightToLeft == RightToLeft.Yes && (CalculationFlags & RibbonToolbarCalculationFlags.WithoutRTL) == 0; } }
		public UserLookAndFeel Provider { get { return Ribbon.GetActiveLookAndFeel(); } }
		public IScaleDpiProvider ScaleDpiProvider { get { return Ribbon; } }
		public GraphicsInfoArgs ApplicationButton { get; } = new GraphicsInfoArgs();
		public bool CanShowSearchInCaption { get { return Ribbon.ShowSearchItem; } }
		public bool SearchCollapsed { get; set; }
		public bool SearchActive { get; set; }
		public bool CanShowCategoryInCaption { get { return Ribbon.PageCategories.Count > 0; } }
		public virtual int SearchMinWidth { get { return 160; } }
		public virtual int SearchMaxWidth { get { return 400; } }
		public int ToolbarEditorHeight { get { return Ribbon.Font.Height + ScaleDpiProvider.ScaleDPI.ScaleHorizontal(8); } }
		public int DefaultIndentBetweenColumns { get { return 6; } }
		public RibbonQuickAccessToolbarLocation GetToolbarLocation() {
			return RibbonQuickAccessToolbarLocation.Above;
		}
		public RibbonItemViewInfo CreateItemViewInfo(BarItemLink link) {
			if(link is RibbonMessageBarButtonItemLink)
				return new RibbonMessageBarButtonItemViewInfo(this, link);
			if(link == Ribbon.SearchEditItemLink)
				return new RibbonSearchEditItemViewInfo(this, link);
			if(Ribbon.Messages.Any(bar => bar.TextItemLink == link))
				return new RibbonMessageBarTextItemViewInfo(this, link);
			if(link.Icon != null || Ribbon.Messages.Any(bar => bar.CaptionItemLink == link))
				return new RibbonItemViewInfo(this, link);
			return new RibbonButtonItemViewInfo(this, link);
		}
		/// <summary>
		/// A message bar is laid out once to fit its text, then again at the height that needs.
		/// </summary>
		public void CalcViewInfo(Rectangle bounds) {
			Caption.CalcViewInfo(new Rectangle(bounds.X, bounds.Y, bounds.Width, ToolbarEditorHeight + ScaleDpiProvider.ScaleDPI.ScaleHorizontal(10)));
			if(CaptionBar.CanShowToolbar) {
				CaptionBar.CalcViewInfo(Caption.Bounds);
				// The caption bar is laid out left to right; for a right-to-left ribbon its items
				// are mirrored, but for the search box, whose normal bounds come mirrored already.
				foreach(RibbonItemViewInfo item in CaptionBar.Items.Where(item => IsRightToLeft && !item.Bounds.IsEmpty && (SearchCollapsed || !(item is RibbonSearchEditItemViewInfo))))
					item.Bounds = BarUtilites.ConvertBoundsToRTL(item.Bounds, Caption.Bounds);
			}
			Messages.Clear();
			int top = Caption.Bounds.Bottom;
			foreach(RibbonMessageBar bar in Ribbon.Messages) {
				RibbonMessageBarViewInfo message = new RibbonMessageBarViewInfo(bar);
				Messages.Add(message);
				message.CalcViewInfo(new Rectangle(bounds.X, top, bounds.Width, 0));
				int height = message.CalcMinHeight(message.GetToolbarInfo());
				message.CalcViewInfo(new Rectangle(bounds.X, top, bounds.Width, height));
				top += height;
			}
			Bounds = Rectangle.FromLTRB(bounds.Left, bounds.Top, bounds.Right, top);
		}
		public IEnumerable<RibbonToolbarViewInfoBase> Toolbars {
			get { return (CaptionBar.CanShowToolbar ? new RibbonToolbarViewInfoBase[] { CaptionBar } : new RibbonToolbarViewInfoBase[0]).Concat(Messages); }
		}
		public void Draw(GraphicsCache cache) {
			Caption.Draw(cache);
			foreach(RibbonToolbarViewInfoBase toolbar in Toolbars)
				toolbar.Draw(cache);
		}
	}
	/// <summary>
	/// The caption row: the application button at its left, then the form icon's place, the
	/// title and the page category headers; mirrored for a right-to-left ribbon.
	/// </summary>
	public class RibbonCaptionViewInfo {
		readonly RibbonViewInfo viewInfo;
		Rectangle applicationButton, textBounds;
		List<Rectangle> categories = new List<Rectangle>();
		public RibbonCaptionViewInfo(RibbonViewInfo viewInfo) {
			this.viewInfo = viewInfo;
		}
		public Rectangle Bounds { get; private set; }
		public Rectangle ClientBounds { get { return Rectangle.Inflate(Bounds, 0, -viewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(3)); } }
		public Rectangle IconBounds { get { return Mirror(new Rectangle(applicationButton.Right, Bounds.Top, 0, Bounds.Height)); } }
		Rectangle Mirror(Rectangle rect) {
			return viewInfo.IsRightToLeft ? BarUtilites.ConvertBoundsToRTL(rect, Bounds) : rect;
		}
		public void CalcViewInfo(Rectangle bounds) {
			Bounds = bounds;
			applicationButton = new Rectangle(bounds.Left, bounds.Top, bounds.Height * 3 / 2, bounds.Height);
			viewInfo.ApplicationButton.Bounds = Mirror(applicationButton);
			Font font = viewInfo.Ribbon.Font;
			int indent = viewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(8);
			Size text = TextRenderer.MeasureText(viewInfo.Ribbon.Text, font);
			textBounds = new Rectangle(applicationButton.Right + indent, bounds.Top + (bounds.Height - text.Height) / 2, string.IsNullOrEmpty(viewInfo.Ribbon.Text) ? 0 : text.Width, text.Height);
			categories.Clear();
			int left = textBounds.Right + indent;
			foreach(string category in viewInfo.Ribbon.PageCategories) {
				int width = TextRenderer.MeasureText(category, font).Width + 2 * indent;
				categories.Add(new Rectangle(left, bounds.Top, width, bounds.Height));
				left += width;
			}
		}
		public Rectangle CalcTextBoundsInternal() {
			return Mirror(textBounds);
		}
		public Rectangle GetFormIconArea() {
			return IconBounds;
		}
		public Rectangle GetCaptionToolbarArea() {
			return Rectangle.Empty;
		}
		/// <summary>
		/// The host form draws its own caption buttons, so their area is empty at the right.
		/// </summary>
		public Rectangle GetCaptionButtonsArea() {
			return Mirror(Rectangle.FromLTRB(Bounds.Right, Bounds.Top, Bounds.Right, Bounds.Bottom));
		}
		public Rectangle GetCaptionBarLeftArea() {
			return viewInfo.CaptionBar.LeftArea;
		}
		public Rectangle GetCaptionBarRightArea() {
			return viewInfo.CaptionBar.RightArea;
		}
		/// <summary>
		/// Tests the headers as the caption bar lays out, left to right.
		/// </summary>
		public bool PageCategoriesContains(Point point) {
			return categories.Any(category => category.Contains(point));
		}
		public void Draw(GraphicsCache cache) {
			Color back = RibbonSkins.GetSkin(viewInfo.Provider)[RibbonSkins.SkinFormCaption].Color.GetBackColor();
			cache.FillRectangle(back, Bounds);
			cache.FillRectangle(ControlPaint.Dark(back), viewInfo.ApplicationButton.Bounds);
			TextRenderer.DrawText(cache.Graphics, "\u2261", viewInfo.Ribbon.Font, viewInfo.ApplicationButton.Bounds, Color.White);
			TextRenderer.DrawText(cache.Graphics, viewInfo.Ribbon.Text, viewInfo.Ribbon.Font, CalcTextBoundsInternal(), Color.White);
			for(int i = 0; i < categories.Count; i++) {
				cache.FillRectangle(ControlPaint.Light(back), Mirror(categories[i]));
				TextRenderer.DrawText(cache.Graphics, viewInfo.Ribbon.PageCategories[i], viewInfo.Ribbon.Font, Mirror(categories[i]), Color.White);
			}
		}
	}
	/// <summary>
	/// An item on a toolbar: its caption or icon.
	/// </summary>
	public class RibbonItemViewInfo {
		public RibbonItemViewInfo(RibbonViewInfo viewInfo, BarItemLink link) {
			ViewInfo = viewInfo;
			Link = link;
		}
		public RibbonViewInfo ViewInfo { get; private set; }
		public BarItemLink Link { get; private set; }
		public RibbonToolbarViewInfoBase Owner { get; set; }
		public Rectangle Bounds { get; set; }
		protected Font Font { get { return ViewInfo.Ribbon.Font; } }
		protected Color ForeColor { get { return Owner is RibbonCaptionBarViewInfo ? Color.White : ViewInfo.Ribbon.ForeColor; } }
		public virtual Size CalcBestSize() {
			int iconSize = ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(16);
			return Link.Icon != null ? new Size(iconSize, iconSize) : TextRenderer.MeasureText(Link.Item.Caption ?? string.Empty, Font);
		}
		public virtual void Draw(GraphicsCache cache) {
			if(Link.Icon != null)
				cache.Graphics.DrawIcon(Link.Icon, Bounds);
			else
				TextRenderer.DrawText(cache.Graphics, Link.Item.Caption, Font, Bounds, ForeColor, TextFormatFlags.VerticalCenter);
		}
	}
	/// <summary>
	/// A button: its caption inside the skin's button margins, on the button element.
	/// </summary>
	public class RibbonButtonItemViewInfo : RibbonItemViewInfo {
		public RibbonButtonItemViewInfo(RibbonViewInfo viewInfo, BarItemLink link) : base(viewInfo, link) { }
		SkinElement Element { get { return RibbonSkins.GetSkin(ViewInfo.Provider)[RibbonSkins.SkinButton]; } }
		public override Size CalcBestSize() {
			Size text = base.CalcBestSize();
			return SkinElementPainter.Default.CalcBoundsByClientRectangle(new SkinElementInfo(Element), new Rectangle(Point.Empty, text)).Size;
		}
		public override void Draw(GraphicsCache cache) {
			if(!(Owner is RibbonCaptionBarViewInfo))
				SkinElementPainter.Default.DrawObject(new SkinElementInfo(Element, Bounds) { Cache = cache });
			TextRenderer.DrawText(cache.Graphics, Link.Item.Caption, Font, Bounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}
	public class RibbonMessageBarButtonItemViewInfo : RibbonButtonItemViewInfo {
		public RibbonMessageBarButtonItemViewInfo(RibbonViewInfo viewInfo, BarItemLink link) : base(viewInfo, link) { }
	}
	/// <summary>
	/// A message's text, wrapped into the width it is given.
	/// </summary>
	public class RibbonMessageBarTextItemViewInfo : RibbonItemViewInfo {
		public RibbonMessageBarTextItemViewInfo(RibbonViewInfo viewInfo, BarItemLink link) : base(viewInfo, link) { }
		public Size CalcBestSize(int width) {
			Size size = TextRenderer.MeasureText(Link.Item.Caption, Font, new Size(Math.Max(1, width), int.MaxValue), TextFormatFlags.WordBreak);
			return new Size(Math.Max(0, width), size.Height);
		}
		public override void Draw(GraphicsCache cache) {
			TextRenderer.DrawText(cache.Graphics, Link.Item.Caption, Font, Bounds, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.VerticalCenter);
		}
	}
	/// <summary>
	/// The search box in the caption; collapsed and not active it is a square button.
	/// </summary>
	public class RibbonSearchEditItemViewInfo : RibbonItemViewInfo {
		public RibbonSearchEditItemViewInfo(RibbonViewInfo viewInfo, BarItemLink link) : base(viewInfo, link) { }
		public override Size CalcBestSize() {
			return new Size(ViewInfo.ToolbarEditorHeight, ViewInfo.ToolbarEditorHeight);
		}
		public override void Draw(GraphicsCache cache) {
			Rectangle glass = new Rectangle(Bounds.X + 4, Bounds.Y + 4, Bounds.Height / 2 - 2, Bounds.Height / 2 - 2);
			if(!ViewInfo.SearchCollapsed || ViewInfo.SearchActive) {
				cache.FillRectangle(ViewInfo.SearchActive ? Color.White : Color.FromArgb(230, 236, 245), Bounds);
				TextRenderer.DrawText(cache.Graphics, Link.Item.Caption, Font, Rectangle.FromLTRB(glass.Right + 6, Bounds.Top, Bounds.Right, Bounds.Bottom), Color.Gray, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
			Pen pen = ViewInfo.SearchCollapsed && !ViewInfo.SearchActive ? Pens.White : Pens.Gray;
			cache.Graphics.DrawEllipse(pen, glass);
			cache.Graphics.DrawLine(pen, glass.Right - 1, glass.Bottom - 1, glass.Right + 3, glass.Bottom + 3);
		}
	}
}
