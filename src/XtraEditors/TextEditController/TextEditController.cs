/*
 * Owns one editor's document, caret, undo position, layout info, text measuring, input handling
 * and paint bitmap, all built in the constructor around one owner control. The owner's key,
 * character and mouse events enter through the Process methods: key down and paint first rebuild
 * layout with CheckViewInfo, work is handed to InputHandler, and UpdateView then brings the caret
 * into view and repaints. Edits report back through OnEdit, which places the caret, records the
 * position in UndoManager and raises TextChanged. OnScroll moves the caret only while no
 * LockUpdateCaret call is left unmatched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.TextEditController.Caret;
using DevExpress.XtraEditors.TextEditController.Rendering.Uniscribe;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.TextEditController {
	/// <summary>
	/// The controller reads padding, RightToLeft, client size, colours and child scroll bars from
	/// Instance, and repaints by invalidating it.
	/// </summary>
	public interface ITextEditControllerOwner {
		TextEditController EditController { get; }
		Control Instance { get; }
	}
	/// <summary>
	/// Holds the editor's parts and takes the owner's key, char, mouse and paint events.
	/// </summary>
	public class TextEditController {
		/// <summary>
		/// Nesting counter: two LockUpdateCaret calls need two UnlockUpdateCaret calls before
		/// OnScroll moves the caret again.
		/// </summary>
		int lockUpdateCaret;
		/// <summary>
		/// Set only by a single left click and cleared on mouse up; mouse moves extend the
		/// selection only while it is set.
		/// </summary>
		bool dragging;
		public TextEditController(ITextEditControllerOwner owner) {
			Owner = owner;
			UndoManager = new UndoManager();
			Document = new Document(this);
			Caret = new TextCaret(this);
			ViewInfo = new TextEditControllerViewInfo(this);
			TextProvider = new UniscribeTextProvider(this);
			InputHandler = new InputHandler.InputHandler(owner);
			Animator = new TextEditAnimator();
		}
		public ITextEditControllerOwner Owner { get; private set; }
		public Document Document { get; private set; }
		public TextCaret Caret { get; private set; }
		public UndoManager UndoManager { get; private set; }
		public TextEditControllerViewInfo ViewInfo { get; private set; }
		public UniscribeTextProvider TextProvider { get; private set; }
		internal InputHandler.InputHandler InputHandler { get; private set; }
		public TextEditAnimator Animator { get; private set; }
		public event EventHandler TextChanged;
		/// <summary>
		/// Reset marks every line dirty, so the next CheckViewInfo measures the new text from
		/// scratch before it is painted.
		/// </summary>
		public string Text { get { return Document.Text; } set { Document.SetText(value, false, false); Reset(); Invalidate(); } }
		public bool Multiline { get; set; }
		public bool WordWrap { get; set; } = true;
		public bool AcceptsReturn { get; set; } = true;
		public bool AcceptsTab { get; set; }
		public char PasswordChar { get; set; }
		public bool UseSystemPasswordChar { get; set; }
		public int TopPadding { get { return Owner.Instance.Padding.Top; } }
		/// <summary>
		/// A non-null direction from the input handler overrides the control: handler false with
		/// control RightToLeft.Yes gives false.
		/// </summary>
		public bool IsRightToLeft { get { return InputHandler.IsRightToLeft ?? Owner.Instance.RightToLeft == RightToLeft.Yes; } }
		public StringAlignment ActualTextPosition { get { return IsRightToLeft ? StringAlignment.Far : StringAlignment.Near; } }
		public void LockUpdateCaret() { lockUpdateCaret++; }
		public void UnlockUpdateCaret() { lockUpdateCaret--; }
		internal void RaiseTextChanged() {
			TextChanged?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// The same line and character pair goes to the caret and to UndoManager; SetState takes
		/// the character index first.
		/// </summary>
		internal void OnEdit(int lineIndex, int charIndex) {
			Caret.State.Place(lineIndex, charIndex);
			UndoManager.SetState(charIndex, lineIndex);
			RaiseTextChanged();
		}
		internal void OnScroll() {
			if(lockUpdateCaret == 0)
				InputHandler.UpdateCaretPosition();
			Invalidate();
		}
		/// <summary>
		/// Lines are measured first so that UpdateBounds sizes the vertical scroll bar from the new
		/// line heights.
		/// </summary>
		public void CheckViewInfo() {
			ViewInfo.ProcessGraphicsCacheAction(cache => InputHandler.RecalcLines(cache));
			ViewInfo.UpdateBounds();
		}
		public void Redraw(bool recalc) {
			if(recalc)
				CheckViewInfo();
			Invalidate();
		}
		public void Invalidate() {
			Owner.Instance.Invalidate();
		}
		/// <summary>
		/// Every line is measured again on the next layout.
		/// </summary>
		public void Reset() {
			foreach(DocumentLine line in Document.Lines)
				line.IsDirty = true;
			Document.IsDirty = true;
		}
		/// <summary>
		/// The width is whatever TextProvider computes over all document lines.
		/// </summary>
		public int GetDocumentMaxWidth(GraphicsCache cache, int current) {
			return TextProvider.Calculate(cache, Document.Lines);
		}
		/// <summary>
		/// After a handled key, a typed character, an edit called on the box and on focus, the caret is
		/// brought into view and the control repaints.
		/// </summary>
		public void UpdateView() {
			InputHandler.SetCPbyChar();
			Invalidate();
		}
		/// <summary>
		/// Layout is rebuilt first so that the handler works on current line positions; Shift on
		/// any key decides whether the move extends the selection.
		/// </summary>
		public void ProcessKeyDown(KeyEventArgs e) {
			CheckViewInfo();
			InputHandler.CheckTextDirection(e.KeyData, false);
			CaretState state = Caret.State;
			state.UnderSelection = e.Shift;
			switch(e.KeyCode) {
				case Keys.Left:
				case Keys.Right:
					bool left = e.KeyCode == Keys.Left;
					int lineIndex = !state.ContainsSelection ? state.LineIndex : left ? Math.Min(state.SelectionStartLine, state.SelectionEndLine) : Math.Max(state.SelectionStartLine, state.SelectionEndLine);
					DocumentLine line = Document.Lines[lineIndex];
					if(left)
						InputHandler.ProcessLeftButton(lineIndex, line.SelectionStart, line.SelectionLength, e.Control);
					else
						InputHandler.ProcessRightButton(lineIndex, line.SelectionStart, line.SelectionLength, e.Control);
					break;
				case Keys.Up: InputHandler.ProcessUpButton(); break;
				case Keys.Down: InputHandler.ProcessDownButton(); break;
				case Keys.PageUp:
				case Keys.PageDown: InputHandler.ProcessPageButton(e.KeyCode == Keys.PageUp); break;
				case Keys.Home:
				case Keys.End: InputHandler.ProcessEndHomeButton(e.KeyCode == Keys.Home, e.Control); break;
				case Keys.Back: InputHandler.ProcessBackButton(); break;
				case Keys.Delete: InputHandler.ProcessDeleteButton(e.Control); break;
				// The when-guards send plain C, X, V and A to the default branch, so they stay
				// unhandled and arrive later as typed characters.
				case Keys.C when e.Control: InputHandler.Copy(); break;
				case Keys.X when e.Control: InputHandler.Cut(); break;
				case Keys.V when e.Control: InputHandler.ClipboardPaste(); break;
				case Keys.A when e.Control: InputHandler.SelectAll(); break;
				// Keys not listed leave Handled false and skip UpdateView.
				default: return;
			}
			e.Handled = true;
			UpdateView();
		}
		public void ProcessKeyUp(KeyEventArgs e) {
			InputHandler.CheckTextDirection(e.KeyData, true);
		}
		/// <summary>
		/// Control characters other than line breaks and tab come with keys handled on key down.
		/// </summary>
		public void ProcessChar(char ch) {
			// Backspace ('\b') is dropped here, while '\r', '\n' and '\t' go on to InputHandler.
			if(char.IsControl(ch) && ch != '\r' && ch != '\n' && ch != '\t')
				return;
			// Key down set UnderSelection from Shift; clearing it means a typed character never
			// extends the selection.
			Caret.State.UnderSelection = false;
			InputHandler.ProcessChar(ch);
			UpdateView();
		}
		public void ProcessMouseDown(MouseEventArgs e) {
			if(e.Button != MouseButtons.Left)
				return;
			// A double click selects the word; any other click count places the caret and starts a
			// drag.
			if(e.Clicks == 2)
				InputHandler.SelectCurrentWord();
			else {
				// Shift is read from the live keyboard state, since MouseEventArgs carries no
				// modifier keys.
				Caret.State.UnderSelection = (Control.ModifierKeys & Keys.Shift) != 0;
				InputHandler.SetCharIndexByPosition(e.Location, true);
				dragging = true;
			}
			Invalidate();
		}
		public void ProcessMouseMove(MouseEventArgs e) {
			if(!dragging)
				return;
			Caret.State.UnderSelection = true;
			InputHandler.SetCharIndexByPosition(e.Location, true);
			Invalidate();
		}
		public void ProcessMouseUp(MouseEventArgs e) {
			dragging = false;
			Caret.State.UnderSelection = false;
		}
		/// <summary>
		/// Paints into the animator's bitmap: background, each line's text and selection, and the
		/// caret while focused.
		/// </summary>
		public void Paint(Graphics graphics, bool focused) {
			// Layout is checked first, so a paint after a text change never uses stale line
			// positions.
			CheckViewInfo();
			Control control = Owner.Instance;
			Bitmap bitmap = Animator.GetBitmap(control.ClientSize);
			using(Graphics g = Graphics.FromImage(bitmap)) {
				GraphicsCache cache = new GraphicsCache(g);
				cache.FillRectangle(control.BackColor, control.ClientRectangle);
				Rectangle area = ViewInfo.TextAreaBounds;
				// Everything after the background fill is clipped to the text area, keeping text
				// and caret off the padding and the scroll bar strip.
				g.SetClip(area);
				using(StringFormat format = new StringFormat()) {
					ViewInfo.ConfigureStringFormat(format);
					foreach(DocumentLine line in Document.Lines)
						TextProvider.DrawLine(cache, line, format, control.ForeColor);
				}
				if(focused) {
					Point caret = Caret.Position;
					// The caret column is clamped into the area: with Left 2, Right 98 and caret.X
					// 120, the line is drawn at x 97.
					int x = Math.Max(area.Left, Math.Min(area.Right - 1, caret.X));
					// The caret is as tall as the font of the line it stands on.
					g.DrawLine(SystemPens.WindowText, x, caret.Y, x, caret.Y + Document.Lines[Caret.State.LineIndex].FontHeight);
				}
			}
			graphics.DrawImage(bitmap, 0, 0);
		}
	}
	/// <summary>
	/// Knows where the caret stood after the last edit; there is no undo command.
	/// </summary>
	public class UndoManager {
		/// <summary>
		/// -1 for both means no edit has been recorded yet; Reset returns to that.
		/// </summary>
		int charIndex = -1, lineIndex = -1;
		/// <summary>
		/// True only when both indexes match the last recorded edit.
		/// </summary>
		public bool IsInCurrentState(int charIndex, int lineIndex) {
			return this.charIndex == charIndex && this.lineIndex == lineIndex;
		}
		public void Reset() {
			charIndex = lineIndex = -1;
		}
		internal void SetState(int charIndex, int lineIndex) {
			this.charIndex = charIndex;
			this.lineIndex = lineIndex;
		}
	}
	/// <summary>
	/// Keeps the bitmap the controller paints into.
	/// </summary>
	public class TextEditAnimator {
		Bitmap bitmap;
		/// <summary>
		/// One bitmap is reused while the size holds; a zero dimension becomes 1 because a Bitmap
		/// cannot be zero wide or high, so Size(0, 20) gives a 1 by 20 bitmap.
		/// </summary>
		internal Bitmap GetBitmap(Size size) {
			if(bitmap == null || bitmap.Size != size) {
				ReleaseAnimationBitmaps();
				bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
			}
			return bitmap;
		}
		public void ReleaseAnimationBitmaps() {
			bitmap?.Dispose();
			bitmap = null;
		}
	}
}
