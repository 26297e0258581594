using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon.ViewInfo;

namespace DevExpress.Accessibility { }
namespace DevExpress.XtraBars.Customization { }
namespace DevExpress.XtraBars {
	public enum BarItemLinkAlignment { Default, Left, Right }
	public class BarItem {
		public string Caption { get; set; }
		public event EventHandler ItemClick;
		public void PerformClick() {
			ItemClick?.Invoke(this, EventArgs.Empty);
		}
	}
	/// <summary>
	/// An item's place on a toolbar; it can be visible when it has a caption or an icon.
	/// </summary>
	public class BarItemLink {
		public BarItemLink(BarItem item) {
			Item = item;
		}
		public BarItem Item { get; private set; }
		public Icon Icon { get; set; }
		public BarItemLinkAlignment Alignment { get; set; }
		public bool CanVisible { get { return Icon != null || !string.IsNullOrEmpty(Item.Caption); } }
	}
}
namespace DevExpress.XtraBars.Ribbon {
	public enum RibbonQuickAccessToolbarLocation { Default, Above, Below }
	public class RibbonToolbarBase {
		public RibbonControl Ribbon { get; internal set; }
		public List<BarItemLink> ItemLinks { get; } = new List<BarItemLink>();
		public int MinWidth { get; set; }
	}
	public class RibbonCaptionBar : RibbonToolbarBase { }
	/// <summary>
	/// What a message bar shows. Icon Warning or Error picks the skin's colour unless Color is set.
	/// </summary>
	public class RibbonMessage {
		public string Caption { get; set; }
		public string Text { get; set; }
		public MessageBoxIcon Icon { get; set; }
		public Color Color { get; set; }
		public List<string> Buttons { get; } = new List<string>();
	}
	public class RibbonMessageBarButtonItemLink : BarItemLink {
		public RibbonMessageBarButtonItemLink(BarItem item) : base(item) { }
	}
	/// <summary>
	/// A bar under the ribbon's caption for one message; its close item removes it from the
	/// ribbon's Messages.
	/// </summary>
	public class RibbonMessageBar : RibbonToolbarBase {
		public RibbonMessageBar(RibbonMessage message) {
			Message = message;
			IconItemLink = new BarItemLink(new BarItem()) { Icon = GetIcon(message.Icon) };
			CaptionItemLink = new BarItemLink(new BarItem { Caption = message.Caption });
			TextItemLink = new BarItemLink(new BarItem { Caption = message.Text });
			ButtonLinks = message.Buttons.Select(caption => new RibbonMessageBarButtonItemLink(new BarItem { Caption = caption })).ToList();
			CloseItemLink = new BarItemLink(new BarItem { Caption = "\u2715" });
			CloseItemLink.Item.ItemClick += (sender, e) => Ribbon?.Messages.Remove(this);
		}
		static Icon GetIcon(MessageBoxIcon icon) {
			switch(icon) {
				case MessageBoxIcon.Warning: return SystemIcons.Warning;
				case MessageBoxIcon.Error: return SystemIcons.Error;
				case MessageBoxIcon.Information: return SystemIcons.Information;
				case MessageBoxIcon.Question: return SystemIcons.Question;
			}
			return null;
		}
		public RibbonMessage Message { get; private set; }
		public BarItemLink IconItemLink { get; private set; }
		public BarItemLink CaptionItemLink { get; private set; }
		public BarItemLink TextItemLink { get; private set; }
		public List<RibbonMessageBarButtonItemLink> ButtonLinks { get; private set; }
		public BarItemLink CloseItemLink { get; private set; }
	}
	public class RibbonCustomSearchItemPositionArgs : EventArgs {
		public Rectangle SearchItemBounds { get; set; }
		public Rectangle Bounds { get; set; }
		public bool IsCollapsed { get; set; }
		public bool IsActive { get; set; }
	}
}
namespace DevExpress.XtraBars.Ribbon.Internal {
	[Flags]
	public enum RibbonToolbarCalculationFlags { None = 0, WithoutRTL = 1 }
	/// <summary>
	/// Sets the view info's calculation flags until disposed.
	/// </summary>
	public class ForcedToolbarCalculationFlags : IDisposable {
		readonly RibbonViewInfo viewInfo;
		readonly RibbonToolbarCalculationFlags saved;
		public ForcedToolbarCalculationFlags(RibbonViewInfo viewInfo, RibbonToolbarCalculationFlags flags) {
			this.viewInfo = viewInfo;
			saved = viewInfo.CalculationFlags;
			viewInfo.CalculationFlags = flags;
		}
		public void Dispose() {
			viewInfo.CalculationFlags = saved;
		}
	}
}
namespace DevExpress.XtraBars.Utils {
	public static class BarUtilites {
		/// <summary>
		/// Mirrors the bounds inside the area.
		/// </summary>
		public static Rectangle ConvertBoundsToRTL(Rectangle bounds, Rectangle area) {
			return new Rectangle(area.Left + area.Right - bounds.Right, bounds.Y, bounds.Width, bounds.Height);
		}
		/// <summary>
		/// A counter per pixel of the rectangle: one row per line, one column per x from 0.
		/// </summary>
		public static int[][] CreateZBuffer(Rectangle rect) {
			return Enumerable.Range(0, rect.Height).Select(row => new int[rect.Width]).ToArray();
		}
		/// <summary>
		/// The runs of zero along the second row, as rectangles one pixel high.
		/// </summary>
		public static List<Rectangle> GetEmptyAreas(int[][] zBuffer, int width) {
			List<Rectangle> areas = new List<Rectangle>();
			int[] row = zBuffer[1];
			for(int x = 0; x < Math.Min(width, row.Length); x++) {
				int start = x;
				while(x < Math.Min(width, row.Length) && row[x] == 0)
					x++;
				if(x > start)
					areas.Add(new Rectangle(start, 0, x - start, 1));
			}
			return areas;
		}
	}
}
namespace DevExpress.Utils {
	public static class RectangleHelper {
		public static Rectangle GetCenterBounds(Rectangle rect, Size size) {
			return new Rectangle(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height);
		}
	}
	public interface IScaleDpiProvider {
		ScaleDPI ScaleDPI { get; }
	}
	public class ScaleDPI {
		public ScaleDPI(float dpi) {
			Dpi = dpi;
		}
		public float Dpi { get; private set; }
		public int ScaleHorizontal(int value) {
			return (int)Math.Round(value * Dpi / 96f);
		}
	}
}
