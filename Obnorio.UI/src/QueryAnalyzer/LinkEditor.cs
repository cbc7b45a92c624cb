/*
 * Lets a user build related links from one source work item to several targets by drag and drop,
 * then stores them with a single save. A work item dropped on the source label becomes
 * FromWorkItem. Work items dropped on the list, or passed to AddLinkTarget, become targets held as
 * WorkItemWrapper entries. Save Links reads both, adds a RelatedLink on the source for each target
 * it isn't already linked to, saves the source, and closes the form with DialogResult.OK. Reset
 * clears both so the same form can be shown again, and most button handlers show any exception in
 * a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Obnorio.UI.QueryAnalyzer
{
    public class LinkEditor : Form
    {
        /// <summary>
        /// Source of every link. It is null until a work item is dropped on the label or assigned
        /// through FromWorkItem, and SaveLinks does nothing while it is null.
        /// </summary>
        private WorkItem m_fromWorkItem = null;

        private Label label1;
        private Label label2;
        private StatusStrip statusStrip1;
        private Label m_labelFromWorkItem;
        /// <summary>
        /// Holds one WorkItemWrapper entry per target. Every loop over Items casts each entry to
        /// WorkItemWrapper, so nothing of another type may be added.
        /// </summary>
        private ListBox m_listToWorkItems;
        private Button m_btnSaveLink;
        private Button m_btnClearFrom;
        private Button m_btnRemoveAll;
        private Button m_btnRemove;
        private System.ComponentModel.IContainer components = null;

        public LinkEditor()
        {
            InitializeComponent();
        }

        private void m_listToWorkItems_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // DragEnter accepts any data, so this check is what ignores drops that carry no
                // WorkItem.
                if (e.Data.GetDataPresent(typeof(WorkItem)))
                {
                    // Get the work item from the drop data, then add it to the list.
                    WorkItem wi = e.Data.GetData(typeof(WorkItem)) as WorkItem;
                    if (wi == null)
                        return;

                    // A work item already in the list (compared with ==) is not added twice.
                    // Unlike AddLinkTarget, this path does not exclude the source; SaveLinks skips
                    // it later by Id.
                    bool exist = false;
                    foreach (WorkItemWrapper wiw in m_listToWorkItems.Items)
                    {
                        if (wiw.Item == wi)
                        {
                            exist = true;
                            break;
                        }
                    }

                    if (!exist)
                        m_listToWorkItems.Items.Add(new WorkItemWrapper(wi));
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        public WorkItem FromWorkItem
        {
            get
            {
                return m_fromWorkItem;
            }
            set
            {
                m_fromWorkItem = value;
                // Setting the property also refreshes the label, so clearing the source through it
                // resets the displayed text too.
                m_labelFromWorkItem.Text = WorkItemWrapper.ToString(value);
            }
        }

        void m_labelFromWorkItem_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(WorkItem)))
            {
                // Get the work item from the drop data.
                WorkItem wi = e.Data.GetData(typeof(WorkItem)) as WorkItem;
                if (wi == null)
                    return;

                FromWorkItem = wi;
                // Replaces the text the setter just wrote with title and id. For example, title
                // "Login fails" with Id 42 shows "Login fails (42)".
                this.m_labelFromWorkItem.Text = string.Format("{0} ({1})", FromWorkItem.Title, FromWorkItem.Id);
            }
        }

       

        private void m_listToWorkItems_DragEnter(object sender, DragEventArgs e)
        {
            // Copy is offered for any dragged data; the DragDrop handler decides whether the data
            // holds a WorkItem.
            e.Effect = DragDropEffects.Copy;
        }

        private void m_labelFromWorkItem_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Clear the dialog
        /// </summary>
        internal void Reset()
        {
            // Going through the property rather than the field keeps the label in step with the
            // cleared source.
            FromWorkItem = null;
            m_listToWorkItems.Items.Clear();
        }

        internal void AddLinkTarget(WorkItem item)
        {
            // Null and the current source are ignored, so this path never lists the source as its
            // own target. An item already listed is not added again.
            if (item == null || item == FromWorkItem)
                return;

            bool exist = false;
            foreach (WorkItemWrapper wiw in m_listToWorkItems.Items)
            {
                if (wiw.Item == item)
                {
                    exist = true;
                    break;
                }
            }

            if (!exist)
            {
                m_listToWorkItems.Items.Add(new WorkItemWrapper(item));
            }
        }

        /// <summary>
        /// Tests a work item to see if it has a relatedlink to the work item with the specified id.
        /// </summary>
        /// <param name="workItem">Work item to test.</param>
        /// <param name="workItemId">Id of work item that the work item may have a link to or not.</param>
        /// <returns>True if the workitem has a link to the specified related work item. Else false.</returns>
        private bool IsLinkedToWorkItem(WorkItem workItem, int workItemId)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem", "Argument cannot be null.");
            }

            // Only RelatedLink entries are compared against the id; links of any other type are
            // passed over and never count as a match.
            foreach (Link l in workItem.Links)
            {
                if (l is RelatedLink)
                {
                    RelatedLink rl = l as RelatedLink;
                    if (rl.RelatedWorkItemId == workItemId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void SaveLinks()
        {
            // With no source or an empty list nothing happens: there is no save, no message, and
            // the dialog stays open.
            if (FromWorkItem != null && m_listToWorkItems.Items.Count > 0)
            {
                List<Link> newLinks = new List<Link>();

                foreach (WorkItemWrapper wiw in m_listToWorkItems.Items)
                {
                    // Skipping targets that already have a related link keeps repeated saves from
                    // adding a second link to the same id; the source is never linked to itself.
                    if (wiw.Item.Id != FromWorkItem.Id && !IsLinkedToWorkItem(FromWorkItem, wiw.Item.Id))
                    {
                        RelatedLink link = new RelatedLink(wiw.Item.Id);
                        FromWorkItem.Links.Add(link);
                        // Recorded so that a failed save can take exactly these links back off the
                        // source and leave its earlier links untouched.
                        newLinks.Add(link);
                    }
                }
                // All new links go out in one Save call. If it throws, DialogResult is not set,
                // the dialog stays open and the click handler shows the exception, and the new
                // links are taken off the source again, so the next save has only the listed ones.
                try
                {
                    FromWorkItem.Save();
                }
                catch
                {
                    foreach (Link link in newLinks)
                    {
                        FromWorkItem.Links.Remove(link);
                    }
                    throw;
                }
                // Reached only after Save returns without throwing, so an OK result means the
                // links were stored.
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        #region Handler methods
        private void m_btnSaveLink_Click(object sender, EventArgs e)
        {
            try
            {
                SaveLinks();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void ClearFrom()
        {
            FromWorkItem = null;
        }

        private void RemoveAllFromWorkItems()
        {
            m_listToWorkItems.Items.Clear();
        }

        private void RemoveSelectedFromWorkItem()
        {
            // With no selection, SelectedItem is null and the cast yields null, so nothing is
            // removed.
            WorkItemWrapper selectedItem = m_listToWorkItems.SelectedItem as WorkItemWrapper;
            if ( selectedItem != null )
            {
                m_listToWorkItems.Items.Remove(selectedItem);
            }
        }

        private void m_btnClearFrom_Click(object sender, EventArgs e)
        {
            try
            {
                ClearFrom();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void m_btnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                RemoveSelectedFromWorkItem(); 
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        private void m_btnRemoveAll_Click(object sender, EventArgs e)
        {
            RemoveAllFromWorkItems();
        }

        #endregion
        #region Windows forms generated

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true; base.Dispose then disposes the
            // form and its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.m_labelFromWorkItem = new System.Windows.Forms.Label();
            this.m_listToWorkItems = new System.Windows.Forms.ListBox();
            this.m_btnSaveLink = new System.Windows.Forms.Button();
            this.m_btnClearFrom = new System.Windows.Forms.Button();
            this.m_btnRemoveAll = new System.Windows.Forms.Button();
            this.m_btnRemove = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "From Work Item";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "To Work Items";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 202);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(479, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // m_labelFromWorkItem
            // 
            this.m_labelFromWorkItem.AllowDrop = true;
            this.m_labelFromWorkItem.AutoSize = true;
            this.m_labelFromWorkItem.Location = new System.Drawing.Point(100, 9);
            this.m_labelFromWorkItem.Name = "m_labelFromWorkItem";
            this.m_labelFromWorkItem.Size = new System.Drawing.Size(153, 13);
            this.m_labelFromWorkItem.TabIndex = 3;
            this.m_labelFromWorkItem.Text = "(no source work item specified)";
            this.m_labelFromWorkItem.DragDrop += new DragEventHandler(m_labelFromWorkItem_DragDrop);
            this.m_labelFromWorkItem.DragEnter += new DragEventHandler(m_labelFromWorkItem_DragEnter);
            // 
            // m_listToWorkItems
            // 
            this.m_listToWorkItems.AllowDrop = true;
            this.m_listToWorkItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listToWorkItems.FormattingEnabled = true;
            this.m_listToWorkItems.Location = new System.Drawing.Point(103, 56);
            this.m_listToWorkItems.Name = "m_listToWorkItems";
            this.m_listToWorkItems.ScrollAlwaysVisible = true;
            this.m_listToWorkItems.Size = new System.Drawing.Size(364, 108);
            this.m_listToWorkItems.TabIndex = 4;
            this.m_listToWorkItems.DragDrop += new DragEventHandler(m_listToWorkItems_DragDrop);
            this.m_listToWorkItems.DragEnter += new DragEventHandler(m_listToWorkItems_DragEnter);
            // 
            // m_btnSaveLink
            // 
            this.m_btnSaveLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnSaveLink.Location = new System.Drawing.Point(103, 172);
            this.m_btnSaveLink.Name = "m_btnSaveLink";
            this.m_btnSaveLink.Size = new System.Drawing.Size(75, 23);
            this.m_btnSaveLink.TabIndex = 5;
            this.m_btnSaveLink.Text = "Save Links";
            this.m_btnSaveLink.UseVisualStyleBackColor = true;
            this.m_btnSaveLink.Click += new System.EventHandler(this.m_btnSaveLink_Click);
            // 
            // m_btnClearFrom
            // 
            this.m_btnClearFrom.Location = new System.Drawing.Point(103, 27);
            this.m_btnClearFrom.Name = "m_btnClearFrom";
            this.m_btnClearFrom.Size = new System.Drawing.Size(75, 23);
            this.m_btnClearFrom.TabIndex = 6;
            this.m_btnClearFrom.Text = "Clear From";
            this.m_btnClearFrom.UseVisualStyleBackColor = true;
            this.m_btnClearFrom.Click += new System.EventHandler(this.m_btnClearFrom_Click);
            // 
            // m_btnRemoveAll
            // 
            this.m_btnRemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnRemoveAll.Location = new System.Drawing.Point(392, 172);
            this.m_btnRemoveAll.Name = "m_btnRemoveAll";
            this.m_btnRemoveAll.Size = new System.Drawing.Size(75, 23);
            this.m_btnRemoveAll.TabIndex = 7;
            this.m_btnRemoveAll.Text = "Remove All";
            this.m_btnRemoveAll.UseVisualStyleBackColor = true;
            this.m_btnRemoveAll.Click += new System.EventHandler(this.m_btnRemoveAll_Click);
            // 
            // m_btnRemove
            // 
            this.m_btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnRemove.Location = new System.Drawing.Point(311, 172);
            this.m_btnRemove.Name = "m_btnRemove";
            this.m_btnRemove.Size = new System.Drawing.Size(75, 23);
            this.m_btnRemove.TabIndex = 8;
            this.m_btnRemove.Text = "Remove";
            this.m_btnRemove.UseVisualStyleBackColor = true;
            this.m_btnRemove.Click += new System.EventHandler(this.m_btnRemove_Click);
            // 
            // LinkEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(479, 224);
            this.Controls.Add(this.m_btnRemove);
            this.Controls.Add(this.m_btnRemoveAll);
            this.Controls.Add(this.m_btnClearFrom);
            this.Controls.Add(this.m_btnSaveLink);
            this.Controls.Add(this.m_listToWorkItems);
            this.Controls.Add(this.m_labelFromWorkItem);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "LinkEditor";
            this.Text = "Work Item Link Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
