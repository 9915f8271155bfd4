/*
 * Runs the PeldaRia UI components headlessly and checks their geometry and behaviour. Create makes
 * a view with a given size, either at the root or under a parent. RunFrames and WaitForAnimations
 * step the player loop so that frame-driven layout, scrolling and animation take effect. The list
 * view tests use a data source that counts the items it creates and records which row each item
 * last showed, which lets them see reuse. The other tests cover layout params, image insets,
 * paging, a toggle bar, button width and horizontal groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.PageView;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.UI
{
    // The PeldaRia UI framework run in the engine stand-in: views are made with UIRect.Create and laid out by frames.
    [Collection("Engine")]
    public class UIFrameworkTests
    {
        static T Create<T>(Transform parent, float width, float height) where T : UIRect
        {
            var rect = UIRect.Create<T>(parent);
            rect.Size = new Vector2(width, height);
            return rect;
        }

        static void RunFrames(int count = 2)
        {
            // Two frames unless a count is given.
            for (int i = 0; i < count; i++) PlayerLoop.RunFrame();
        }

        [Fact]
        public void LayoutParamsAnchorAChildToItsParentsCornerWithinTheInsets()
        {
            var parent = Create<UIView>(null, 400, 300);
            var child = Create<UIView>(parent.transform, 100, 50);

            // Parent is 400 by 300 and child 100 by 50. x = 400 − 20 − 100 = 280 and y = 300 − 10
            // − 50 = 240, so the child sits in the far corner, 20 and 10 from its edges.
            child.Layout(new LayoutParams(1, 1, 1, 1, 0, 0, 20, 10));
            Assert.Equal(new Vector2(280, 240), child.Position);

            child.Layout(new LayoutParams(0.5f, 0, 0.5f, 0, 20, 30, 0, 0));
            // 380 is the width left after the 20 inset, so x = 20 + 190 − 50 = 160. y is the 30
            // inset.
            Assert.Equal(new Vector2(20 + 0.5f * 380 - 50, 30), child.Position);
        }

        [Fact]
        public void AnImageViewKeepsItsImageInsideItsInsets()
        {
            var view = Create<UIImageView>(null, 100, 60);
            view.Insets = new Insets(10, 5, 20, 15);
            RunFrames();

            Assert.Equal(new Vector2(10, 5), view.Image.Position);
            // Insets go left, top, right, bottom: width 100 − 10 − 20 = 70, height 60 − 5 − 15 =
            // 40.
            Assert.Equal(new Vector2(70, 40), view.Image.Size);
        }

        [Fact]
        public void ListViewPathsOrderHeadersBeforeRowsAndSectionsInTurn()
        {
            var paths = new[]
            {
                ListViewPath.MaxValue, new ListViewPath(1, 0), new ListViewPath(0, 3), new ListViewPath(1, -1),
                new ListViewPath(0, -1), ListViewPath.MinValue, new ListViewPath(0, 0)
            };
            var sorted = paths.OrderBy(p => p).ToArray();

            // MinValue comes first and MaxValue last. Within a section, row −1 (the header) comes
            // before row 0. All of section 0 comes before section 1.
            Assert.Equal(new[]
            {
                ListViewPath.MinValue, new ListViewPath(0, -1), new ListViewPath(0, 0), new ListViewPath(0, 3),
                new ListViewPath(1, -1), new ListViewPath(1, 0), ListViewPath.MaxValue
            }, sorted);
            Assert.True(new ListViewPath(0, 3) < new ListViewPath(1, -1));
        }

        class RowsSource : IListViewDataSource
        {
            /// <summary>
            /// Counts only newly made items. Reused ones are not counted.
            /// </summary>
            public int Created;
            public bool Keep; // a header, and rows and header kept out of sight rather than destroyed or reused
            public UIRect Header;
            /// <summary>
            /// Maps each item to the last row it was handed, so a reused item shows its latest row.
            /// </summary>
            public readonly Dictionary<UIListViewItem, int> Rows = new Dictionary<UIListViewItem, int>();

            public int GetSectionCount(UIListView listView) => 1;
            public int GetRowCount(UIListView listView, int section) => 100;
            public float GetItemHeight(UIListView listView, int section, int row) => 10;
            /// <summary>
            /// Gives a 10-high header only in Keep mode. Otherwise the header takes no height.
            /// </summary>
            public float GetHeaderHeight(UIListView listView, int section) => Keep ? 10 : 0;

            public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
            {
                // In Keep mode the list view is told not to destroy the header.
                autoDestroy = !Keep;
                return Header = UIRect.Create<UIView>();
            }

            public UIListViewItem GetItem(UIListView listView, int section, int row)
            {
                // An item is taken from the "row" recycle pool if one is free. Only when none is
                // free is a new one made and counted.
                var item = listView.GetRecycledItem("row");
                if (item == null)
                {
                    item = UIRect.Create<UIListViewItem>();
                    item.RecycleId = "row";
                    item.AutoDestroy = !Keep;
                    Created++;
                }
                Rows[item] = row;
                return item;
            }

            public void UpdateItem(UIListView listView, int section, int row)
            {
            }
        }

        [Fact]
        public void AListViewHoldsOnlyTheRowsInSightAndReusesThemWhenScrolled()
        {
            var source = new RowsSource();
            var listView = Create<UIListView>(null, 200, 50);
            listView.DataSource = source;
            listView.ReloadData();
            RunFrames();

            Assert.Equal(6, listView.VisibleItems.Length);
            Assert.NotNull(listView.GetVisibleItem(new ListViewPath(0, 0)));
            Assert.Null(listView.GetVisibleItem(new ListViewPath(0, 50)));

            // 500 is 50 rows of 10, so row 50 comes to the top and row 0 scrolls out of sight.
            listView.ContentOffsetY = 500;
            RunFrames();

            var item = listView.GetVisibleItem(new ListViewPath(0, 50));
            Assert.NotNull(item);
            Assert.Equal(50, source.Rows[item]);
            Assert.Equal(new ListViewPath(0, 50), listView.GetPath(item));
            Assert.Null(listView.GetVisibleItem(new ListViewPath(0, 0)));
            // A bound of 12, twice the six items held at once, shows that items were reused rather
            // than made for each of the rows scrolled past.
            Assert.True(source.Created <= 12, "rows are reused, not made anew: " + source.Created);
        }

        [Fact]
        public void AHeaderAndARowKeptOutOfSightComeBackInPlace()
        {
            var source = new RowsSource { Keep = true };
            var listView = Create<UIListView>(null, 200, 50);
            listView.DataSource = source;
            listView.ReloadData();
            RunFrames();
            var row = listView.GetVisibleItem(new ListViewPath(0, 0));

            listView.ContentOffsetY = 500;
            RunFrames();
            Assert.Null(listView.GetVisibleItem(new ListViewPath(0, 0)));
            listView.ContentOffsetY = 0;
            RunFrames();

            // The exact object comes back, kept rather than remade. It sits at y 10, below the
            // 10-high header at y 0.
            Assert.Same(row, listView.GetVisibleItem(new ListViewPath(0, 0)));
            Assert.Equal(new Vector2(0, 10), row.Position);
            Assert.Equal(Vector2.zero, source.Header.Position);
        }

        [Fact]
        public void PagesLieSideBySideAtTheirShareOfTheWidth()
        {
            var pageView = Create<UIPageView>(null, 300, 100);
            pageView.VisiblePageCount = 3;
            for (int i = 0; i < 4; i++) pageView.AddPage(UIRect.Create<UIView>());
            RunFrames();

            Assert.Equal(4, pageView.PageCount);
            Assert.Equal(new Vector2(100, 100), pageView.GetPage(2).Size);
            // 300 wide with three pages in sight gives each page 100, so page 2 starts at x 200.
            // The fourth page lies beyond the view.
            Assert.Equal(new Vector2(200, 0), pageView.GetPage(2).Position);

            pageView.RemovePage(0);
            RunFrames();
            Assert.Equal(3, pageView.PageCount);
            // After page 0 is removed, the old page 2 becomes page 1 and moves left to x 100.
            Assert.Equal(new Vector2(100, 0), pageView.GetPage(1).Position);
        }

        static void WaitForAnimations(UIRect rect)
        {
            // Waits at most 100 steps of 10 ms, about a second, then runs two more frames.
            for (int i = 0; i < 100 && rect.IsAnimating; i++)
            {
                Thread.Sleep(10);
                PlayerLoop.RunFrame();
            }
            RunFrames();
        }

        [Fact]
        public void PagingStopsAtTheEndsUnlessItRollsOver()
        {
            var pageView = Create<UIPageView>(null, 100, 100);
            for (int i = 0; i < 3; i++) pageView.AddPage(UIRect.Create<UIView>());
            RunFrames();

            pageView.ShowPage(2);
            RunFrames();
            Assert.Equal(2, pageView.CurrentPage);
            // Three 100-wide pages: page 2 starts at offset 200.
            Assert.Equal(200, pageView.ContentOffsetX, 1);

            // Without rollover, going past the last page leaves it where it is.
            pageView.ShowNextPage();
            WaitForAnimations(pageView);
            Assert.Equal(2, pageView.CurrentPage);

            pageView.ShowNextPage(true);
            // With rollover, CurrentPage changes to 0 at once, before the scroll animation ends.
            Assert.Equal(0, pageView.CurrentPage);
            WaitForAnimations(pageView);
            Assert.Equal(0, pageView.CurrentPage);
            Assert.Equal(0, pageView.ContentOffsetX, 1);

            // Rolling back from page 0 goes to the last page, 2.
            pageView.ShowPreviousPage(true);
            WaitForAnimations(pageView);
            Assert.Equal(2, pageView.CurrentPage);
        }

        [Fact]
        public void ATogglesBarKeepsExactlyOneItemOnAndReportsChanges()
        {
            var toggleBar = Create<UIToggleBar>(null, 300, 40);
            toggleBar.AddTextItems("A", "B", "C");
            var reported = new List<int>();
            toggleBar.OnValueChanged.AddListener(reported.Add);

            toggleBar.GetItem(1).IsOn = true;
            Assert.Equal(1, toggleBar.SelectedIndex);

            toggleBar.GetItem(2).IsOn = true;
            Assert.Equal(2, toggleBar.SelectedIndex);
            Assert.False(toggleBar.GetItem(1).IsOn);

            // Turning off the only item that is on is ignored: the selection stays 2 and nothing
            // is reported. That is why reported holds just 1 and 2.
            toggleBar.GetItem(2).IsOn = false;
            Assert.Equal(2, toggleBar.SelectedIndex);
            Assert.Equal(new[] { 1, 2 }, reported);
        }

        [Fact]
        public void AButtonsPreferredWidthIsItsContentAndInsetsButNoLessThanItsMinimum()
        {
            var button = Create<UIButton>(null, 0, 40);
            button.Text = "Go";
            button.Label.Size = new Vector2(30, 20);
            button.LeftInset = 10;
            button.RightInset = 15;

            button.MinWidth = 0;
            button.SetPreferredWidth();
            // 30 for the label + 10 left inset + 15 right inset = 55.
            Assert.Equal(55, button.Width);

            button.MinWidth = 148;
            button.SetPreferredWidth();
            Assert.Equal(148, button.Width);
        }

        [Fact]
        public void AHorizontalGroupSpreadsOverItsRectOrFollowsTheGivenSpace()
        {
            var parent = Create<UIView>(null, 500, 100);
            var items = new[] { Create<UIView>(parent.transform, 50, 20), Create<UIView>(parent.transform, 100, 40) };

            // The first item sits at the rect's left edge, x 10. The last ends at its right edge:
            // 10 + 300 − 100 = 210. Each is centred in height: (100 − 20) / 2 = 40 and (100 − 40)
            // / 2 = 30.
            items.LayoutGroup(new Rect(10, 0, 300, 100));
            Assert.Equal(new Vector2(10, 40), items[0].Position);
            Assert.Equal(new Vector2(210, 30), items[1].Position);

            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, 300, 100), 5);
            // With a spacing of 5 the second item follows the first: 0 + 50 + 5 = 55.
            Assert.Equal(new Vector2(55, 30), items[1].Position);
        }
    }
}
