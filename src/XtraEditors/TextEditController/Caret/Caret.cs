using System.Drawing;

namespace DevExpress.XtraEditors.TextEditController.Caret {
	/// <summary>
	/// Where the caret stands, and the selection's anchor. A move under selection keeps (or
	/// sets) the anchor; any other move drops the selection.
	/// </summary>
	public class CaretState {
		readonly TextEditController controller;
		int lineIndex, charIndex, anchorLine = -1, anchorChar;
		public CaretState(TextEditController controller) {
			this.controller = controller;
		}
		public bool Trailing { get; private set; }
		public bool UnderSelection { get; set; }
		public int SavedCharIndex { get; private set; }
		public int LineIndex { get { return lineIndex; } set { BeforeMove(); lineIndex = value; } }
		public int CharIndex { get { return charIndex; } set { BeforeMove(); charIndex = value; Trailing = false; } }
		public void SetCharIndex(int index, bool trailing) {
			BeforeMove();
			charIndex = index;
			Trailing = trailing;
		}
		public int GetLeadingCharIndex() {
			return Trailing ? charIndex + 1 : charIndex;
		}
		public void SaveCharIndex() {
			SavedCharIndex = GetLeadingCharIndex();
		}
		void BeforeMove() {
			if(!UnderSelection)
				ClearSelection();
			else if(anchorLine < 0) {
				anchorLine = lineIndex;
				anchorChar = GetLeadingCharIndex();
			}
		}
		public void ClearSelection() {
			anchorLine = -1;
		}
		public bool ContainsSelection { get { return anchorLine >= 0; } }
		public int SelectionStartLine { get { return anchorLine; } }
		public int SelectionEndLine { get { return ContainsSelection ? lineIndex : -1; } }
		internal int SelectionStartChar { get { return anchorChar; } }
		public void SelectAll(bool reversed) {
			int lastLine = controller.Document.LinesCount - 1, lastChar = controller.Document.Lines[lastLine].Length;
			Place(reversed ? 0 : lastLine, reversed ? 0 : lastChar);
			anchorLine = reversed ? lastLine : 0;
			anchorChar = reversed ? lastChar : 0;
		}
		/// <summary>
		/// Puts the caret after an edit: no selection, not trailing.
		/// </summary>
		internal void Place(int line, int index) {
			anchorLine = -1;
			lineIndex = line;
			charIndex = index;
			Trailing = false;
		}
	}
	public class TextCaret {
		readonly TextEditController controller;
		public TextCaret(TextEditController controller) {
			this.controller = controller;
			State = new CaretState(controller);
		}
		public CaretState State { get; private set; }
		public Point Position { get; private set; }
		public void SetPosition(int x, int y) {
			Position = new Point(x, y);
		}
		public void SetToStart() {
			Rectangle area = controller.ViewInfo.TextAreaBounds;
			Position = controller.IsRightToLeft ? new Point(area.Right, area.Top) : area.Location;
		}
	}
}
