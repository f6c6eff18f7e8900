/*
 * Tests the custom check editor and search editor. The check editor's popup stacks a search box
 * above a check list that filters after a delay, and checking entries in the list rewrites the
 * editor's text. The search editor forwards its delayed text to whatever client it is given. Both
 * editors are expected to be registered once with their repository item types, and Assign copies
 * items with a single change notification. Each test drives the message loop by hand with Pump, so
 * the delayed filters have time to fire.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.BaseControl;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Registrator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EditorTests
{
    /// <summary>
    /// Keeps the popup that CustomCheckEdit builds, so the test can look into it.
    /// </summary>
    private class InspectedCheckEdit : CustomCheckEdit
    {
        /// <summary>
        /// Set each time CreatePopupCheckListControl runs, so it holds the latest popup.
        /// </summary>
        public PopupContainerControl Popup;

        /// <summary>
        /// Keeps the base result as it is while storing it, so the editor still gets the popup it
        /// built.
        /// </summary>
        protected override PopupContainerControl CreatePopupCheckListControl() => Popup = base.CreatePopupCheckListControl();
    }

    private class RecordingClient : ISearchControlClient
    {
        public string SearchText;

        /// <summary>
        /// Only the last text is kept, so the test sees what the editor passed on its final search.
        /// </summary>
        public void ApplyFindFilter(string searchText) => SearchText = searchText;
    }

    /// <summary>
    /// Runs queued window messages and timer ticks for about the given time. Sleeping 10 ms between
    /// passes keeps the loop from spinning the CPU.
    /// </summary>
    private static void Pump(int milliseconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    private static string[] Shown(CheckedListBoxControl list) => list.Items.Cast<object>().Select(x => x.ToString()).ToArray();

    [Fact]
    public void CheckEditPopupSearchesItsListAndCheckingSetsTheText()
    {
        using (var form = new Form())
        {
            var edit = new InspectedCheckEdit();
            foreach (var color in new[] { "Red", "Green", "Blue", "Orange" })
                edit.Properties.Items.Add(new CheckedListBoxItem(color));
            form.Controls.Add(edit);
            form.Show();

            edit.ShowPopup();
            var search = edit.Popup.Controls.OfType<SearchControl>().Single();
            var list = edit.Popup.Controls.OfType<CheckedListBoxControl>().Single();
            // Lets the docking layout settle before the positions are compared.
            Pump(50);
            Assert.Equal(DockStyle.Top, search.Dock);
            Assert.True(search.Bottom <= list.Top);

            search.Text = "re";
            // Still the unfiltered list: "(Select All)" plus four colours, because the filter
            // waits for its delay.
            Assert.Equal(5, list.Items.Count);
            Pump(400);
            // "re" occurs in "Red" and "Green" but not in "Blue" or "Orange", and "(Select All)"
            // stays first.
            Assert.Equal(new[] { "(Select All)", "Red", "Green" }, Shown(list));

            // Checking "(Select All)" checks every entry shown, so the text lists both visible
            // colours.
            list.SetItemChecked(0, true);
            Assert.Equal("Red, Green", edit.Text);
            // Index 2 is "Green" in the filtered list, so unchecking it leaves only "Red".
            list.SetItemChecked(2, false);
            Assert.Equal("Red", edit.Text);
            edit.ClosePopup();
        }
    }

    [Fact]
    public void SearchEditHandsAnotherClientTheTypedText()
    {
        var client = new RecordingClient();
        using (var search = new CustomSearchDataEdit { Client = client })
        {
            // A 50 ms delay makes the 300 ms pump below long enough for the search to fire.
            search.Properties.FindDelay = 50;
            search.Text = "red \"dark blue\"";
            // The client is not called at once; it is only called after the delay.
            Assert.Null(client.SearchText);
            Pump(300);
            // The quoted phrase reaches the client unchanged, quotes and all.
            Assert.Equal("red \"dark blue\"", client.SearchText);
            Assert.Same(client, search.Properties.Client);
        }
    }

    [Fact]
    public void EditorsAreRegisteredWithTheirRepositoryItems()
    {
        Assert.IsType<RepositoryItemCustomEdit1>(new CustomCheckEdit().Properties);
        Assert.IsType<RepositoryItemCustomSearchEdit>(new RepositoryItemCustomSearchEdit());

        var check = EditorRegistrationInfo.Default.Editors["CustomCheckEdit"];
        var search = EditorRegistrationInfo.Default.Editors["CustomSearchDataEdit"];
        Assert.Equal(typeof(CustomCheckEdit), check.EditorType);
        Assert.Equal(typeof(RepositoryItemCustomEdit1), check.PropertiesType);
        Assert.Equal(typeof(CustomSearchDataEdit), search.EditorType);
        Assert.Equal(typeof(RepositoryItemCustomSearchEdit), search.PropertiesType);
        // Creating the editors several times must not register the name twice.
        Assert.Single(EditorRegistrationInfo.Default.Editors, x => x.Name == "CustomCheckEdit");
    }

    [Fact]
    public void AssignTakesTheOtherItemsSettingsInOneNotification()
    {
        var source = new RepositoryItemCustomEdit1();
        source.Items.Add(new CheckedListBoxItem("A", true));
        source.Items.Add(new CheckedListBoxItem("B"));
        var target = new RepositoryItemCustomEdit1();
        target.Items.Add(new CheckedListBoxItem("Old"));
        var notifications = 0;
        target.PropertiesChanged += (s, e) => notifications++;

        // Replaces "Old" with copies of the source items.
        target.Assign(source);

        Assert.Equal(new[] { "A:True", "B:False" }, target.Items.Select(x => x + ":" + x.Checked));
        // One notification, although the items were cleared and two were added.
        Assert.Equal(1, notifications);

        var search = new RepositoryItemCustomSearchEdit();
        search.Assign(new RepositoryItemCustomSearchEdit { FindDelay = 250 });
        Assert.Equal(250, search.FindDelay);
    }
}
