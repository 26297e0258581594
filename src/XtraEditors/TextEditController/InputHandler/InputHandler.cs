/*
 * Turns caret keys, deletion, clipboard commands and typed characters into changes of the
 * controller's caret state and document. It also converts between client points and (line, char)
 * caret positions through the controller's text provider. Most public methods only update the
 * caret's line, char index and trailing flag. Then UpdateCaretPosition, SetCPbyChar or
 * SetCaretPositionCore turns that state into a pixel position, and the last of these also scrolls
 * the view so the caret stays visible. All document, view and caret state is reached through the
 * owner's EditController on every access. The handler itself keeps only the direction-toggle
 * fields. The flat character index methods count every line break as two characters.
 */
using DevExpress.Data.Utils;
using DevExpress.Portable.Input;
using DevExpress.Utils.Controls;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mdi;
using DevExpress.XtraEditors.Senders;
using DevExpress.XtraEditors.TextEditController.Caret;
using DevExpress.XtraEditors.TextEditController.Rendering.Uniscribe;
using DevExpress.XtraEditors.TextEdit;
using DevExpress.XtraEditors.ViewInfo;
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.TextEditController.InputHandler {
    internal class InputHandler {
        /// <summary>
        /// Sentinel point, far outside any text area; SetCharIndexByPosition ignores a position
        /// equal to it.
        /// </summary>
        internal static readonly Point InvalidPoint = new Point(-1000, -1000);
        readonly ITextEditControllerOwner owner;
        /// <summary>
        /// Null until AllowUpdateRightToLeft is first read, then holds the cached result of the
        /// installed input languages query.
        /// </summary>
        bool? allowUpdateRightToLeft;
		/// <summary>
		/// On a direction switch, CheckTextDirection chooses left-to-right when this is true and
		/// right-to-left when it is false.
		/// </summary>
		internal bool LastLeftShiftPressed;
		/// <summary>
		/// Stays null until CheckTextDirection first applies a direction.
		/// </summary>
		internal bool? IsRightToLeft;
		/// <summary>
		/// Set only by a key-down of exactly Ctrl+Shift and cleared by any other key-down, so a
		/// key-up switches direction only when nothing else was pressed in between.
		/// </summary>
		bool canUpdateDirection;

		public InputHandler(ITextEditControllerOwner owner) {
			this.owner = owner;
		}
        internal TextEditController Controller { get { return owner.EditController; } }
		protected Document Document { get { return Controller.Document; } }
		protected TextEditControllerViewInfo ViewInfo { get { return Controller.ViewInfo; } }
		protected internal CaretState CaretState { get { return Controller.Caret.State; } }
        #region Navigate
        /// <summary>
        /// If a selection exists and the caret is not extending it, the caret collapses to the
        /// selection's logical end: selStart 5, selLength 3 gives char 8, while selStart 5,
        /// selLength -3 (a backward selection) gives char 5. Otherwise the caret moves one visual
        /// step right, or one word with Ctrl.
        /// </summary>
        public void ProcessRightButton(int lineIndex, int selStart, int selLength, bool hasControlModifier) {
			if(!CaretState.UnderSelection && selStart > -1 && selLength != 0) {
				CaretState.LineIndex = lineIndex;
				CaretState.CharIndex = selLength < 0 ? selStart : selStart + selLength;
			}
			else {
				MoveCaretToTheRight(hasControlModifier);
			}
			// The undo manager is reset whenever it does not report the new leading char index and
			// line as its current state.
			if(!Controller.UndoManager.IsInCurrentState(CaretState.GetLeadingCharIndex(), CaretState.LineIndex)) {
				Controller.UndoManager.Reset();
			}
		}
		public void MoveCaretToTheRight(bool hasControlModifier) {
			// In right-to-left text the visual right side holds lower indexes, so moving right
			// decreases the char index.
			if(Controller.IsRightToLeft) {
				DecrementCharIndex(hasControlModifier);
			}
			else {
				IncrementCharIndex(hasControlModifier);
			}
		}
		/// <summary>
		/// Mirror of ProcessRightButton that collapses to the logical start: selStart 5, selLength
		/// 3 gives char 5, while selStart 5, selLength -3 gives char 2.
		/// </summary>
		public void ProcessLeftButton(int lineIndex, int selStart, int selLength, bool hasControlModifier) {
			if(!CaretState.UnderSelection && selStart > -1 && selLength != 0) {
				CaretState.LineIndex = lineIndex;
				CaretState.CharIndex = selLength < 0 ? selStart + selLength : selStart;
			}
			else {
				MoveCaretToTheLeft(hasControlModifier);
			}
			if(!Controller.UndoManager.IsInCurrentState(CaretState.GetLeadingCharIndex(), CaretState.LineIndex)) {
				Controller.UndoManager.Reset();
			}
		}
		public void MoveCaretToTheLeft(bool hasControlModifier) {
			if(Controller.IsRightToLeft) {
				IncrementCharIndex(hasControlModifier);
			}
			else {
				DecrementCharIndex(hasControlModifier);
			}
		}
		public void ProcessUpButton() {
			CaretState.SaveCharIndex();
			ProcessLineNavigateCore(true);
		}
		/// <summary>
		/// Finds the caret's pixel point and moves it one visual row up or down. It nudges X by one
		/// pixel and hit-tests that point, so the new char index comes from layout rather than from
		/// counting characters. A wrapped line's height is split evenly across its sub-lines: a
		/// 60-pixel line with 3 sub-lines gives 20, so from y=100 up goes to 81 and down goes to
		/// 121.
		/// </summary>
		void ProcessLineNavigateCore(bool navigateUp) {
			using(StringFormat lineFormat = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(lineFormat);
				DocumentLine source = Document.Lines[CaretState.LineIndex];
				Point location = Controller.TextProvider.GetCPByChar(source, lineFormat, CaretState.CharIndex, CaretState.Trailing);
				int sourceHeight = source.Size.Height;
				if(source.SubLineCount > 1) {
					sourceHeight /= source.SubLineCount;
				}
				location.Y = navigateUp ? location.Y - sourceHeight + 1 : location.Y + sourceHeight + 1;
				// X is nudged one pixel off the caret position: left when it sits exactly on the
				// text area's left edge, right otherwise.
				if(location.X == ViewInfo.TextAreaBounds.X) {
					location.X--;
				}
				else {
					location.X++;
				}
				SetCharIndexByPosition(location, false);
			}	
		}
		/// <summary>
		/// The undo manager is reset after paging only in multiline mode.
		/// </summary>
		public void ProcessPageButton(bool navigateUp) {
			CaretState.SaveCharIndex();
			ProcessPageNavigateCore(navigateUp);
			if(Controller.Multiline) {
				Controller.UndoManager.Reset();
			}
		}
		void ProcessPageNavigateCore(bool navigateUp) {
			// Paging does nothing while all text fits vertically in the text area.
			if(ViewInfo.TextBounds.Height <= ViewInfo.TextAreaBounds.Height) {
				return;
			}
			using(StringFormat lineFormat = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(lineFormat);
				int lineIndex = CaretState.LineIndex;
				DocumentLine source = Document.Lines[lineIndex];
				Point location = Controller.TextProvider.GetCPByChar(source, lineFormat, CaretState.CharIndex, CaretState.Trailing);
				VScrollBar scroll = ViewInfo.ScrollInfo.VScroll;
				if(scroll == null) {
					return;
				}
				int value = scroll.Value;
				// Caret updates are locked while the scroll value changes, and the finally block
				// unlocks them even if setting the value throws.
				Controller.LockUpdateCaret();
				try {
					if(navigateUp) {
						scroll.Value = Math.Max(0, scroll.Value - ViewInfo.TextAreaBounds.Height);
					}
					else {
						// Scrolls by one text area height, clamped to [0, TextBounds.Height -
						// TextAreaBounds.Height]. With text 1000, area 200 and value 750, maxValue
						// is 800, so the value becomes 800 instead of 950.
						int maxValue = Math.Max(0, ViewInfo.TextBounds.Height - ViewInfo.TextAreaBounds.Height);
						scroll.Value = Math.Min(scroll.Value + ViewInfo.TextAreaBounds.Height, maxValue);
					}
				}
				finally {
					Controller.UnlockUpdateCaret();
				}
				// If the scrollbar did not move (already at an end), the caret jumps to the
				// document start or end as with Ctrl+Home/End.
				if(value == scroll.Value) {
					ProcessEndHomeButton(navigateUp, true);
					return;
				}
				// The caret's point, taken before scrolling, is hit-tested again after the content
				// has moved under it, so the caret lands about a page away. If it stays on the
				// same line, it falls back to the document start or end.
				location.Y++;
				location.X = Controller.IsRightToLeft ? location.X - 1 : location.X + 1;
				SetCharIndexByPosition(location, false);
				if(lineIndex == CaretState.LineIndex) {
					ProcessEndHomeButton(navigateUp, true);
				}
			}
		}
		public void ProcessDownButton() {
			CaretState.SaveCharIndex();
			ProcessLineNavigateCore(false);
		}
		/// <summary>
		/// A letter, a digit or a nonspacing mark counts as part of a word; GetWordStartIndex,
		/// GetWordEndIndex and SelectCurrentWord use this rule.
		/// </summary>
		protected virtual bool IsWordChar(char symbol) {
			return char.IsLetterOrDigit(symbol)  || char.GetUnicodeCategory(symbol) == UnicodeCategory.NonSpacingMark;
		}
		/// <summary>
		/// Moves the caret one cluster left in logical order, or to a word start with Ctrl. A null
		/// line text moves to the previous line at char 0.
		/// </summary>
		void DecrementCharIndex(bool hasControlModifier) {
			int lineIndex = CaretState.LineIndex;
			DocumentLine source = Document.Lines[lineIndex];
			string text = source.Text;
			if(text == null) {
				DecrementLineIndex();
				CaretState.CharIndex = 0;
				return;
			}
			int length = source.Length;
			int charIndex = CaretState.GetLeadingCharIndex();
			int nextCharIndex = charIndex - 1;
			if(!string.IsNullOrEmpty(text)) {
				// The index is clamped so a caret at char 0 (nextCharIndex -1) reads text[0]
				// instead of going out of range.
				char ch = text[Math.Min(Math.Max(nextCharIndex, 0), source.Length - 1)];
				// Stepping back onto a low surrogate takes one more step, so the caret lands
				// before the high surrogate. In "a" followed by an emoji pair (length 3), caret 3
				// gives nextCharIndex 2, then 1.
				if(char.IsLowSurrogate(ch)) {
					nextCharIndex--;
				}
				UnicodeCategory category = Char.GetUnicodeCategory(ch);
				// If the char at that position is a combining mark, one more step back is taken so
				// the caret is not left between a mark and its base; only one mark is skipped.
				if(category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark) {
					nextCharIndex--;
				}
			}
			int startSearchIndex = nextCharIndex;
			if(hasControlModifier) {
				startSearchIndex = GetWordStartIndex(text, startSearchIndex, length);
			}
			// A negative index wraps to the end of the previous line only when the plain step
			// itself went past char 0. When only the word search ran off the start (nextCharIndex
			// still 0 or more), or when on the first line, the caret stops at char 0.
			if(startSearchIndex < 0) {
				if(lineIndex == 0 || nextCharIndex >= 0) {
					startSearchIndex = 0;
				}
				else {
					lineIndex = GetPreviousVisibleLineIndex(lineIndex);
					source = Document.Lines[lineIndex];
					startSearchIndex = source.Length;
				}
			}
			if(startSearchIndex < source.Length) {
				Block block = GetDocumentBlock(source, startSearchIndex);
				// A caret landing inside a block that disallows navigation is snapped to the
				// block's start, so the block is passed over as a unit.
				if(block != null && !block.AllowNavigation && (startSearchIndex < (block.StartIndex + block.Length))) {
					startSearchIndex = block.StartIndex;
				}
			}
            CaretState.CharIndex = startSearchIndex;
			CaretState.LineIndex = lineIndex;
		}
		protected virtual int GetPreviousVisibleLineIndex(int lineIndex) {
			return lineIndex - 1;
		}
		/// <summary>
		/// Returns the first block whose range [StartIndex, StartIndex + Length - 1] contains
		/// index, or null when the line has no blocks or none covers it.
		/// </summary>
		Block GetDocumentBlock(DocumentLine line, int index) {
			Block[] blocks = line.Blocks;
			if(blocks == null) return null;
			for(int i = 0; i < blocks.Length; i++) {
				Block block = blocks[i];
				if(block.StartIndex <= index && block.StartIndex + block.Length - 1 >= index) {
					return block;
				}
			}
			return null;
		}
		/// <summary>
		/// Moves the caret one cluster right in logical order, or to a word end with Ctrl. A null
		/// line text moves to the next line at char 0.
		/// </summary>
		void IncrementCharIndex(bool hasControlModifier) {
			int lineIndex = CaretState.LineIndex;
			DocumentLine source = Document.Lines[lineIndex];
			string text = source.Text;
			if(text == null) {
				IncrementLineIndex();
				CaretState.CharIndex = 0;
				return;
			}
			int length = source.Length;
			int charIndex = CaretState.GetLeadingCharIndex();
            if(!string.IsNullOrEmpty(text)) {
                char ch = text[Math.Min(charIndex, text.Length - 1)];
                // A high surrogate under the caret makes the step two chars, and a combining mark
                // after it adds one more, so a pair or base+mark is crossed in one press.
                if(char.IsHighSurrogate(ch)) {
                    charIndex++;
                }
                char nextChar = text[Math.Min(charIndex + 1, text.Length - 1)];
                UnicodeCategory category = Char.GetUnicodeCategory(nextChar);
                if(category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark) {
                    charIndex++;
                }
            }
			int nextCharIndex = charIndex + 1;
			if(hasControlModifier) {
				nextCharIndex = GetWordEndIndex(text, nextCharIndex - 1, length);
			}
			// Going past the line's end moves to char 0 of the next visible line, except on the
			// last line, where the caret stays at the line length.
			if(nextCharIndex > length) {
				if(lineIndex >= (Document.LinesCount - 1)) {
					nextCharIndex = length;
				}
				else {
					lineIndex = GetNextVisibleLineIndex(lineIndex);
					nextCharIndex = 0;
				}
			}
			CaretState.LineIndex = lineIndex;
			if(nextCharIndex < source.Length) {
				Block block = GetDocumentBlock(source, nextCharIndex);
				if(block != null && !block.AllowNavigation && nextCharIndex > block.StartIndex) {
					// Landing inside a non-navigable block past its start places the caret
					// trailing on the block's last char, which is just after the block.
					CaretState.SetCharIndex(block.StartIndex + block.Length - 1, true);
					return;
				}
			}
			CaretState.CharIndex = nextCharIndex;
		}
		protected virtual int GetNextVisibleLineIndex(int lineIndex) {
			return lineIndex + 1;
		}
		/// <summary>
		/// Scans backward from charIndex. It skips whitespace until a word starts and stops at the
		/// first whitespace or non-word char inside it, returning the index after that char but
		/// never more than charIndex. For "ab cd" from 4 it returns 3. From 2 it runs off the start
		/// and returns -1, which DecrementCharIndex clamps to 0. A lone punctuation char at
		/// charIndex returns charIndex itself.
		/// </summary>
		protected virtual int GetWordStartIndex(string text, int charIndex, int length) {
			bool inWord = false;
			int index = charIndex;
			for(; index >= 0; index--) {
				if(index >= length)
					continue;
				char curChar = text[index];				
				bool isWhiteSpace = char.IsWhiteSpace(curChar);
				if(isWhiteSpace && !inWord)
					continue;
				inWord = true;
				if(isWhiteSpace || !IsWordChar(curChar)) {	
					index = Math.Min(charIndex, index + 1);
					break;
				}
			}
			return index;
		}
		/// <summary>
		/// Scans forward from charIndex and returns the first non-space after a run of whitespace
		/// that follows non-space, so trailing spaces are included. A non-word char stops the scan
		/// at least one past charIndex; the end of text returns length. For "ab cd" from 0 it
		/// returns 3; for "a.b" from 0 it returns 1.
		/// </summary>
		protected virtual int GetWordEndIndex(string text, int charIndex, int length) {
			bool nonSpaceFound = false;
			bool lastIsWordChar = false;
			int position = charIndex;
			for(; position < length; position++) {
				char curChar = text[position];
				if(char.IsWhiteSpace(curChar)) {
					if(lastIsWordChar)
						nonSpaceFound = true;
				}
				else {
					lastIsWordChar = true;
					if(nonSpaceFound)
						break;
					if(!IsWordChar(curChar)) {
						position = Math.Max(charIndex + 1, position);
						break;
					}
				}
			}
			return position;
		}
		void DecrementLineIndex() {
			CaretState.LineIndex = Math.Max(GetPreviousVisibleLineIndex(CaretState.LineIndex), 0);
		}
		/// <summary>
		/// Clamped to the last line.
		/// </summary>
		void IncrementLineIndex() {
			CaretState.LineIndex = Math.Min(GetNextVisibleLineIndex(CaretState.LineIndex), Document.LinesCount - 1);
		}
		/// <summary>
		/// Ctrl+Home/End go to the document start or end. Without word wrap, Home uses
		/// GetHomeIndexSimple and End uses the line length. With word wrap, the caret's visual row
		/// is hit-tested at x=-1 and at the control width to find both visual ends.
		/// </summary>
		public void ProcessEndHomeButton(bool isHome, bool hasControlModifier) {
			if(hasControlModifier) {
				if(isHome) {
					CaretState.LineIndex = 0;
					CaretState.CharIndex = 0;
				}
				else {
					int lineIndex = Document.LinesCount - 1;
					CaretState.CharIndex = Document.Lines[lineIndex].Length;
					CaretState.LineIndex = lineIndex;
				}
				return;
			}
			if(!Controller.WordWrap) {
				if(isHome) {
					CaretState.CharIndex = GetHomeIndexSimple();
				}
				else {
					CaretState.CharIndex = Document.Lines[CaretState.LineIndex].Length;
				}
				return;
			}
			using(StringFormat lineFormat = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(lineFormat);
				int lineIndex = CaretState.LineIndex;
				DocumentLine source = Document.Lines[lineIndex];
				Point location = Controller.TextProvider.GetCPByChar(source, lineFormat, CaretState.CharIndex, CaretState.Trailing);
				// Y+1 keeps the hit test inside the caret's own sub-line.
				location.Y += 1;
				location.X = -1;
				bool leftTrailing, rightTrailing;
				int leftSideCharIndex = GetCharIndexByPosition(source, lineIndex, location, false, out leftTrailing);
				location.X = Controller.Owner.Instance.Width;
				int rightSideCharIndex = GetCharIndexByPosition(source, lineIndex, location, false, out rightTrailing);
				// These comparison values are taken before the surrogate and mark adjustments
				// below. A trailing hit counts as the next index, so Home can pick the lower
				// logical end and End the higher one whichever visual side each lies on, which
				// matters in right-to-left text.
				int leftResultCharIndex = leftTrailing ? (leftSideCharIndex + 1) : leftSideCharIndex;
				int rightResultCharIndex = rightTrailing ? (rightSideCharIndex + 1) : rightSideCharIndex;
				// A trailing hit on a high surrogate, or before a combining mark, moves the index
				// onto the cluster's last char so the trailing caret sits after the whole cluster.
				if(leftTrailing) {
					char ch = source.Text[Math.Min(leftSideCharIndex, source.Length - 1)];
					if(char.IsHighSurrogate(ch))
						leftSideCharIndex++;
					char nextChar = source.Text[Math.Min(leftSideCharIndex + 1, source.Text.Length - 1)];
					var category = char.GetUnicodeCategory(nextChar);
					if(category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark) {
						leftSideCharIndex++;
					}
				}
				if(rightTrailing) {
					char ch = source.Text[Math.Min(rightSideCharIndex, source.Length - 1)];
					if(char.IsHighSurrogate(ch))
						rightSideCharIndex++;
					char nextChar = source.Text[Math.Min(rightSideCharIndex + 1, source.Text.Length - 1)];
					var category = char.GetUnicodeCategory(nextChar);
					if(category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark) {
						rightSideCharIndex++;
					}
				}
				if(isHome) {
					if(leftResultCharIndex < rightResultCharIndex)
						CaretState.SetCharIndex(leftSideCharIndex, leftTrailing);
					else
						CaretState.SetCharIndex(rightSideCharIndex, rightTrailing);
				}
				else {
					if(leftResultCharIndex > rightResultCharIndex)
						CaretState.SetCharIndex(leftSideCharIndex, leftTrailing);
					else
						CaretState.SetCharIndex(rightSideCharIndex, rightTrailing);
				}
			}
		}
		/// <summary>
		/// Hook for the non-wrapped Home position; it is char 0 here.
		/// </summary>
		protected virtual int GetHomeIndexSimple() {
			return 0;
		}
		#endregion
		#region Delete
		/// <summary>
		/// A selection, if any, is deleted instead. Otherwise the char before the caret is removed.
		/// At the start of a non-first line, the range from the end of the previous line to (line,
		/// 0) is removed, joining the two lines. At the very start, Remove gets the empty range [0,
		/// 0). The view info is recalculated in every case.
		/// </summary>
		public void ProcessBackButton() {
			if(!RemoveSelectedChars()) {
				CaretState.ClearSelection();
				int charIndex = CaretState.GetLeadingCharIndex();
				if(charIndex > 0) {
					Remove(CaretState.LineIndex, true);
				}
				else if(CaretState.LineIndex > 0) {
					int startLine = CaretState.LineIndex - 1;
					int endLine = CaretState.LineIndex;
					int startIndex = Document.Lines[CaretState.LineIndex - 1].Length;
					int endIndex = charIndex;
					Document.RemoveString(startLine, startIndex, endLine, endIndex, true);
				} else {
					Remove(CaretState.LineIndex, true);
				}
			}
			ViewInfo.CalcViewInfo();
		}
		public void ProcessDeleteButton(bool control) {
			if(!RemoveSelectedChars()) {
				CaretState.ClearSelection();
				DocumentLine line = Document.Lines[CaretState.LineIndex];
				if(!control) {
					// At the end of a non-last line, Delete removes the range up to (next line,
					// 0), merging the next line into this one.
					if(CaretState.GetLeadingCharIndex() == line.Length && CaretState.LineIndex < Document.LinesCount - 1) {
						Document.RemoveString(CaretState.LineIndex, line.Length, CaretState.LineIndex + 1, 0, true);
					} else {
						Remove(CaretState.LineIndex, false);
					}
				}
				else {
					// Ctrl+Delete sets UnderSelection, moves the caret to the next word end,
					// resets undo and then deletes whatever selection the caret state reports
					// before repositioning the caret.
					CaretState.UnderSelection = true;
					IncrementCharIndex(true);
					Controller.UndoManager.Reset();
					Controller.InputHandler.RemoveSelectedChars();
					Controller.InputHandler.UpdateCaretPosition();
				}
			}
			ViewInfo.CalcViewInfo();
		}
		#endregion
		#region Clipboard
		/// <summary>
		/// Same path as Paste: the current selection is replaced by value.
		/// </summary>
		public void SetSelectedText(string value) {
			Insert(value);
		}
		/// <summary>
		/// Builds the selected text from the per-line selection data between the first and last
		/// lines touched by the selection. Any start or end index outside its line's text yields an
		/// empty string.
		/// </summary>
		public string GetSelectedText() {
			if(!Document.HasText) {
				return string.Empty;
			}
			int start = Math.Min(CaretState.SelectionStartLine, CaretState.SelectionEndLine);
			int end = Math.Max(CaretState.SelectionStartLine, CaretState.SelectionEndLine);
			// Both selection lines are negative when nothing is selected.
			if(start < 0 && end < 0) {
				return string.Empty;
			}
			string start_text = Document.Lines[start].Text;
			string end_text = Document.Lines[end].Text;
			int start_index = GetSelectionStartCharIndex(start);
			if(start_index < 0 || start_index > start_text.Length) {
				return string.Empty;
			}
			int end_index = GetSelectionEndCharIndex(end);
			if(end_index < 0 || end_index > end_text.Length) {
				return string.Empty;
			}
			if(start == end) {
				// Math.Max keeps the length from going negative when a line's end index is before
				// its start.
				return start_text.Substring(start_index, Math.Max(0, end_index - start_index));
			}
			StringBuilder res = new StringBuilder(128);
			// Lines are joined by "\r\n" on every platform, which matches the two-character break
			// width used by the flat index methods.
			res.Append(start_text.Substring(start_index, start_text.Length - start_index)).Append("\r\n");
			for(int i = start + 1; i < end; i++) {
				res.Append(Document.Lines[i].Text).Append("\r\n");
			}
			res.Append(end_text.Substring(0, end_index));
			return res.ToString();
		}
		public void Cut() {
			if(Copy()) {
				RemoveSelectedChars();
			}
		}
		/// <summary>
		/// Returns false without touching the clipboard when a password char is in use or the
		/// selection is empty. Any exception from the clipboard is swallowed and reported as false.
		/// Cut removes the selection only when this returns true.
		/// </summary>
		public bool Copy() {
			if(Controller.PasswordChar != '\0' || Controller.UseSystemPasswordChar) {
				return false;
			}
			string text = GetSelectedText();
			if(string.IsNullOrEmpty(text)) {
				return false;
			}
			try {
				IPortableDataObject dataObject = new DataObject(text).ToPortable();
				return SafeClipboardWin.Instance.SetDataObject(dataObject, true);
			}
			catch {
				return false;
			}
		}
		/// <summary>
		/// Prefers Unicode text over plain text and returns null when the clipboard is empty or
		/// holds neither format.
		/// </summary>
		protected virtual string GetClipboardTextData() {
			IPortableDataObject dataObject = SafeClipboardWin.Instance.GetDataObject();
			if (dataObject == null) return null;
			if(dataObject.GetDataPresent(DataFormats.UnicodeText)) {
				return dataObject.GetData(DataFormats.UnicodeText) as string;
			}
			if(dataObject.GetDataPresent(DataFormats.Text)) {
				return dataObject.GetData(DataFormats.Text) as string;
			}
			return null;
		}
		public void ClipboardPaste() {
			string text = GetClipboardTextData();
			// A null result pastes nothing; an empty string still goes through Insert, which
			// deletes the selection.
			if(text != null) {
				Paste(text);
			}
		}
		public void Paste(string value) {
			Insert(value);
		}
		public void SelectAll(bool reversed = false) {
			CaretState.SelectAll(reversed);
		}
		/// <summary>
		/// Appends at the document end without consulting or moving the caret.
		/// </summary>
		internal virtual void Append(string text) {
			Document.Append(text);
		}
		#endregion
		#region Caret
		/// <summary>
		/// Places the caret at its current state's pixel point without scrolling. When that point
		/// is the text origin and the control text is empty, the caret is set to its start position
		/// instead.
		/// </summary>
		public void UpdateCaretPosition() {
			int line = CaretState.LineIndex;
			DocumentLine source = Document.Lines[line];
			Point position = GetCPByChar(source, line, CaretState.CharIndex, CaretState.Trailing);
			if(position.X == ViewInfo.TextBounds.X && position.Y == ViewInfo.TextBounds.Y && string.IsNullOrEmpty(Controller.Text)) {
				Controller.Caret.SetToStart();
			}
			else {
				Controller.Caret.SetPosition(position.X, position.Y);
			}
		}
		/// <summary>
		/// Hit-tests the point, stores line, char and trailing in the caret state, and saves the
		/// char index. It then scrolls the view to keep the caret visible and places the caret.
		/// </summary>
		public virtual void SetCharIndexByPosition(Point position, bool isMousePosition) {
			if(position == InvalidPoint) {
				return;
			}
			int lineIndex;
			int charIndex;
			DocumentLine source;
			bool trailing;
			GetCharByPosition(position, isMousePosition, out source, out lineIndex, out charIndex, out trailing);
			CaretState.LineIndex = lineIndex;
			CaretState.SetCharIndex(charIndex, trailing);
			CaretState.SaveCharIndex();
			SetCaretPositionCore(source);
		}
		protected void GetCharByPosition(Point position, bool isMousePosition, out DocumentLine line, out int lineIndex, out int charPosition, out bool trailing) {
			// With Far alignment X is used as is; otherwise it is made relative to TextXPos.
			int correctX = Controller.ActualTextPosition == StringAlignment.Far ? position.X : position.X - ViewInfo.TextXPos;
			Point point = new Point(correctX, position.Y);
			int lineTop = position.Y - ViewInfo.ScrollPosition.Y;
			line = Document.GetLineByTop(lineTop, out lineIndex);
			int minTopPosition = Document.Lines[0].Top + ViewInfo.ScrollPosition.Y;
			int internalLeading = Controller.TextProvider.FontMetrics.InternalLeading;
			// Y is clamped between the first line's top plus scroll and internal leading, and the
			// found line's bottom plus top padding, so points above or below the text still hit a
			// char.
			point.Y = Math.Min(Document.GetLineBottom(lineIndex) + Controller.TopPadding, Math.Max(point.Y, minTopPosition + internalLeading));
			charPosition = GetCharIndexByPosition(line, lineIndex, point, isMousePosition, out trailing);
		}
		internal int GetLineIndexByPosition(Point position) {
			int lineIndex;
			int charIndex;
			DocumentLine line;
			bool trailing;
			GetCharByPosition(position, true, out line, out lineIndex, out charIndex, out trailing);
			return lineIndex;
		}
		/// <summary>
		/// Returns '\0' when no line is hit or the line is empty. A trailing hit reads the next
		/// char, clamped to the last one.
		/// </summary>
		internal char GetCharFromPosition(Point position) {
			if(Document.IsDirty) {
				Controller.CheckViewInfo();
			}
			DocumentLine line;
			int lineIndex;
			int charIndex;
			bool trailing;
			GetCharByPosition(position, true, out line, out lineIndex, out charIndex, out trailing);
			if(line == null) {
				return '\0';
			}
			if(trailing) {
				charIndex++;
			}
			if(string.IsNullOrEmpty(line.Text)) {
				return '\0';
			}
			return line.Text[Math.Min(charIndex, line.Text.Length - 1)];
		}
		/// <summary>
		/// Returns a flat index over the whole text, adding Length + 2 for each line before the hit
		/// line. With lines "ab" and "cde", a hit on 'd' (index 1) gives 1 + 4 = 5. It returns -1
		/// when no line is hit.
		/// </summary>
		internal int GetCharIndexByPosition(Point position) {
			if(Document.IsDirty) {
				Controller.CheckViewInfo();
			}
			DocumentLine line;
			int lineIndex;
			int charIndex;
			bool trailing;
			GetCharByPosition(position, true, out line, out lineIndex, out charIndex, out trailing);
			if(line == null) {
				return -1;
			}
			if(trailing) {
				charIndex++;
			}
			var lines = Document.Lines;
			int count = lines.Count;
			for(int i = 0; i < count; i++) {
				var docLine = lines[i];
				if(docLine == line)
					break;
				charIndex += docLine.Length + 2;
			}
			return charIndex;
		}
		internal int GetLineFromCharIndex(int charIndex, out int length) {
			if(Document.IsDirty) {
				Controller.CheckViewInfo();
			}
			var lines = Document.Lines;
			int count = lines.Count;
			int sum = 0;
			int lineIndex = 0;
			for(int i = 0; i < count; i++) {
				var line = lines[i];
				int lineLength = line.Length;
				sum += lineLength + 2;
				if(sum > charIndex) {
					length = lineLength;
					return lineIndex;
				}
				lineIndex++;
			}
			length = -1;
			return -1;
		}
		internal Point GetPositionFromCharIndex(int charIndex) {
			if(charIndex < 0) {
				return Point.Empty;
			}
			var lines = Document.Lines;
			int count = lines.Count;
			int sum = 0;
			int lineIndex = -1;
			DocumentLine line = null;
			bool ok = false;
			for(int i = 0; i < count; i++) {
				line = lines[i];
				lineIndex = i;
				int length = line.Length;
				if(sum + length >= charIndex) {
					ok = true;
					break;
				}
				sum += length + 2;
			}
			if(line == null || !ok) {
				return Point.Empty;
			}
			if(Document.IsDirty) {
				Controller.CheckViewInfo();
			}
			return GetCPByChar(line, lineIndex, charIndex - sum, false);
		}
		/// <summary>
		/// Flat index of the line's first char, or -1 when lineIndex is outside the line list.
		/// </summary>
		internal int GetFirstCharIndexFromLine(int lineIndex) {
			if(Document.IsDirty) {
				Controller.CheckViewInfo();
			}
			var lines = Document.Lines;
			int count = lines.Count;
			int sum = 0;
			DocumentLine line = null;
			for(int i = 0; i < count; i++) {
				line = lines[i];
				if(i == lineIndex) {
					return sum;
				}
				sum += line.Length + 2;
			}
			return -1;
		}
		internal Point GetCPByChar(DocumentLine line, int lineIndex, int charIndex, bool trailing) {
			// The line state is checked first so the provider measures an up-to-date layout.
			ViewInfo.CheckLineState(line, lineIndex);
			using(StringFormat lineFormat = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(lineFormat);
				return Controller.TextProvider.GetCPByChar(line, lineFormat, charIndex, trailing);
			}
		}
		/// <summary>
		/// An empty or null line always maps to char 0, not trailing. The point is a struct copy,
		/// so subtracting the scroll offset from its Y does not affect the caller.
		/// </summary>
		int GetCharIndexByPosition(DocumentLine line, int lineIndex, Point point, bool isMousePosition, out bool trailing) {
			if(string.IsNullOrEmpty(line.Text)) {
				trailing = false;
				return 0;
			}
			int result;
			using(StringFormat lineFormat = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(lineFormat);
				point.Y -= ViewInfo.ScrollPosition.Y;
				ViewInfo.CheckLineState(line, lineIndex);
				result = Controller.TextProvider.GetCharIndexByPosition(line, lineFormat, point, isMousePosition, out trailing);
			}
			return result;
		}
		#endregion
		/// <summary>
		/// Outputs default to -1, -1 and false, and null is returned when no line lies at the given
		/// Y after removing the vertical scroll.
		/// </summary>
		public virtual Block CalcBlockHitTest(Document document, Point pos, out int lineIndex, out int index, out bool trailing) {
			lineIndex = -1;
			index = -1;
			trailing = false;
			DocumentLine line = document.GetLineByTop(pos.Y - ViewInfo.ScrollPosition.Y, out lineIndex);
			if(line == null) {
				return null;
			}
			using(StringFormat format = new StringFormat()) {
				ViewInfo.ConfigureStringFormat(format);
				ViewInfo.CheckLineState(line, lineIndex);
				return Controller.TextProvider.CalcBlockHitTestCore(line, pos, format, true, false, out index, out trailing);
			}
		}
		public void SetCPbyChar() {
			DocumentLine line = Document.Lines[CaretState.LineIndex];
			if(CaretState.GetLeadingCharIndex() == 0 && CaretState.LineIndex == 0 && string.IsNullOrEmpty(Controller.Text)) {
				Controller.Caret.SetToStart();
				return;
			}
			SetCaretPositionCore(line);
		}
		/// <summary>
		/// Vertical scrolling runs before horizontal, and the caret is placed at the clamped
		/// coordinates they return.
		/// </summary>
		protected void SetCaretPositionCore(DocumentLine source) {
			Point position = GetCPByChar(source, CaretState.LineIndex, CaretState.CharIndex, CaretState.Trailing);
			int y = ScrollVertical(position.Y);
			int x = ScrollHorizontal(position.X);
			Controller.Caret.SetPosition(x, y);
		}
		/// <summary>
		/// If the caret's Y is above the text area, the view scrolls and the returned Y is the area
		/// top. If the caret line's font height reaches below the bottom, the view scrolls and the
		/// returned Y is the bottom minus the font height. With alignTop the overshoot is taken
		/// from Y itself rather than from the bottom.
		/// </summary>
		protected virtual int ScrollVertical(int y, bool alignTop = false) {
			DocumentLine line = Document.Lines[CaretState.LineIndex];
			int top = ViewInfo.TextAreaBounds.Top;
			if(y < top) {
				int textYPos = ViewInfo.TextYPos;
				int diff = y - top;
				int maxDiff = textYPos - diff - top;
				y = top;
				ViewInfo.ScrollVertical(maxDiff);
			}
			else if(y + line.FontHeight > ViewInfo.TextAreaBounds.Bottom) {
				int textYPos = ViewInfo.TextYPos;
				int diff = y;
				if(!alignTop) {
					diff -= ViewInfo.TextAreaBounds.Bottom;
					diff += line.FontHeight;
				}
				int maxDiff = textYPos - diff - top;
				y = ViewInfo.TextAreaBounds.Bottom - line.FontHeight;
				ViewInfo.ScrollVertical(maxDiff);
			}
			ViewInfo.UpdateBounds();
			return y;
		}
		/// <summary>
		/// Scrolls when the caret's X leaves the text area and clamps the returned X to the edge it
		/// crossed. With Far alignment it clamps to the edge itself; otherwise it clamps one pixel
		/// outside it (Right + 1 or Left - 1). TextXPos is resynced from the horizontal scroll
		/// position in every case.
		/// </summary>
		int ScrollHorizontal(int x) {
			if(Controller.ActualTextPosition == StringAlignment.Far) {
				if(x > ViewInfo.TextAreaBounds.Right) {
					int diff = -ViewInfo.TextXPos + x + 1;
					x = ViewInfo.TextAreaBounds.Right;
					ViewInfo.Scroll(diff);
				}
				if(x < ViewInfo.TextAreaBounds.Left) {
					int diff = -ViewInfo.TextXPos + x + ViewInfo.TextAreaBounds.Width;
					x = ViewInfo.TextAreaBounds.Left;
					ViewInfo.Scroll(diff);
				}
			}
			else {
				if(x > ViewInfo.TextAreaBounds.Right) {
					int diffX = ViewInfo.TextXPos - x + ViewInfo.TextAreaBounds.Width - ViewInfo.TextAreaBounds.Left;
					x = ViewInfo.TextAreaBounds.Right + 1;
					ViewInfo.Scroll(diffX);
				}
				if(x < ViewInfo.TextAreaBounds.Left) {
					int curXPos = ViewInfo.TextXPos - ViewInfo.TextAreaBounds.Left;
					int curX = x - ViewInfo.TextAreaBounds.Left;
					int diff = curXPos - curX;
					x = ViewInfo.TextAreaBounds.Left - 1;
					ViewInfo.Scroll(diff);
				}
			}
			ViewInfo.TextXPos = ViewInfo.ScrollPosition.X;
			ViewInfo.UpdateBounds();
			return x;
		}
		public bool RecalcLines(GraphicsCache cache) {
			return RecalcLines(cache, Controller.Document, Controller.TextProvider);
		}
		/// <summary>
		/// The DirectX mode flag is copied from the cache even when nothing is recalculated. The
		/// dirty flag is cleared before the provider measures all lines, and true means a
		/// recalculation happened and MaxLineWidth was updated.
		/// </summary>
		protected internal bool RecalcLines(GraphicsCache cache, Document document, UniscribeTextProvider provider) {
			document.IsDirectXMode = cache.UseDirectXPaint;
			if(!document.IsDirty) {
				return false;
			}
			document.IsDirty = false;
			int maxWidth = provider.Calculate(cache, document.Lines);
			document.Owner.ViewInfo.UpdateSelectionState = UpdateSelectionState.Default;
			document.MaxLineWidth = maxWidth;
			return true;
		}
		/// <summary>
		/// Marks one line dirty inside a graphics cache action and recomputes the document's max
		/// line width from the previous value.
		/// </summary>
		internal void RecalcLine(Document document, DocumentLine line) {
			Controller.ViewInfo.ProcessGraphicsCacheAction(cache => {
				line.IsDirty = true;
				document.Owner.ViewInfo.UpdateSelectionState = UpdateSelectionState.Default;
				document.MaxLineWidth = Controller.GetDocumentMaxWidth(cache, document.MaxLineWidth);
			});
		}
		public bool AllowUpdateRightToLeft {
			get {
				if(!allowUpdateRightToLeft.HasValue) {
					allowUpdateRightToLeft = InputLanguageExtension.HasRightToLeftInputLanguagesInstalled();
				}
				return allowUpdateRightToLeft.Value;
			}
		}
		/// <summary>
		/// Pressing Ctrl+Shift alone and then releasing a key switches text direction:
		/// left-to-right if LastLeftShiftPressed, else right-to-left. A real change releases
		/// animation bitmaps, resets the controller and invalidates it; nothing happens unless a
		/// right-to-left input language is installed.
		/// </summary>
		public void CheckTextDirection(Keys key, bool keyUp) {
			if(!AllowUpdateRightToLeft) {
				return;
			}
			if(keyUp) {
				if(canUpdateDirection) {
					bool isRTL = !LastLeftShiftPressed;
					if(IsRightToLeft == null || IsRightToLeft.Value != isRTL) {
						IsRightToLeft = isRTL;
						Controller.Animator.ReleaseAnimationBitmaps();
						Controller.Reset();
						Controller.Invalidate();
					}
				}
				canUpdateDirection = false;
				return;
			}
			if(key == (Keys.ShiftKey | Keys.Shift | Keys.Control)) {
				canUpdateDirection = true;
				return;
			}
			canUpdateDirection = false;
		}
		internal virtual void ProcessChar(char ch) {
			// The selection is removed first even when the char is then ignored, such as Enter in
			// a single-line editor.
			RemoveSelectedChars();
			switch(ch) {
				case '\n':case '\r':
					ProcessCaretReturn();
					break;
				case '\t':
					ProcessTab();
					break;
				default:
					Document.InsertChar(CaretState.LineIndex, CaretState.GetLeadingCharIndex(), ch, true);
					break;
			}
		}
		protected virtual void ProcessCaretReturn() {
			// Both '\r' and '\n' arrive here; a line break is inserted only when the editor is
			// multiline and accepts Return.
			if(!Controller.Multiline || !Controller.AcceptsReturn) {
				return;
			}
			Document.InsertLineBreak(CaretState.LineIndex, CaretState.GetLeadingCharIndex());
		}
		protected virtual void ProcessTab() {
			// Without AcceptsTab the tab char is dropped.
			if(!Controller.AcceptsTab) {
				return;
			}
			Document.InsertChar(CaretState.LineIndex, CaretState.GetLeadingCharIndex(), '\t', true);
		}
		internal void SelectCurrentWord() {
			CaretState state = Controller.Caret.State;
			int lineIndex = state.LineIndex;
			if(lineIndex < 0 || lineIndex >= Document.Lines.Count) {
				return;
			}
			DocumentLine line = Document.Lines[lineIndex];
			// A caret at the end of a line reads the last char; an empty line gives -1 and no word
			// is selected.
			int charIndex = Math.Min(state.GetLeadingCharIndex(), line.Text.Length - 1);
			if(charIndex < 0) {
				return;
			}
			char ch = line.Text[charIndex];
			// With Shift held the existing selection is kept and extended.
			if((Control.ModifierKeys & Keys.Shift) == 0) {
				state.ClearSelection();
			}
			// The caret is first moved back to the word start unless it already sits exactly at
			// the start of a word or at the line start. The selection then extends to the word end.
			if((charIndex > 0 && (!IsWordChar(ch) || IsWordChar(line.Text[charIndex - 1]))) || state.Trailing) {
				DecrementCharIndex(true);
			}
			state.UnderSelection = true;
			IncrementCharIndex(true);
		}
		/// <summary>
		/// Deletes the selection and returns true, or returns false when there is none or it is
		/// empty on one line. A reversed single-line range is swapped. A multi-line range runs from
		/// the first line's selection start to the last line's selection end. The selection is
		/// cleared before the document is changed.
		/// </summary>
		internal bool RemoveSelectedChars() {
			if(!CaretState.ContainsSelection) {
				return false;
			}
			int startLine = Math.Min(CaretState.SelectionStartLine, CaretState.SelectionEndLine);
			int endLine = Math.Max(CaretState.SelectionStartLine, CaretState.SelectionEndLine);
			int startIndex = GetSelectionStartCharIndex(startLine);
			int endIndex = GetSelectionEndCharIndex(endLine);
			if(startLine == endLine) {
				if(startIndex == endIndex) {
					CaretState.ClearSelection();
					return false;
				}
				if(startIndex > endIndex) {
					int temp = startIndex;
					startIndex = endIndex;
					endIndex = temp;
				}
			}
			CaretState.ClearSelection();
			Document.RemoveString(startLine, startIndex, endLine, endIndex, true);
			return true;
		}
		/// <summary>
		/// A negative SelectionLength means the selection runs left from SelectionStart, so the end
		/// is SelectionStart itself: start 5, length -3 gives end 5. A line without selection gives
		/// 0.
		/// </summary>
		internal int GetSelectionEndCharIndex(int lineInd) {
			DocumentLine line = Document.Lines[lineInd];
			if(line.ContainsSelection) {
				if(line.SelectionLength >= 0) {
					return line.SelectionStart + line.SelectionLength;
				} else {
					return line.SelectionStart;
				}
			} else {
				return 0;
			}
		}
		/// <summary>
		/// Start 5 with length -3 gives 2. A line without selection gives its length, forming an
		/// empty range with the end method's 0.
		/// </summary>
		internal int GetSelectionStartCharIndex(int lineInd) {
			DocumentLine line = Document.Lines[lineInd];
			if(line.ContainsSelection) {
				if(line.SelectionLength >= 0) {
					return line.SelectionStart;
				} else {
					return line.SelectionStart + line.SelectionLength;
				}
			} else {
				return line.Length;
			}
		}
		internal virtual void Insert(string text) {
			RemoveSelectedChars();
			InsertCore(text);
		}
		/// <summary>
		/// The text is parsed into a temporary Document so its line breaks become separate lines.
		/// That document replaces the empty range at the caret. Afterwards the caret line and char
		/// are clamped to the document, and the control is redrawn.
		/// </summary>
		protected void InsertCore(string text) {
			Document newDocument = new Document(Controller);
			newDocument.SetText(text, true, true);
			int charIndex = CaretState.GetLeadingCharIndex();
			Document.CommitChange(CaretState.LineIndex, charIndex, CaretState.LineIndex, charIndex, newDocument);
			if(CaretState.LineIndex >= Document.LinesCount) {
				CaretState.LineIndex = Document.LinesCount - 1;
			}
			DocumentLine line = Document.Lines[CaretState.LineIndex];
			if(line == null) {
				return;
			}
			int maxLineCharIndex = line.Length;
			if(CaretState.GetLeadingCharIndex() > maxLineCharIndex) {
				CaretState.CharIndex = maxLineCharIndex;
			}
			Controller.Redraw(true);
		}
		/// <summary>
		/// Backspace removes [charIndex - 1, charIndex), widened to two chars when it would start
		/// on a low surrogate. Delete removes one char from the caret, plus one for a high
		/// surrogate and one for a following combining mark. In "e" plus an acute mark, Delete at 0
		/// removes both. An empty line gives an empty range.
		/// </summary>
		void Remove(int lineIndex, bool backspace) {
			int charIndex = CaretState.GetLeadingCharIndex();
			string text = Document.Lines[lineIndex].Text;
			int start;
			int end;
			if(backspace) {
				start = Math.Max(0, charIndex - 1);
				if(!string.IsNullOrEmpty(text)) {
					char ch = text[Math.Min(start, text.Length - 1)];
					if(char.IsLowSurrogate(ch)) {
						start--;
					}
				}
				end = charIndex;
			}
			else {
				start = Math.Max(0, charIndex);
				end = charIndex;
				if(!string.IsNullOrEmpty(text)) {
					char ch = text[Math.Min(start, text.Length - 1)];
					if(char.IsHighSurrogate(ch)) {
						end++;
					}
                    char nextChar = text[Math.Min(start + 1, text.Length - 1)];
					UnicodeCategory category = Char.GetUnicodeCategory(nextChar);
                    if(category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark || category == UnicodeCategory.EnclosingMark) {
                        end++;
                    }
                    end++;
                }
			}
			Document.RemoveString(lineIndex, start, lineIndex, end, backspace);
		}
	}
}
