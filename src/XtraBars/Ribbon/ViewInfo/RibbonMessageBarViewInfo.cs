/*
 * Builds and paints a ribbon message bar: icon, caption, text, buttons and close item, each added
 * only if its link can be visible, and all packed from the left. When a text item exists, layout
 * runs twice. The second pass gives the text the width the other items leave and sets NeedRecalc,
 * which stays set until the next CalcViewInfo. The tint comes from an explicit message colour or
 * from skin warning and error colours. The painter mixes it into a flat fill or uses it to
 * colorize the skin image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Accessibility;
using DevExpress.Skins;
using DevExpress.Utils.Controls;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars.Customization;
using DevExpress.XtraBars.Ribbon.Drawing;
using DevExpress.XtraBars.Ribbon.Handler;
using DevExpress.XtraBars.Ribbon.Internal;
using System.Drawing.Drawing2D;
using System.Linq;
namespace DevExpress.XtraBars.Ribbon.ViewInfo {
	public class RibbonMessageBarInfoArgs : RibbonToolbarInfoArgs {
		public RibbonMessageBarInfoArgs(RibbonMessageBarViewInfo viewInfo) : base(viewInfo) { }
		public RibbonMessageBarInfoArgs(RibbonMessageBarViewInfo viewInfo, GraphicsCache cache) : base(viewInfo, cache) { }
		public RibbonMessageBarInfoArgs(RibbonMessageBarViewInfo viewInfo, GraphicsCache cache, Rectangle bounds, ObjectState state) : base(viewInfo, cache, bounds, state) { }
		public new RibbonMessageBarViewInfo ViewInfo { get { return (RibbonMessageBarViewInfo)BaseViewInfo; } }
	}
	public class RibbonMessageBarPainter : RibbonToolbarPainterBase {
		protected override void DrawBackgroundCore(ObjectInfoArgs e, SkinElementInfo border) {
			// With no skin image the bar is a solid fill of the mixed colour; otherwise the skin
			// image is drawn tinted by GetColor.
			var messageBarViewInfo = (RibbonMessageBarViewInfo)((RibbonToolbarInfoArgs)e).BaseViewInfo;
			if(!messageBarViewInfo.HasBackgroundImage) {
				e.Cache.FillRectangle(messageBarViewInfo.GetBackgroundColor(), border.Bounds);
				return;
			}
			using(SkinElementCustomColorizer.CreateSkinElementColorizer(messageBarViewInfo.GetColor(), true, ContrastColorMode.Default, true))
				base.DrawBackgroundCore(e, border);
		}
	}
	public class RibbonMessageBarViewInfo : RibbonToolbarViewInfoBase {
		RibbonToolbarBase toolbar;
		/// <summary>
		/// The toolbar must be a RibbonMessageBar, because Toolbar casts to it.
		/// </summary>
		public RibbonMessageBarViewInfo(RibbonToolbarBase toolbar) 
		: base(toolbar.Ribbon.ViewInfo) {
			this.toolbar = toolbar;
		}
		protected override RibbonToolbarBase ToolbarBase { get { return Toolbar; } }
		protected override RibbonToolbarPainterBase CreatePainter() {
			return new RibbonMessageBarPainter();
		}
		public RibbonMessageBar Toolbar { get { return (RibbonMessageBar)toolbar; } }
		public override int VisibleButtonCount {
			get {
				return Items.Count;
			}
		}
		protected override BarItemLinkAlignment GetDefaultItemAlignment(RibbonItemViewInfo item) {
			return BarItemLinkAlignment.Left;
		}
		protected internal override void CreateItemsViewInfo() {
			base.CreateItemsViewInfo();
			AddPrivateItem(Toolbar.IconItemLink);
			AddPrivateItem(Toolbar.CaptionItemLink);
			AddPrivateItem(Toolbar.TextItemLink);
			foreach(RibbonMessageBarButtonItemLink link in Toolbar.ButtonLinks)
				AddPrivateItem(link);
			AddPrivateItem(Toolbar.CloseItemLink);
		}
		protected override void AddPrivateItem(BarItemLink link) {
			if(link.CanVisible)
				base.AddPrivateItem(link);
		}
		public bool HasBackgroundImage {
			get { return GetToolbarInfo().Element.HasImage; }
		}
		public Color GetBackgroundColor() {
			return Mix(GetToolbarInfo().Element.Color.GetBackColor(), GetColor());
		}
		public Color Mix(Color background, Color overlay) {
			// The overlay's alpha is the blend weight across all four channels. For example, A 51
			// gives blend 0.8, so background R 255 under overlay R 0 gives 204, and the alpha
			// becomes 255*0.8+51*0.2 = 214. Color.Empty has A 0 and leaves the background
			// unchanged.
			float blend = 1.0f - (overlay.A / 2.55f / 100.00f);
			return Color.FromArgb((int)(background.A * blend + overlay.A * (1.0f - blend)), 
				(int)(background.R * blend + overlay.R * (1.0f - blend)), 
				(int)(background.G * blend + overlay.G * (1.0f - blend)),
				(int)(background.B * blend + overlay.B * (1.0f - blend)));
		}
		public Color GetColor() {
			// An explicit message colour wins. Warning and error icons map to skin colours at the
			// skin opacity, and any other icon gives Color.Empty, meaning no tint.
			if(!Toolbar.Message.Color.IsEmpty)
				return Toolbar.Message.Color;
			if(IsWarning)
				return Color.FromArgb(MessageBarColorAlpha, MessageBarColorWarning);
			if(IsError)
				return Color.FromArgb(MessageBarColorAlpha, MessageBarColorDanger);
			return Color.Empty;
		}
		protected virtual Color MessageBarColorWarning {
			get {
				// The skin's quick toolbar below background element is read. A missing skin,
				// element or property, or a value of another type, falls back to the standard fill
				// colour; for the opacity the fallback is 255, fully opaque.
				Skin skin = RibbonSkins.GetSkin(Ribbon.GetActiveLookAndFeel());
				var element = skin?[RibbonSkins.SkinQuickToolbarBelowBackground];
				return (element?.Properties?["MessageBarWarningColor"] as Color?) ?? DevExpress.LookAndFeel.DXSkinColors.FillColors.Warning;
			}
		}
		protected virtual Color MessageBarColorDanger {
			get {
				Skin skin = RibbonSkins.GetSkin(Ribbon.GetActiveLookAndFeel());
				var element = skin?[RibbonSkins.SkinQuickToolbarBelowBackground];
				return (element?.Properties?["MessageBarDangerColor"] as Color?) ?? DevExpress.LookAndFeel.DXSkinColors.FillColors.Danger;
			}
		}
		protected virtual int MessageBarColorAlpha {
			get {
				Skin skin = RibbonSkins.GetSkin(Ribbon.GetActiveLookAndFeel());
				var element = skin?[RibbonSkins.SkinQuickToolbarBelowBackground];
				return (element?.Properties?["MessageBarOpacity"] as int?) ?? 255;
			}
		}
		public bool IsWarning {
			get {
				return Toolbar.Message.Icon == MessageBoxIcon.Warning;
			}
		}
		public bool IsError {
			get {
				return Toolbar.Message.Icon == MessageBoxIcon.Error;
			}
		}
		protected override bool IsSingleToolbar {
			get {
				// The bar is single only when it is the sole message and the quick access toolbar
				// is not below. When there are more messages, IsFirstBelowToolbar marks the first
				// one instead.
				return base.IsSingleToolbar && ViewInfo.GetToolbarLocation() != RibbonQuickAccessToolbarLocation.Below &&
					Ribbon.Messages.Count == 1;
			}
		}
		protected override bool IsLastBelowToolbar {
			get {
				return Equals(this, ViewInfo.Messages.LastOrDefault());
			}
		}
		protected override bool IsFirstBelowToolbar {
			get {
				return base.IsSingleToolbar && ViewInfo.GetToolbarLocation() != RibbonQuickAccessToolbarLocation.Below &&
					Ribbon.Messages.Count > 1 && ViewInfo.Messages.IndexOf(this) == 0;
			}
		}
		public override int CalcMinHeight(SkinElementInfo info) {
			// Graphics are released in finally. The tallest item or the toolbar editor height,
			// whichever is larger, is grown by the skin element's margins.
			GInfo.AddGraphics(null, ViewInfo.ScaleDpiProvider.ScaleDPI);
			int maxItemHeight = 0;
			if(Items.Count > 0)
				maxItemHeight = Items.Max(i => i.Bounds.Height);
			try {
				Rectangle actualBounds = ObjectPainter.CalcBoundsByClientRectangle(GInfo.Cache,
					SkinElementPainter.Default, info, new Rectangle(0,0,0, Math.Max(maxItemHeight, ViewInfo.ToolbarEditorHeight)));
				return actualBounds.Height;
			}
			finally {
				GInfo.ReleaseGraphics();
			}
		}
		protected internal override void UpdateItemsLayout(Rectangle contentRect, int beginIndex, int count) {
			// FitTextContent needs the widths from the first pass. The lookup below cannot be
			// null, because FitTextContent returns true only when a text item exists.
			UpdateItemsLayoutCore(contentRect, beginIndex, count, 0);
			if(FitTextContent()) {
				UpdateItemsLayoutCore(contentRect, beginIndex, count, Items.FirstOrDefault(item => item is RibbonMessageBarTextItemViewInfo).Bounds.Width);
				NeedRecalc = true;
			}
		}
		protected virtual void UpdateItemsLayoutCore(Rectangle contentRect, int beginIndex, int count, int width) {
			int left = contentRect.Left;
			int right = contentRect.Right;
			for(int i = beginIndex ; i < beginIndex + count ; i++ ) {
				RibbonItemViewInfo item = Items[i];
				Size size = Size.Empty;
				// A width of 0 means the first pass, or text that got no room, so the natural size
				// is used.
				if(item is RibbonMessageBarTextItemViewInfo textItem && width > 0)
					size = textItem.CalcBestSize(width);
				else
					size = item.CalcBestSize();
				// FitTextContent subtracts this same per-button indent, so the two must change
				// together.
				if(item is RibbonMessageBarButtonItemViewInfo)
					left += ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(ViewInfo.DefaultIndentBetweenColumns);
				Items[i].Bounds = CalcItemBounds(contentRect, item, ref left, ref right, size);
			}
		}
		public override void CalcViewInfo(Rectangle bounds) {
			// Clearing the flag here means NeedRecalc reports only a second pass from this
			// calculation.
			this.NeedRecalc = false;
			base.CalcViewInfo(bounds);
		}
		public bool NeedRecalc {
			get; private set;
		}
		protected virtual bool FitTextContent() {
			var textItem = (RibbonMessageBarTextItemViewInfo)Items.FirstOrDefault(item => item is RibbonMessageBarTextItemViewInfo);
			if(textItem == null)
				return false;
			// Free width is ItemsBounds minus the widths of all non-text items and the indent
			// before each button. This can go negative when the other items alone overflow.
			int width = ItemsBounds.Width;
			// Example: ItemsBounds 600, icon 20, caption 80, one button 70 plus indent 10, and
			// close 20 leave 400 for the text.
			for(int i = 0; i < Items.Count; i++) {
				RibbonItemViewInfo item = Items[i];
				if(!Equals(item, textItem))
					width -= item.Bounds.Width;
				if(item is RibbonMessageBarButtonItemViewInfo)
					width -= ViewInfo.ScaleDpiProvider.ScaleDPI.ScaleHorizontal(ViewInfo.DefaultIndentBetweenColumns);
			}
			textItem.Bounds = new Rectangle(textItem.Bounds.Location, textItem.CalcBestSize(width));
			return true;
		}
		protected override NavigationObjectRibbonToolbarItemBase CreateNavigationObjectItem(RibbonItemViewInfo item) {
			// Only button items get a navigation object; all other items return null.
			if(item is RibbonButtonItemViewInfo)
				return new NavigationObjectRibbonMessageBarItem(this.Ribbon, item);
			return null;
		}
	}
}
