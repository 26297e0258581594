using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Portable.Input;

namespace DevExpress.Utils.Drawing {
	/// <summary>
	/// A Graphics with the drawing calls the controls use. There is no DirectX here.
	/// </summary>
	public class GraphicsCache {
		public GraphicsCache(Graphics graphics) {
			Graphics = graphics;
		}
		public Graphics Graphics { get; private set; }
		public bool UseDirectXPaint { get { return false; } }
		public void FillRectangle(Color color, Rectangle rect) {
			using(SolidBrush brush = new SolidBrush(color))
				Graphics.FillRectangle(brush, rect);
		}
	}
}
namespace DevExpress.Portable.Input {
	public interface IPortableDataObject {
		bool GetDataPresent(string format);
		object GetData(string format);
	}
	public static class PortableDataObjectExtensions {
		public static IPortableDataObject ToPortable(this IDataObject data) {
			return new PortableDataObject(data);
		}
	}
	class PortableDataObject : IPortableDataObject {
		public PortableDataObject(IDataObject data) {
			Data = data;
		}
		public IDataObject Data { get; private set; }
		public bool GetDataPresent(string format) { return Data.GetDataPresent(format); }
		public object GetData(string format) { return Data.GetData(format); }
	}
}
namespace DevExpress.Data.Utils {
	/// <summary>
	/// The WinForms clipboard; a failure of it answers false or null instead of throwing.
	/// </summary>
	public class SafeClipboardWin {
		public static readonly SafeClipboardWin Instance = new SafeClipboardWin();
		public bool SetDataObject(IPortableDataObject data, bool copy) {
			try {
				Clipboard.SetDataObject(((PortableDataObject)data).Data, copy);
				return true;
			}
			catch(Exception) {
				return false;
			}
		}
		public IPortableDataObject GetDataObject() {
			try {
				IDataObject data = Clipboard.GetDataObject();
				return data == null || data.GetFormats().Length == 0 ? null : data.ToPortable();
			}
			catch(Exception) {
				return null;
			}
		}
	}
}
namespace DevExpress.Utils.Controls {
	public static class InputLanguageExtension {
		public static bool HasRightToLeftInputLanguagesInstalled() {
			return InputLanguage.InstalledInputLanguages.Cast<InputLanguage>().Any(language => language.Culture.TextInfo.IsRightToLeft);
		}
	}
}
