/*
 * Drives the link editor form with work items loaded from the store file that TestEnvironment
 * lays. Its buttons are clicked through PerformClick, and the store file is read afterwards to see
 * which RelatedLink entries were written. Each test first calls Prepare, so work item 1 starts
 * linked to 2 and items 2 and 3 start unlinked.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Obnorio.Business;
using Obnorio.UI.QueryAnalyzer;
using Xunit;

namespace Obnorio.Tests
{
    /// <summary>
    /// The link editor as its owner window opens it, with work items of the stand-in store.
    /// </summary>
    public class LinkEditorTests
    {
        /// <summary>
        /// Opens a work item by id from server tfs01 of the prepared store; every call builds a new
        /// TfsUtility.
        /// </summary>
        private static WorkItem Load(int id)
        {
            return new TfsUtility("tfs01").WorkItemStore.GetWorkItem(id);
        }

        /// <summary>
        /// Returns the first child of the given type, optionally matched by caption; First throws
        /// when none matches, which fails the test.
        /// </summary>
        private static T Find<T>(Control parent, string text = null) where T : Control
        {
            return parent.Controls.OfType<T>().First(control => text == null || control.Text == text);
        }

        [Fact]
        public void SaveLinksLinksEachTargetNotYetLinkedOnce()
        {
            TestEnvironment.Prepare();

            using (LinkEditor editor = new LinkEditor())
            {
                editor.FromWorkItem = Load(1);
                // Item 1 already links to 2, so after saving it must still list 2 once and gain 3.
                editor.AddLinkTarget(Load(2));
                editor.AddLinkTarget(Load(3));
                // PerformClick does nothing on a button that cannot be selected, so the form is
                // shown first.
                editor.Show();
                Find<Button>(editor, "Save Links").PerformClick();

                Assert.Equal(DialogResult.OK, editor.DialogResult);
            }

            // Singleline lets .*? cross line breaks, and the lazy match stops at the first closing
            // tag, so only item 1's block is searched for links.
            string workItem1 = Regex.Match(TestEnvironment.ReadStore(), "<WorkItem id=\"1\".*?</WorkItem>", RegexOptions.Singleline).Value;
            Assert.Equal(new[] { "2", "3" },
                Regex.Matches(workItem1, "<RelatedLink id=\"(\\d+)\"").Cast<Match>().Select(link => link.Groups[1].Value));
        }

        [Fact]
        public void AfterAFailedSaveATargetRemovedFromTheListIsNotLinked()
        {
            TestEnvironment.Prepare();

            using (LinkEditor editor = new LinkEditor())
            using (Timer timer = new Timer { Interval = 100 })
            {
                // Every 100 ms this closes any other visible form, so a window opened during the
                // failing save cannot hold the test.
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form != editor && form.Visible).ToList())
                    {
                        box.Close();
                    }
                };
                timer.Start();

                editor.FromWorkItem = Load(2);
                editor.AddLinkTarget(Load(3));
                editor.AddLinkTarget(Load(1));
                // Item 3 is cut from the store after being added as a target, so the first save
                // fails and DialogResult stays None; the prepared store is one line with single
                // quotes, which this pattern matches without Singleline.
                File.WriteAllText(TestEnvironment.Store, Regex.Replace(TestEnvironment.ReadStore(), "<WorkItem id='3'.*?</WorkItem>", ""));
                editor.Show();
                Find<Button>(editor, "Save Links").PerformClick();
                Assert.Equal(DialogResult.None, editor.DialogResult);

                // Index 0 is item 3, the first target added; removing it leaves item 1, which then
                // saves, giving item 2 exactly one link, to 1.
                Find<ListBox>(editor).SelectedIndex = 0;
                Find<Button>(editor, "Remove").PerformClick();
                Find<Button>(editor, "Save Links").PerformClick();
                Assert.Equal(DialogResult.OK, editor.DialogResult);
            }

            string workItem2 = Regex.Match(TestEnvironment.ReadStore(), "<WorkItem id=\"2\".*?</WorkItem>", RegexOptions.Singleline).Value;
            Assert.Equal(new[] { "1" },
                Regex.Matches(workItem2, "<RelatedLink id=\"(\\d+)\"").Cast<Match>().Select(link => link.Groups[1].Value));
        }

        [Fact]
        public void SourceIsNeverItsOwnTarget()
        {
            TestEnvironment.Prepare();

            using (LinkEditor editor = new LinkEditor())
            {
                editor.FromWorkItem = Load(3);
                // Adding the source as a target is expected to be ignored; the list shows only
                // item 2, as its title followed by its id in brackets.
                editor.AddLinkTarget(editor.FromWorkItem);
                editor.AddLinkTarget(Load(2));

                Assert.Equal(new[] { "Hang (2)" }, Find<ListBox>(editor).Items.Cast<object>().Select(item => item.ToString()));
            }
        }
    }
}
