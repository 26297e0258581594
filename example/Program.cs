using System;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors.TextEdit;

namespace Example {
	static class Program {
		[STAThread]
		static void Main() {
			Form form = new Form { Text = "Example", Width = 800, Height = 500 };
			TextEditBox editor = new TextEditBox { Dock = DockStyle.Fill, Multiline = true, AcceptsTab = true, Text = "Type here.\r\nCtrl+A, Ctrl+C, Ctrl+V, Shift with the arrows, a double click..." };
			RibbonControl ribbon = new RibbonControl { Text = "Example document", ShowSearchItem = true };
			BarItem help = new BarItem { Caption = "Help" }, share = new BarItem { Caption = "Share" };
			help.ItemClick += (sender, e) => editor.AppendText("\r\nHelp clicked.");
			share.ItemClick += (sender, e) => editor.AppendText("\r\nShare clicked.");
			ribbon.CaptionBar.ItemLinks.Add(new BarItemLink(help));
			ribbon.CaptionBar.ItemLinks.Add(new BarItemLink(share));
			RibbonMessage warning = new RibbonMessage { Caption = "Read-only", Text = "This document was opened from a read-only location.", Icon = MessageBoxIcon.Warning };
			warning.Buttons.Add("Edit anyway");
			RibbonMessageBar warningBar = new RibbonMessageBar(warning);
			warningBar.ButtonLinks[0].Item.ItemClick += (sender, e) => ribbon.Messages.Remove(warningBar);
			ribbon.Messages.Add(warningBar);
			ribbon.Messages.Add(new RibbonMessageBar(new RibbonMessage { Caption = "Error", Text = "The last save failed.", Icon = MessageBoxIcon.Error }));
			form.Controls.Add(editor);
			form.Controls.Add(ribbon);
			Application.Run(form);
		}
	}
}
