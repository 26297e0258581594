using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.XtraEditors.TextEditController.Caret;

namespace DevExpress.XtraEditors.TextEditController {
	/// <summary>
	/// The editor's text as lines. Every edit goes through Replace, which puts the caret after
	/// what it inserted and tells the controller.
	/// </summary>
	public class Document {
		public Document(TextEditController owner) {
			Owner = owner;
			Lines = new List<DocumentLine> { new DocumentLine(this, string.Empty) };
		}
		public TextEditController Owner { get; private set; }
		public List<DocumentLine> Lines { get; private set; }
		public int LinesCount { get { return Lines.Count; } }
		public bool HasText { get { return Lines.Count > 1 || Lines[0].Length > 0; } }
		public bool IsDirty { get; set; } = true;
		public bool IsDirectXMode { get; set; }
		public int MaxLineWidth { get; set; }
		internal string Text { get { return string.Join("\r\n", Lines.Select(line => line.Text)); } }
		internal static string[] Split(string text) {
			return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}
		/// <summary>
		/// A silent document raises no TextChanged; keepCaret leaves the controller's caret alone.
		/// </summary>
		public void SetText(string text, bool silent, bool keepCaret) {
			Lines = Split(text).Select(line => new DocumentLine(this, line)).ToList();
			IsDirty = true;
			if(!keepCaret) {
				Owner.Caret.State.Place(0, 0);
				Owner.UndoManager.Reset();
			}
			if(!silent)
				Owner.RaiseTextChanged();
		}
		public void InsertChar(int lineIndex, int charIndex, char ch, bool moveCaret) {
			Replace(lineIndex, charIndex, lineIndex, charIndex, new[] { ch.ToString() }, moveCaret);
		}
		public void InsertLineBreak(int lineIndex, int charIndex) {
			Replace(lineIndex, charIndex, lineIndex, charIndex, new[] { string.Empty, string.Empty }, true);
		}
		/// <summary>
		/// backspace tells which key removed the text; both leave the caret where the text was.
		/// </summary>
		public void RemoveString(int startLine, int startIndex, int endLine, int endIndex, bool backspace) {
			Replace(startLine, startIndex, endLine, endIndex, new[] { string.Empty }, true);
		}
		public void CommitChange(int startLine, int startIndex, int endLine, int endIndex, Document inserted) {
			Replace(startLine, startIndex, endLine, endIndex, inserted.Lines.Select(line => line.Text).ToArray(), true);
		}
		public void Append(string text) {
			int last = LinesCount - 1;
			Replace(last, Lines[last].Length, last, Lines[last].Length, Split(text), true);
		}
		void Replace(int startLine, int startIndex, int endLine, int endIndex, string[] texts, bool moveCaret) {
			string head = Lines[startLine].Text.Substring(0, Clamp(startIndex, Lines[startLine].Length));
			string tail = Lines[endLine].Text.Substring(Clamp(endIndex, Lines[endLine].Length));
			List<DocumentLine> added = texts.Select(text => new DocumentLine(this, text)).ToList();
			int last = added.Count - 1;
			added[0].Text = head + added[0].Text;
			int caretIndex = added[last].Length;
			added[last].Text += tail;
			Lines.RemoveRange(startLine, endLine - startLine + 1);
			Lines.InsertRange(startLine, added);
			IsDirty = true;
			if(moveCaret)
				Owner.OnEdit(startLine + last, caretIndex);
		}
		static int Clamp(int index, int length) {
			return System.Math.Max(0, System.Math.Min(index, length));
		}
		/// <summary>
		/// The line whose rows hold y (document coordinates); the first or last line above or below the text.
		/// </summary>
		public DocumentLine GetLineByTop(int y, out int index) {
			for(index = 0; index < Lines.Count - 1; index++) {
				if(y < GetLineBottom(index))
					break;
			}
			return Lines[index];
		}
		public int GetLineBottom(int index) {
			return Lines[index].Top + Lines[index].Size.Height;
		}
	}
	public class DocumentLine {
		readonly Document document;
		string text;
		internal DocumentLine(Document document, string text) {
			this.document = document;
			Text = text;
		}
		public string Text { get { return text; } set { text = value; IsDirty = true; } }
		public int Length { get { return text.Length; } }
		public int Top { get; set; }
		public Size Size { get; set; }
		public int FontHeight { get; set; }
		public int SubLineCount { get; set; } = 1;
		internal int[] RowStarts { get; set; } = { 0 };
		public Block[] Blocks { get; set; }
		public bool IsDirty { get; set; }
		public bool ContainsSelection { get { return GetSelection(out int start, out int length); } }
		public int SelectionStart { get { GetSelection(out int start, out int length); return start; } }
		public int SelectionLength { get { GetSelection(out int start, out int length); return length; } }
		/// <summary>
		/// This line's part of the caret selection. When the caret stands before its anchor the
		/// start is the part's right end and the length is negative.
		/// </summary>
		bool GetSelection(out int start, out int length) {
			start = -1;
			length = 0;
			CaretState state = document.Owner.Caret.State;
			int index = document.Lines.IndexOf(this);
			if(!state.ContainsSelection || index < 0)
				return false;
			int anchorLine = state.SelectionStartLine, anchorChar = state.SelectionStartChar;
			int caretLine = state.LineIndex, caretChar = state.GetLeadingCharIndex();
			bool backward = caretLine < anchorLine || (caretLine == anchorLine && caretChar < anchorChar);
			int firstLine = backward ? caretLine : anchorLine, lastLine = backward ? anchorLine : caretLine;
			if(index < firstLine || index > lastLine)
				return false;
			int low = index == firstLine ? (backward ? caretChar : anchorChar) : 0;
			int high = index == lastLine ? (backward ? anchorChar : caretChar) : Length;
			start = backward ? high : low;
			length = backward ? low - high : high - low;
			return true;
		}
	}
	public class Block {
		public int StartIndex { get; set; }
		public int Length { get; set; }
		public bool AllowNavigation { get; set; }
	}
}
