// Stand-in: Uniscribe is a Windows DLL, so this provider measures and hit-tests the text with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraEditors.TextEditController.Rendering.Uniscribe {
	/// <summary>
	/// Lays out and hit-tests the editor's lines. Uniscribe is a Windows DLL, so this provider
	/// measures the owner's font with GDI+. Points are client coordinates, rows of a wrapped
	/// line are FontHeight apart, and a right-to-left line is measured from the right.
	/// </summary>
	public class UniscribeTextProvider {
		readonly TextEditController controller;
		readonly Graphics measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
		readonly StringFormat measureFormat = new StringFormat(StringFormat.GenericTypographic);
		public UniscribeTextProvider(TextEditController controller) {
			this.controller = controller;
			measureFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
		}
		Font Font { get { return controller.Owner.Instance.Font; } }
		public UniscribeFontMetrics FontMetrics { get { return new UniscribeFontMetrics(Font); } }
		string GetShownText(DocumentLine line) {
			char passwordChar = controller.UseSystemPasswordChar ? '\u25CF' : controller.PasswordChar;
			return passwordChar == '\0' ? line.Text : new string(passwordChar, line.Length);
		}
		int Measure(string text) {
			return text.Length == 0 ? 0 : (int)Math.Ceiling(measureGraphics.MeasureString(text, Font, PointF.Empty, measureFormat).Width);
		}
		/// <summary>
		/// Measures every dirty line, stacks all lines and returns the widest width.
		/// </summary>
		public int Calculate(GraphicsCache cache, List<DocumentLine> lines) {
			int top = 0, maxWidth = 0;
			foreach(DocumentLine line in lines) {
				if(line.IsDirty)
					MeasureLine(line);
				line.Top = top;
				top += line.Size.Height;
				maxWidth = Math.Max(maxWidth, line.Size.Width);
			}
			return maxWidth;
		}
		/// <summary>
		/// With WordWrap a row ends after the last space that still fits the text area, or
		/// after the last character that fits when the row has no space.
		/// </summary>
		void MeasureLine(DocumentLine line) {
			string text = GetShownText(line);
			List<int> starts = new List<int> { 0 };
			int limit = controller.ViewInfo.TextAreaBounds.Width;
			if(controller.WordWrap && controller.Multiline) {
				for(int start = 0; Measure(text.Substring(start)) > limit; starts.Add(start)) {
					int end = start + 1;
					while(end < text.Length && Measure(text.Substring(start, end + 1 - start)) <= limit)
						end++;
					int space = text.LastIndexOf(' ', end - 1, end - start);
					start = space >= start ? space + 1 : end;
				}
			}
			line.RowStarts = starts.ToArray();
			line.SubLineCount = starts.Count;
			line.FontHeight = Font.Height;
			int width = Enumerable.Range(0, starts.Count).Max(row => Measure(GetRowText(line, text, row)));
			line.Size = new Size(width, Font.Height * starts.Count);
			line.IsDirty = false;
		}
		static int GetRowEnd(DocumentLine line, string text, int row) {
			return row + 1 < line.RowStarts.Length ? line.RowStarts[row + 1] : text.Length;
		}
		static string GetRowText(DocumentLine line, string text, int row) {
			return text.Substring(line.RowStarts[row], GetRowEnd(line, text, row) - line.RowStarts[row]);
		}
		static int GetRow(DocumentLine line, int charIndex) {
			int row = 0;
			while(row + 1 < line.RowStarts.Length && line.RowStarts[row + 1] <= charIndex)
				row++;
			return row;
		}
		static bool IsRightToLeft(StringFormat format) {
			return (format.FormatFlags & StringFormatFlags.DirectionRightToLeft) != 0;
		}
		int RightOrigin {
			get {
				Rectangle area = controller.ViewInfo.TextAreaBounds;
				return area.Right + controller.ViewInfo.TextXPos - area.Left;
			}
		}
		/// <summary>
		/// The caret point before the character, or after it when trailing; a trailing caret
		/// stays on the row of its character.
		/// </summary>
		public Point GetCPByChar(DocumentLine line, StringFormat format, int index, bool trailing) {
			string text = GetShownText(line);
			int position = Math.Max(0, Math.Min(index + (trailing ? 1 : 0), text.Length));
			int row = GetRow(line, trailing ? position - 1 : position);
			int width = Measure(text.Substring(line.RowStarts[row], Math.Max(0, position - line.RowStarts[row])));
			int x = IsRightToLeft(format) ? RightOrigin - width : controller.ViewInfo.TextXPos + width;
			return new Point(x, controller.ViewInfo.TextYPos + line.Top + row * line.FontHeight);
		}
		/// <summary>
		/// The point's x is relative to the text's origin, or a client x for right-to-left text;
		/// its y is in document coordinates. Trailing means the point is in the far half.
		/// </summary>
		public int GetCharIndexByPosition(DocumentLine line, StringFormat format, Point point, bool isMousePosition, out bool trailing) {
			string text = GetShownText(line);
			int row = Math.Max(0, Math.Min(line.SubLineCount - 1, (point.Y - line.Top) / Math.Max(1, line.FontHeight)));
			int start = line.RowStarts[row], end = GetRowEnd(line, text, row);
			int x = IsRightToLeft(format) ? RightOrigin - point.X : point.X;
			int left = 0;
			for(int i = start; i < end; i++) {
				int right = Measure(text.Substring(start, i + 1 - start));
				if(x < right) {
					trailing = x >= (left + right) / 2;
					return i;
				}
				left = right;
			}
			trailing = end > start;
			return Math.Max(start, end - 1);
		}
		public Block CalcBlockHitTestCore(DocumentLine line, Point pos, StringFormat format, bool isMousePosition, bool checkBounds, out int index, out bool trailing) {
			index = GetCharIndexByPosition(line, format, pos, isMousePosition, out trailing);
			int charIndex = index;
			return line.Blocks?.FirstOrDefault(block => block.StartIndex <= charIndex && charIndex < block.StartIndex + block.Length);
		}
		/// <summary>
		/// Draws each row of the line, with this line's part of the selection highlighted.
		/// </summary>
		internal void DrawLine(GraphicsCache cache, DocumentLine line, StringFormat format, Color foreColor) {
			string text = GetShownText(line);
			using(Brush brush = new SolidBrush(foreColor)) {
				for(int row = 0; row < line.SubLineCount; row++) {
					string rowText = GetRowText(line, text, row);
					Point origin = GetCPByChar(line, format, line.RowStarts[row], false);
					cache.Graphics.DrawString(rowText, Font, brush, IsRightToLeft(format) ? origin.X - Measure(rowText) : origin.X, origin.Y, measureFormat);
				}
				if(!line.ContainsSelection)
					return;
				int selectionStart = line.SelectionStart, selectionEnd = selectionStart + line.SelectionLength;
				int low = Math.Min(selectionStart, selectionEnd), high = Math.Max(selectionStart, selectionEnd);
				for(int row = 0; row < line.SubLineCount; row++) {
					int start = Math.Max(low, line.RowStarts[row]), end = Math.Min(high, GetRowEnd(line, text, row));
					if(start >= end)
						continue;
					Point from = GetCPByChar(line, format, start, false), to = GetCPByChar(line, format, end - 1, true);
					cache.FillRectangle(Color.FromArgb(96, SystemColors.Highlight), Rectangle.FromLTRB(Math.Min(from.X, to.X), from.Y, Math.Max(from.X, to.X), from.Y + line.FontHeight));
				}
			}
		}
	}
	public class UniscribeFontMetrics {
		public UniscribeFontMetrics(Font font) {
			FontFamily family = font.FontFamily;
			int em = family.GetEmHeight(font.Style);
			float emPixels = font.SizeInPoints * 96f / 72f;
			InternalLeading = (int)Math.Round(emPixels * (family.GetCellAscent(font.Style) + family.GetCellDescent(font.Style) - em) / em);
		}
		public int InternalLeading { get; private set; }
	}
}
