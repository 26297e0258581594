/*
 * Works out where the editor's text sits inside the owner control and how far it is scrolled. The
 * text area is the client rectangle minus padding and minus the vertical scroll bar's width; the
 * text origin is that area's corner moved by a horizontal offset kept in a field and by the
 * vertical scroll bar's value. Vertical scrolling lives entirely in the owner's first VScrollBar
 * child, which is seen only when the controller is Multiline. UpdateBounds must run after lines
 * are measured, because it sizes the scroll bar from the document height. Measuring uses a
 * throwaway 1 by 1 bitmap.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraEditors.ViewInfo {
	using DevExpress.XtraEditors.TextEditController;
	using TextEditController = DevExpress.XtraEditors.TextEditController.TextEditController;
	public enum UpdateSelectionState { Default }
	/// <summary>
	/// The editor's areas and scroll offsets, in client coordinates. TextXPos and TextYPos are
	/// where the text's origin stands after scrolling.
	/// </summary>
	public class TextEditControllerViewInfo {
		readonly TextEditController controller;
		/// <summary>
		/// Stored relative to the text area's left edge, so TextXPos follows changes in padding.
		/// </summary>
		int xOffset;
		public TextEditControllerViewInfo(TextEditController controller) {
			this.controller = controller;
			ScrollInfo = new TextEditScrollInfo(controller);
		}
		public TextEditScrollInfo ScrollInfo { get; private set; }
		public UpdateSelectionState UpdateSelectionState { get; set; }
		public Rectangle TextAreaBounds {
			get {
				Control owner = controller.Owner.Instance;
				Padding padding = owner.Padding;
				Rectangle area = owner.ClientRectangle;
				int scrollWidth = ScrollInfo.VScroll != null ? ScrollInfo.VScroll.Width : 0;
				// Max keeps width and height from going negative: a 10 pixel client with padding 4
				// and 4 and a 17 pixel scroll bar gives a right edge of 4 and width 0.
				return Rectangle.FromLTRB(area.Left + padding.Left, area.Top + padding.Top, Math.Max(area.Left + padding.Left, area.Right - padding.Right - scrollWidth), Math.Max(area.Top + padding.Top, area.Bottom - padding.Bottom));
			}
		}
		public Rectangle TextBounds {
			get {
				Document document = controller.Document;
				return new Rectangle(TextXPos, TextYPos, document.MaxLineWidth, document.GetLineBottom(document.LinesCount - 1));
			}
		}
		public Point ScrollPosition { get { return new Point(TextXPos, TextYPos); } }
		public int TextXPos { get { return TextAreaBounds.Left + xOffset; } set { xOffset = value - TextAreaBounds.Left; } }
		/// <summary>
		/// Scrolling moves the origin up: area top 3 and scroll value 40 give -37.
		/// </summary>
		public int TextYPos { get { return TextAreaBounds.Top - (ScrollInfo.VScroll != null ? ScrollInfo.VScroll.Value : 0); } }
		/// <summary>
		/// Sets the text's horizontal offset; text never scrolls past its start.
		/// </summary>
		public void Scroll(int dx) {
			// Left-to-right offsets are kept at or below zero and right-to-left ones at or above:
			// with LTR, dx 15 gives 0 and dx -40 gives -40.
			xOffset = controller.IsRightToLeft ? Math.Max(0, dx) : Math.Min(0, dx);
		}
		/// <summary>
		/// Sets the vertical offset: the text's origin goes to the area's top plus dy.
		/// </summary>
		public void ScrollVertical(int dy) {
			VScrollBar scroll = ScrollInfo.VScroll;
			if(scroll != null)
				scroll.Value = Math.Max(0, Math.Min(-dy, scroll.Maximum - scroll.LargeChange + 1));
		}
		public void UpdateBounds() {
			VScrollBar scroll = ScrollInfo.VScroll;
			if(scroll == null)
				return;
			int page = Math.Max(1, TextAreaBounds.Height);
			scroll.LargeChange = page;
			// Uses the first line's font height, so the document must hold at least one line.
			scroll.SmallChange = Math.Max(1, controller.Document.Lines[0].FontHeight);
			// A scroll bar reaches only Maximum - LargeChange + 1: a page of 80 over 600 pixels of
			// text gives Maximum 599 and top value 520; shorter text caps the value at 0.
			scroll.Maximum = Math.Max(page, TextBounds.Height) - 1;
			// Pulls the value back after the document or the area has shrunk.
			scroll.Value = Math.Min(scroll.Value, scroll.Maximum - page + 1);
		}
		public void CalcViewInfo() {
			controller.CheckViewInfo();
		}
		public void CheckLineState(DocumentLine line, int lineIndex) {
			// One dirty line marks the whole document dirty before the recalculation.
			if(line.IsDirty || controller.Document.IsDirty) {
				controller.Document.IsDirty = true;
				controller.CheckViewInfo();
			}
		}
		/// <summary>
		/// Flags are only added, so callers pass a fresh StringFormat, as Paint does.
		/// </summary>
		public void ConfigureStringFormat(StringFormat format) {
			if(controller.IsRightToLeft)
				format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
			if(!controller.WordWrap)
				format.FormatFlags |= StringFormatFlags.NoWrap;
		}
		/// <summary>
		/// The cache is good only during the action; bitmap and graphics are disposed when it
		/// returns.
		/// </summary>
		public void ProcessGraphicsCacheAction(Action<GraphicsCache> action) {
			using(Bitmap bitmap = new Bitmap(1, 1))
			using(Graphics graphics = Graphics.FromImage(bitmap))
				action(new GraphicsCache(graphics));
		}
	}
	public class TextEditScrollInfo {
		readonly TextEditController controller;
		public TextEditScrollInfo(TextEditController controller) {
			this.controller = controller;
		}
		/// <summary>
		/// Looked up on each access; a scroll bar child is ignored unless Multiline is set.
		/// </summary>
		public VScrollBar VScroll { get { return controller.Multiline ? controller.Owner.Instance.Controls.OfType<VScrollBar>().FirstOrDefault() : null; } }
	}
}
