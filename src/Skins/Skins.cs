// Stand-in: one built-in skin whose colours, margins and properties are set in code; it has no images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils.Drawing {
	public enum ObjectState { Normal }
	public class GraphicsInfoArgs {
		public GraphicsCache Cache { get; set; }
		public Rectangle Bounds { get; set; }
	}
	public class ObjectInfoArgs : GraphicsInfoArgs {
		public ObjectState State { get; set; }
	}
	public class ObjectPainter {
		public virtual void DrawObject(ObjectInfoArgs e) { }
		public virtual Rectangle CalcBoundsByClientRectangle(ObjectInfoArgs e, Rectangle client) {
			return client;
		}
		public static Rectangle CalcBoundsByClientRectangle(GraphicsCache cache, ObjectPainter painter, ObjectInfoArgs info, Rectangle client) {
			info.Cache = cache;
			return painter.CalcBoundsByClientRectangle(info, client);
		}
	}
	/// <summary>
	/// A Graphics to measure or paint with: the one given, or one on a bitmap, until released.
	/// </summary>
	public class GraphicsInfo {
		Bitmap bitmap;
		public GraphicsCache Cache { get; private set; }
		public ScaleDPI ScaleDPI { get; private set; }
		public void AddGraphics(Graphics graphics, ScaleDPI scaleDPI) {
			ScaleDPI = scaleDPI;
			if(graphics == null)
				graphics = Graphics.FromImage(bitmap = new Bitmap(1, 1));
			Cache = new GraphicsCache(graphics);
		}
		public void ReleaseGraphics() {
			if(bitmap != null) {
				Cache.Graphics.Dispose();
				bitmap.Dispose();
				bitmap = null;
			}
			Cache = null;
		}
	}
}
namespace DevExpress.LookAndFeel {
	/// <summary>
	/// The palette of the built-in skin.
	/// </summary>
	public static class DXSkinColors {
		public static class FillColors {
			public static Color Warning { get { return Color.FromArgb(255, 196, 0); } }
			public static Color Danger { get { return Color.FromArgb(232, 17, 35); } }
		}
	}
	/// <summary>
	/// A control's look and feel: the skin it paints with.
	/// </summary>
	public class UserLookAndFeel {
		public Skins.Skin ActiveSkin { get; } = Skins.Skin.CreateDefault();
	}
}
namespace DevExpress.Skins {
	public enum ContrastColorMode { Default }
	public struct SkinPaddingEdges {
		public static readonly SkinPaddingEdges Empty = new SkinPaddingEdges();
		public SkinPaddingEdges(int left, int top, int right, int bottom) {
			Left = left; Top = top; Right = right; Bottom = bottom;
		}
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public Padding ToPadding() {
			return new Padding(Left, Top, Right, Bottom);
		}
	}
	public class SkinColor {
		public Color BackColor { get; set; }
		public Color GetBackColor() {
			return BackColor;
		}
	}
	public class SkinProperties : Dictionary<string, object> {
		public new object this[string name] { get { return TryGetValue(name, out object value) ? value : null; } set { base[name] = value; } }
		public SkinPaddingEdges GetPadding(string name, SkinPaddingEdges defaultValue) {
			return this[name] as SkinPaddingEdges? ?? defaultValue;
		}
	}
	/// <summary>
	/// A skin element: its colour, properties, content margins and, where it has one, an image
	/// of ImageCount frames stacked from top to bottom.
	/// </summary>
	public class SkinElement {
		public SkinColor Color { get; } = new SkinColor();
		public SkinProperties Properties { get; } = new SkinProperties();
		public SkinPaddingEdges ContentMargins { get; set; }
		public Image Image { get; set; }
		public int ImageCount { get; set; } = 1;
		public bool HasImage { get { return Image != null; } }
	}
	public class Skin {
		readonly Dictionary<string, SkinElement> elements = new Dictionary<string, SkinElement>();
		public SkinElement this[string name] { get { return elements.TryGetValue(name, out SkinElement element) ? element : null; } }
		/// <summary>
		/// The built-in skin; its data is here in code and it has no images.
		/// </summary>
		internal static Skin CreateDefault() {
			Skin skin = new Skin();
			SkinElement below = skin.Add(RibbonSkins.SkinQuickToolbarBelowBackground, System.Drawing.Color.FromArgb(243, 243, 243), new SkinPaddingEdges(8, 4, 8, 4));
			below.Properties["MessageBarWarningColor"] = System.Drawing.Color.FromArgb(255, 244, 206);
			below.Properties["MessageBarDangerColor"] = System.Drawing.Color.FromArgb(253, 231, 233);
			below.Properties["MessageBarOpacity"] = 255;
			skin.Add(RibbonSkins.SkinButton, System.Drawing.Color.FromArgb(225, 225, 225), new SkinPaddingEdges(8, 3, 8, 3)).Properties["Margin"] = new SkinPaddingEdges(2, 0, 2, 0);
			skin.Add(RibbonSkins.SkinFormCaption, System.Drawing.Color.FromArgb(43, 87, 154), SkinPaddingEdges.Empty);
			return skin;
		}
		SkinElement Add(string name, Color backColor, SkinPaddingEdges margins) {
			SkinElement element = new SkinElement { ContentMargins = margins };
			element.Color.BackColor = backColor;
			return elements[name] = element;
		}
	}
	public class SkinElementInfo : ObjectInfoArgs {
		public SkinElementInfo(SkinElement element) : this(element, Rectangle.Empty) { }
		public SkinElementInfo(SkinElement element, Rectangle bounds) {
			Element = element;
			Bounds = bounds;
		}
		public SkinElement Element { get; private set; }
		public int ImageIndex { get; set; }
	}
	public static class RibbonSkins {
		public const string SkinButton = "Button";
		public const string SkinQuickToolbarBelowBackground = "QuickToolbarBelowBackground";
		public const string SkinRibbonCaptionSearchEditCollapsed = "CaptionSearchEditCollapsed";
		public const string SkinFormCaption = "FormCaption";
		public static Skin GetSkin(UserLookAndFeel provider) {
			return provider.ActiveSkin;
		}
	}
	public static class BarSkins {
		public static Skin GetSkin(UserLookAndFeel provider) {
			return provider.ActiveSkin;
		}
	}
	/// <summary>
	/// Paints an element: its image frame, tinted by the colorizer in scope, or its back colour.
	/// Its bounds around a client rectangle add the content margins.
	/// </summary>
	public class SkinElementPainter : ObjectPainter {
		public static readonly SkinElementPainter Default = new SkinElementPainter();
		public override Rectangle CalcBoundsByClientRectangle(ObjectInfoArgs e, Rectangle client) {
			SkinPaddingEdges margins = ((SkinElementInfo)e).Element.ContentMargins;
			return Rectangle.FromLTRB(client.Left - margins.Left, client.Top - margins.Top, client.Right + margins.Right, client.Bottom + margins.Bottom);
		}
		public override void DrawObject(ObjectInfoArgs e) {
			SkinElementInfo info = (SkinElementInfo)e;
			SkinElement element = info.Element;
			if(!element.HasImage) {
				e.Cache.FillRectangle(element.Color.GetBackColor(), e.Bounds);
				return;
			}
			int frameHeight = element.Image.Height / element.ImageCount;
			Rectangle frame = new Rectangle(0, Math.Min(info.ImageIndex, element.ImageCount - 1) * frameHeight, element.Image.Width, frameHeight);
			using(ImageAttributes attributes = new ImageAttributes()) {
				Color tint = SkinElementCustomColorizer.Current;
				if(!tint.IsEmpty)
					attributes.SetColorMatrix(new ColorMatrix { Matrix00 = tint.R / 255f, Matrix11 = tint.G / 255f, Matrix22 = tint.B / 255f });
				e.Cache.Graphics.DrawImage(element.Image, e.Bounds, frame.X, frame.Y, frame.Width, frame.Height, GraphicsUnit.Pixel, attributes);
			}
		}
	}
	/// <summary>
	/// Elements painted while the returned scope is open are tinted with the colour.
	/// </summary>
	public static class SkinElementCustomColorizer {
		[ThreadStatic]
		static Color current;
		internal static Color Current { get { return current; } }
		public static IDisposable CreateSkinElementColorizer(Color color, bool colorizeImage, ContrastColorMode contrastMode, bool useAlpha) {
			return new Scope(color);
		}
		class Scope : IDisposable {
			readonly Color saved = current;
			public Scope(Color color) {
				current = color;
			}
			public void Dispose() {
				current = saved;
			}
		}
	}
}
