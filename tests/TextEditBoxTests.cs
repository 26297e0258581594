/*
 * xUnit tests that drive TextEditBox through its EditController with no form shown. Helpers build
 * a sized box, send key down and key up pairs, typed characters and single left mouse downs
 * straight to the controller, and turn the caret's line and leading character index into one index
 * into Text. Tests cover typing rules, caret moves over surrogate pairs and combining marks,
 * paging, wrapped rows, selection, deletion, clipboard and password, index and position lookups,
 * the Ctrl+Shift direction switch, and scrolling and painting.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors.TextEdit;
using Xunit;

namespace Tests {
	public class TextEditBoxTests {
		static TextEditBox Box(string text, bool multiline = false, int width = 300, int height = 60) {
			// Multiline is set before Text so that line breaks in the text are laid out as
			// separate lines.
			TextEditBox box = new TextEditBox { Multiline = multiline, Size = new Size(width, height) };
			box.Text = text;
			return box;
		}
		static void Key(TextEditBox box, Keys keys, int times = 1) {
			// Key up follows each key down because direction checks run on both.
			for(int i = 0; i < times; i++) {
				box.EditController.ProcessKeyDown(new KeyEventArgs(keys));
				box.EditController.ProcessKeyUp(new KeyEventArgs(keys));
			}
		}
		static void Type(TextEditBox box, string text) {
			foreach(char ch in text)
				box.EditController.ProcessChar(ch);
		}
		static int Caret(TextEditBox box) {
			return box.GetFirstCharIndexFromLine(box.EditController.Caret.State.LineIndex) + box.EditController.Caret.State.GetLeadingCharIndex();
		}
		static void Mouse(TextEditBox box, Point point, int clicks = 1) {
			// Only mouse down is sent, so a drag stays open until ProcessMouseUp is called.
			box.EditController.ProcessMouseDown(new MouseEventArgs(MouseButtons.Left, clicks, point.X, point.Y, 0));
		}

		[Fact]
		public void TypingInsertsAtCaretAndHonoursEnterAndTab() {
			TextEditBox box = Box("ab");
			Key(box, Keys.Right);
			Type(box, "X\r\t");
			Assert.Equal("aXb", box.Text);
			box.Multiline = true;
			box.AcceptsTab = true;
			Type(box, "\r\t");
			Assert.Equal("aX\r\n\tb", box.Text);
			box.AcceptsReturn = false;
			Type(box, "\r");
			Assert.Equal("aX\r\n\tb", box.Text);
			Key(box, Keys.A | Keys.Control);
			Type(box, "Z");
			Assert.Equal("Z", box.Text);
		}

		[Fact]
		public void CaretMovesByCharWordLineAndPage() {
			TextEditBox box = Box("one two\r\na\U0001F600e\u0301x", true);
			Key(box, Keys.End);
			Assert.Equal(7, Caret(box));
			Key(box, Keys.Left | Keys.Control);
			Assert.Equal(4, Caret(box));
			Key(box, Keys.Left | Keys.Shift, 2);
			Key(box, Keys.Right);
			Assert.Equal(4, Caret(box));
			Key(box, Keys.End);
			Key(box, Keys.Right);
			Assert.Equal(9, Caret(box));
			Key(box, Keys.Right);
			Key(box, Keys.Left | Keys.Control);
			Assert.Equal(9, Caret(box));
			Key(box, Keys.Right, 2);
			Assert.Equal(12, Caret(box));
			Key(box, Keys.Right);
			Assert.Equal(14, Caret(box));
			Key(box, Keys.Left, 3);
			Key(box, Keys.Up);
			Assert.Equal(0, box.EditController.Caret.State.LineIndex);
			Key(box, Keys.Down);
			Assert.Equal(1, box.EditController.Caret.State.LineIndex);
			Key(box, Keys.Home | Keys.Control);
			Assert.Equal(0, Caret(box));
			Key(box, Keys.End | Keys.Control);
			Assert.Equal(box.Text.Length, Caret(box));
		}

		[Fact]
		public void PageMovesAPageThenToTheEnds() {
			TextEditBox box = Box(string.Join("\r\n", Enumerable.Range(0, 40).Select(i => "line" + i)), true, 200, 100);
			Key(box, Keys.PageDown);
			int line = box.EditController.Caret.State.LineIndex;
			Assert.InRange(line, 2, 10);
			Key(box, Keys.PageUp);
			Assert.Equal(0, box.EditController.Caret.State.LineIndex);
			Key(box, Keys.PageUp);
			Assert.Equal(0, Caret(box));
			Key(box, Keys.PageDown, 20);
			Assert.Equal(box.Text.Length, Caret(box));
		}

		[Fact]
		public void HomeAndEndStayOnTheWrappedRow() {
			// At 120 wide the line wraps: End stops at the first row's end, Right then End reaches
			// a later row's end, and Home goes back to where that second row starts, the first
			// row's end index.
			TextEditBox box = Box("alpha beta gamma delta epsilon zeta eta theta", true, 120, 200);
			var line = box.EditController.Document.Lines[0];
			box.EditController.CheckViewInfo();
			Assert.True(line.SubLineCount > 1);
			Key(box, Keys.End);
			int end = box.EditController.Caret.State.GetLeadingCharIndex();
			Assert.True(end < line.Length);
			Key(box, Keys.Right);
			Key(box, Keys.End);
			Assert.True(box.EditController.Caret.State.GetLeadingCharIndex() > end);
			Key(box, Keys.Home);
			Assert.Equal(end, box.EditController.Caret.State.GetLeadingCharIndex());
		}

		[Fact]
		public void SelectionByShiftCtrlAMouseAndDoubleClick() {
			TextEditBox box = Box("hello world");
			Key(box, Keys.Right | Keys.Shift, 2);
			Assert.Equal("he", box.SelectedText);
			Key(box, Keys.End | Keys.Shift);
			Assert.Equal("hello world", box.SelectedText);
			Key(box, Keys.Home);
			Key(box, Keys.Right | Keys.Shift | Keys.Control);
			Assert.Equal("hello ", box.SelectedText);
			Key(box, Keys.A | Keys.Control);
			Assert.Equal("hello world", box.SelectedText);
			Point from = box.GetPositionFromCharIndex(6), to = box.GetPositionFromCharIndex(9);
			Mouse(box, new Point(from.X, from.Y + 2));
			box.EditController.ProcessMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y + 2, 0));
			box.EditController.ProcessMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y + 2, 0));
			Assert.Equal("wor", box.SelectedText);
			Mouse(box, new Point(from.X + 1, from.Y + 2), 2);
			Assert.Equal("world", box.SelectedText);
			box.Multiline = true;
			box.Text = "hello\r\nnext";
			from = box.GetPositionFromCharIndex(7);
			Mouse(box, new Point(from.X + 1, from.Y + 2));
			Mouse(box, new Point(from.X + 1, from.Y + 2), 2);
			Assert.Equal("next", box.SelectedText);
		}

		[Fact]
		public void DeletingCharsLinesAndWords() {
			TextEditBox box = Box("ab\r\ncd", true);
			Key(box, Keys.Delete);
			Assert.Equal("b\r\ncd", box.Text);
			Key(box, Keys.End);
			Key(box, Keys.Delete);
			Assert.Equal("bcd", box.Text);
			Key(box, Keys.Back);
			Assert.Equal("cd", box.Text);
			box.Text = "one two three";
			Key(box, Keys.Delete | Keys.Control);
			Assert.Equal("two three", box.Text);
			box.Text = "x\r\ny";
			Key(box, Keys.Down);
			Key(box, Keys.Home);
			Key(box, Keys.Back);
			Assert.Equal("xy", box.Text);
		}

		[Fact]
		public void DeletingAndWordStepsKeepTheirUnits() {
			// Right twice from 0 gives 3 over the surrogate pair, and Back removes the whole pair;
			// Delete takes the pair, then e with its combining accent; in "a, b", Ctrl+Right stops
			// at 1, 2 and 4.
			TextEditBox box = Box("a\U0001F600b");
			Key(box, Keys.Right, 2);
			Assert.Equal(3, Caret(box));
			Key(box, Keys.Back);
			Assert.Equal("ab", box.Text);
			box.Text = "\U0001F600e\u0301x";
			Key(box, Keys.Delete);
			Assert.Equal("e\u0301x", box.Text);
			Key(box, Keys.Delete);
			Assert.Equal("x", box.Text);
			box.Text = "a, b";
			Key(box, Keys.Right | Keys.Control);
			Assert.Equal(1, Caret(box));
			Key(box, Keys.Right | Keys.Control);
			Assert.Equal(2, Caret(box));
			Key(box, Keys.Right | Keys.Control);
			Assert.Equal(4, Caret(box));
		}

		[Fact]
		public void ClipboardCopyCutPasteAndPassword() {
			TextEditBox box = Box("ab\r\ncd", true);
			Key(box, Keys.Right);
			Key(box, Keys.Down | Keys.Shift);
			Key(box, Keys.C | Keys.Control);
			Assert.Equal("b\r\nc", Clipboard.GetText());
			Key(box, Keys.X | Keys.Control);
			Assert.Equal("ad", box.Text);
			Key(box, Keys.V | Keys.Control);
			box.Paste();
			Assert.Equal("ab\r\ncb\r\ncd", box.Text);
			box.SelectAll();
			box.SelectedText = "new";
			box.AppendText("\r\nend");
			Assert.Equal("new\r\nend", box.Text);
			TextEditBox password = Box("secret");
			password.PasswordChar = '*';
			password.SelectAll();
			password.Cut();
			Assert.Equal("b\r\nc", Clipboard.GetText());
			Assert.Equal("secret", password.Text);
		}

		[Fact]
		public void LookUpsAgreeWithThePaintedText() {
			TextEditBox box = Box("ab\r\ncde", true);
			Assert.Equal(4, box.GetFirstCharIndexFromLine(1));
			Assert.Equal(-1, box.GetFirstCharIndexFromLine(2));
			Assert.Equal(0, box.GetLineFromCharIndex(3));
			Assert.Equal(1, box.GetLineFromCharIndex(4));
			Point d = box.GetPositionFromCharIndex(5);
			Point c = box.GetPositionFromCharIndex(4);
			Assert.True(d.Y > box.GetPositionFromCharIndex(1).Y && d.X > c.X && d.Y == c.Y);
			Assert.Equal(5, box.GetCharIndexFromPosition(new Point(d.X + 1, d.Y + 2)));
			Assert.Equal('d', box.GetCharFromPosition(new Point(d.X + 1, d.Y + 2)));
			Assert.Equal('e', box.GetCharFromPosition(new Point(d.X + 200, d.Y + 2)));
		}

		[Fact]
		public void CtrlShiftSetsTheTextDirection() {
			TextEditBox box = Box("abc");
			var handler = box.EditController.InputHandler;
			Key(box, Keys.ShiftKey | Keys.Shift | Keys.Control);
			Assert.False(box.EditController.IsRightToLeft);
			typeof(DevExpress.XtraEditors.TextEditController.InputHandler.InputHandler).GetField("allowUpdateRightToLeft", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, true);
			handler.LastLeftShiftPressed = false;
			Key(box, Keys.ShiftKey | Keys.Shift | Keys.Control);
			Assert.True(box.EditController.IsRightToLeft);
			Assert.True(box.GetPositionFromCharIndex(1).X < box.GetPositionFromCharIndex(0).X);
			Key(box, Keys.Left);
			Assert.Equal(1, Caret(box));
			handler.LastLeftShiftPressed = true;
			box.EditController.ProcessKeyDown(new KeyEventArgs(Keys.ShiftKey | Keys.Shift | Keys.Control));
			box.EditController.ProcessKeyDown(new KeyEventArgs(Keys.A | Keys.Shift | Keys.Control));
			box.EditController.ProcessKeyUp(new KeyEventArgs(Keys.A | Keys.Shift | Keys.Control));
			Assert.True(box.EditController.IsRightToLeft);
			Key(box, Keys.ShiftKey | Keys.Shift | Keys.Control);
			Assert.False(box.EditController.IsRightToLeft);
		}

		[Fact]
		public void CaretIsScrolledIntoViewAndTextIsPainted() {
			// In a 100 by 22 box, End scrolls the text left of the area so the caret stays
			// visible; Ctrl+End over 30 lines scrolls down. The pixel at (150, 5) stands for the
			// background, and the caret column and a point 3 right of it near the last line's
			// bottom must differ from it.
			TextEditBox box = Box(new string('w', 80), false, 100, 22);
			var viewInfo = box.EditController.ViewInfo;
			Key(box, Keys.End);
			Assert.True(viewInfo.TextXPos < viewInfo.TextAreaBounds.Left);
			Assert.InRange(box.EditController.Caret.Position.X, viewInfo.TextAreaBounds.Left, viewInfo.TextAreaBounds.Right + 1);
			TextEditBox lines = Box(string.Join("\r\n", Enumerable.Range(0, 30).Select(i => "line" + i)), true, 200, 80);
			Key(lines, Keys.End | Keys.Control);
			Assert.True(lines.EditController.ViewInfo.ScrollInfo.VScroll.Value > 0);
			Assert.InRange(lines.EditController.Caret.Position.Y, 0, 80);
			Key(lines, Keys.Home | Keys.Shift);
			using(Bitmap bitmap = new Bitmap(200, 80))
			using(Graphics graphics = Graphics.FromImage(bitmap)) {
				lines.EditController.Paint(graphics, true);
				Color back = bitmap.GetPixel(150, 5);
				Point caret = lines.EditController.Caret.Position;
				Assert.NotEqual(back.ToArgb(), bitmap.GetPixel(caret.X, caret.Y + 3).ToArgb());
				Assert.NotEqual(back.ToArgb(), bitmap.GetPixel(caret.X + 3, caret.Y + lines.EditController.Document.Lines[29].FontHeight - 1).ToArgb());
			}
		}
	}
}
