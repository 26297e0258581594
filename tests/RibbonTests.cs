/*
 * xUnit tests of ribbon layout, drawing and input. A helper puts a test ribbon on an unshown form
 * of a given width, adds caption bar items and calls LayoutChanged; each test then changes one
 * setting, lays out again and checks bounds read from the ribbon's view info. They cover caption
 * items, the search box's centring, mirroring, collapsing and activation, the
 * CustomSearchItemPosition event, message bar layout, colours and painting, and clicks and keys
 * that reach items. TestRibbon makes the protected mouse and key handlers callable.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.ViewInfo;
using DevExpress.XtraBars.Utils;
using Xunit;

namespace Tests {
	public class RibbonTests {
		class TestRibbon : RibbonControl {
			/// <summary>
			/// A single left click at the point, with no matching mouse up.
			/// </summary>
			public void Click(Point point) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0)); }
			public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
		}
		/// <summary>
		/// The form is always 300 high; LayoutChanged has to follow the added items before view
		/// info bounds are read.
		/// </summary>
		static TestRibbon Ribbon(int width, string title, params string[] items) {
			Form form = new Form { ClientSize = new Size(width, 300) };
			TestRibbon ribbon = new TestRibbon { Text = title };
			form.Controls.Add(ribbon);
			foreach(string item in items)
				ribbon.CaptionBar.ItemLinks.Add(new BarItemLink(new BarItem { Caption = item }));
			ribbon.LayoutChanged();
			return ribbon;
		}
		static RibbonMessageBar AddMessage(RibbonControl ribbon, RibbonMessage message) {
			RibbonMessageBar bar = new RibbonMessageBar(message);
			ribbon.Messages.Add(bar);
			return bar;
		}
		static Rectangle Search(RibbonControl ribbon) {
			return ribbon.ViewInfo.CaptionBar.SearchItem.Bounds;
		}

		[Fact]
		public void CaptionItemsStandRightInOrderAndSkipCategoryHeaders() {
			RibbonControl ribbon = Ribbon(800, "Title", "Help", "Share");
			var items = ribbon.ViewInfo.CaptionBar.Items;
			Assert.Equal(items[0].Bounds.Right, items[1].Bounds.Left);
			Assert.Equal(ribbon.ViewInfo.Caption.GetCaptionButtonsArea().Left, items[1].Bounds.Right);
			Assert.Equal(2, ribbon.ViewInfo.CaptionBar.VisibleButtonCount);
			ribbon = Ribbon(300, "T", "Item1", "Item2", "Item3", "Item4", "Item5");
			ribbon.PageCategories.Add("Category header");
			ribbon.LayoutChanged();
			items = ribbon.ViewInfo.CaptionBar.Items;
			int shown = ribbon.ViewInfo.CaptionBar.VisibleButtonCount;
			Assert.InRange(shown, 1, 4);
			// Hidden items have empty bounds and are skipped.
			Assert.All(items.Where(item => !item.Bounds.IsEmpty), item => Assert.False(ribbon.ViewInfo.Caption.PageCategoriesContains(new Point(item.Bounds.Left, 0))));
			ribbon.CaptionBar.MinWidth = 1000;
			ribbon.LayoutChanged();
			Assert.Equal(5, ribbon.ViewInfo.CaptionBar.VisibleButtonCount);
		}

		[Fact]
		public void SearchIsCentredCollapsesActivatesAndMirrors() {
			TestRibbon ribbon = Ribbon(1000, "Title", "Help");
			ribbon.ShowSearchItem = true;
			ribbon.LayoutChanged();
			Assert.Equal(300, Search(ribbon).Width);
			Assert.Equal(500, Search(ribbon).Left + Search(ribbon).Width / 2);
			Rectangle leftToRight = Search(ribbon);
			ribbon.RightToLeft = RightToLeft.Yes;
			ribbon.LayoutChanged();
			Assert.Equal(BarUtilites.ConvertBoundsToRTL(leftToRight, ribbon.ViewInfo.Caption.Bounds), Search(ribbon));
			ribbon.RightToLeft = RightToLeft.No;
			ribbon.Text = new string('W', 45);
			ribbon.LayoutChanged();
			Assert.Equal(ribbon.ViewInfo.Caption.CalcTextBoundsInternal().Right, Search(ribbon).Left);
			Assert.Equal(300, Search(ribbon).Width);
			Assert.True(Search(ribbon).Right <= ribbon.ViewInfo.CaptionBar.RightArea.Left);
			// The ribbon's parent is the helper's form, so this narrows the form itself.
			ribbon.Parent.ClientSize = new Size(520, 300);
			ribbon.Text = "A rather long document title";
			ribbon.LayoutChanged();
			Assert.True(ribbon.ViewInfo.SearchCollapsed);
			Rectangle collapsed = Search(ribbon);
			Assert.Equal(collapsed.Height, collapsed.Width);
			Assert.True(collapsed.Left >= ribbon.ViewInfo.CaptionBar.RightArea.Left);
			ribbon.Click(new Point(collapsed.X + 2, collapsed.Y + 2));
			Assert.True(ribbon.ViewInfo.SearchActive);
			Assert.Equal(160, Search(ribbon).Width);
			ribbon.Key(Keys.Escape);
			// The whole rectangle, position included, returns to its collapsed value.
			Assert.Equal(collapsed, Search(ribbon));
		}

		[Fact]
		public void CustomSearchItemPositionGetsTheFreeSpanAndMovesTheBox() {
			RibbonControl ribbon = Ribbon(1000, "Title", "Help");
			RibbonCustomSearchItemPositionArgs seen = null;
			ribbon.CustomSearchItemPosition += (sender, e) => {
				seen = new RibbonCustomSearchItemPositionArgs { SearchItemBounds = e.SearchItemBounds, Bounds = e.Bounds, IsCollapsed = e.IsCollapsed, IsActive = e.IsActive };
				e.SearchItemBounds = new Rectangle(100, 4, 50, 20);
			};
			ribbon.ShowSearchItem = true;
			ribbon.LayoutChanged();
			Assert.Equal(300, seen.SearchItemBounds.Width);
			Assert.False(seen.IsCollapsed || seen.IsActive);
			Assert.Equal(ribbon.ViewInfo.ApplicationButton.Bounds.Right, seen.Bounds.Left);
			Assert.Equal(ribbon.ViewInfo.CaptionBar.RightArea.Left, seen.Bounds.Right);
			// The rectangle set in the handler is used unchanged.
			Assert.Equal(new Rectangle(100, 4, 50, 20), Search(ribbon));
		}

		[Fact]
		public void MessageBarLaysOutItsItemsAndFitsTheText() {
			RibbonControl ribbon = Ribbon(600, "Title");
			RibbonMessage message = new RibbonMessage { Caption = "Note", Text = string.Join(" ", Enumerable.Repeat("words", 40)), Icon = MessageBoxIcon.Information };
			message.Buttons.Add("One");
			message.Buttons.Add("Two");
			AddMessage(ribbon, message);
			RibbonMessageBarViewInfo bar = ribbon.ViewInfo.Messages[0];
			// Exact type names, so a derived view info type would fail the check; the last item is
			// the one whose click removes the message in ClicksAndKeysReachTheItems.
			Assert.Equal(new[] { "RibbonItemViewInfo", "RibbonItemViewInfo", "RibbonMessageBarTextItemViewInfo", "RibbonMessageBarButtonItemViewInfo", "RibbonMessageBarButtonItemViewInfo", "RibbonButtonItemViewInfo" }, bar.Items.Select(item => item.GetType().Name));
			for(int i = 1; i < bar.Items.Count; i++)
				Assert.True(bar.Items[i].Bounds.Left >= bar.Items[i - 1].Bounds.Right);
			Assert.Equal(bar.ItemsBounds.Width, bar.Items.Sum(item => item.Bounds.Width) + 2 * ribbon.ViewInfo.DefaultIndentBetweenColumns);
			int tallest = bar.Items.Max(item => item.Bounds.Height);
			Assert.True(tallest > ribbon.Font.Height * 2);
			Assert.Equal(tallest + 8, bar.Bounds.Height);
			Assert.Equal(ribbon.ViewInfo.Caption.Bounds.Bottom + bar.Bounds.Height, ribbon.Height);
			AddMessage(ribbon, new RibbonMessage { Text = "Only text" });
			// A text-only message has two items and is 8 taller than a toolbar editor.
			Assert.Equal(2, ribbon.ViewInfo.Messages[1].Items.Count);
			Assert.Equal(ribbon.ViewInfo.ToolbarEditorHeight + 8, ribbon.ViewInfo.Messages[1].Bounds.Height);
		}

		[Fact]
		public void MessageColoursAndTheirPainting() {
			RibbonControl ribbon = Ribbon(400, "Title");
			AddMessage(ribbon, new RibbonMessage { Text = "w", Icon = MessageBoxIcon.Warning });
			AddMessage(ribbon, new RibbonMessage { Text = "e", Icon = MessageBoxIcon.Error });
			AddMessage(ribbon, new RibbonMessage { Text = "c", Icon = MessageBoxIcon.Error, Color = Color.FromArgb(128, Color.Blue) });
			AddMessage(ribbon, new RibbonMessage { Text = "i", Icon = MessageBoxIcon.Information });
			var messages = ribbon.ViewInfo.Messages;
			// Colours are read from the skin of the ribbon's own active look and feel.
			SkinElement element = RibbonSkins.GetSkin(ribbon.GetActiveLookAndFeel())[RibbonSkins.SkinQuickToolbarBelowBackground];
			Assert.Equal(((Color)element.Properties["MessageBarWarningColor"]).ToArgb(), messages[0].GetColor().ToArgb());
			Assert.Equal(((Color)element.Properties["MessageBarDangerColor"]).ToArgb(), messages[1].GetColor().ToArgb());
			Assert.Equal(Color.FromArgb(128, Color.Blue), messages[2].GetColor());
			Assert.Equal(Color.Empty, messages[3].GetColor());
			Color mixed = messages[2].GetBackgroundColor();
			Assert.InRange(mixed.B, 180, 250);
			Assert.InRange(mixed.R, 110, 130);
			// Expects opaque black for this pair of colours.
			Assert.Equal(Color.FromArgb(255, 0, 0, 0), messages[0].Mix(Color.White, Color.Black));
			AssertNear(mixed, PaintedAt(ribbon, messages[2]));
			Bitmap gray = new Bitmap(64, 64);
			using(Graphics graphics = Graphics.FromImage(gray))
				graphics.Clear(Color.FromArgb(128, 128, 128));
			// A flat 128 gray image replaces the element's image before the last paint.
			element.Image = gray;
			Color danger = (Color)element.Properties["MessageBarDangerColor"];
			AssertNear(Color.FromArgb(danger.R / 2, danger.G / 2, danger.B / 2), PaintedAt(ribbon, messages[1]));
		}
		static void AssertNear(Color expected, Color actual) {
			// Sums the absolute differences of all four channels: off by 1 in each gives 4, which
			// still passes.
			Assert.InRange(System.Math.Abs(expected.A - actual.A) + System.Math.Abs(expected.R - actual.R) + System.Math.Abs(expected.G - actual.G) + System.Math.Abs(expected.B - actual.B), 0, 4);
		}
		static Color PaintedAt(RibbonControl ribbon, RibbonMessageBarViewInfo bar) {
			// Draws the whole ribbon view info and samples the pixel at the bar's centre.
			using(Bitmap bitmap = new Bitmap(ribbon.Width, ribbon.Height))
			using(Graphics graphics = Graphics.FromImage(bitmap)) {
				ribbon.ViewInfo.Draw(new DevExpress.Utils.Drawing.GraphicsCache(graphics));
				return bitmap.GetPixel(bar.Bounds.Left + bar.Bounds.Width / 2, bar.Bounds.Top + bar.Bounds.Height / 2);
			}
		}

		[Fact]
		public void ClicksAndKeysReachTheItems() {
			TestRibbon ribbon = Ribbon(600, "Title", "Help");
			int help = 0, retry = 0;
			ribbon.CaptionBar.ItemLinks[0].Item.ItemClick += (sender, e) => help++;
			RibbonMessage message = new RibbonMessage { Text = "first" };
			message.Buttons.Add("Retry");
			RibbonMessageBar first = AddMessage(ribbon, message);
			first.ButtonLinks[0].Item.ItemClick += (sender, e) => retry++;
			AddMessage(ribbon, new RibbonMessage { Text = "second" });
			ribbon.Click(Center(ribbon.ViewInfo.Messages[0].Items[1].Bounds));
			Assert.Equal(1, retry);
			ribbon.Key(Keys.Right);
			ribbon.Key(Keys.Enter);
			Assert.Equal(1, help);
			ribbon.Key(Keys.Right);
			ribbon.Key(Keys.Enter);
			Assert.Equal(2, retry);
			ribbon.Key(Keys.Left);
			ribbon.Key(Keys.Enter);
			Assert.Equal(2, help);
			int top = ribbon.ViewInfo.Messages[0].Bounds.Top;
			ribbon.Click(Center(ribbon.ViewInfo.Messages[0].Items.Last().Bounds));
			Assert.Single(ribbon.Messages);
			Assert.Equal("second", ribbon.Messages[0].Message.Text);
			Assert.Equal(top, ribbon.ViewInfo.Messages[0].Bounds.Top);
		}
		static Point Center(Rectangle rect) {
			// Integer division: a rectangle at 10 with width 5 gives x 12.
			return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
		}
	}
}
