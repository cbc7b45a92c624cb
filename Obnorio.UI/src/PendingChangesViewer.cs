/*
 * A dialog that lists pending changes under a confirm message. A producer such as the facade's
 * Undo reads LocalPathsToQuery, then sets Changes, ConfirmMessage and the callback before the
 * dialog is shown. Pressing OK or Cancel, or Enter or Escape through AcceptButton and
 * CancelButton, passes true or false to the callback and then closes the form. Closing the window
 * any other way does not call the callback. Each time Changes is set, the list rows are rebuilt.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// Lists pending changes (file, folder, change) under the confirm message; OK or Cancel hands
    /// the answer to CommandToRunIfOperationIsConfirmed and closes the dialog.
    /// </summary>
    public class PendingChangesViewer : Form, IPendingChanges
    {
        private readonly Label m_labelConfirmMessage = new Label();
        private readonly ListView m_listChanges = new ListView();
        private List<IPendingChangeInfo> m_changes;

        public PendingChangesViewer()
        {
            // Starts as an empty list, so paths can be added without setting it first.
            LocalPathsToQuery = new List<string>();

            // Both buttons sit at fixed points near the bottom right of the 484 by 264 client
            // area. They are anchored there, so they follow that corner when the form is resized.
            Button okButton = new Button { Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(316, 232) };
            Button cancelButton = new Button { Text = "Cancel", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(397, 232) };
            okButton.Click += delegate { Finish(true); };
            cancelButton.Click += delegate { Finish(false); };

            m_labelConfirmMessage.Dock = DockStyle.Top;
            // Anchored on all four sides, so the list grows with the form while it stays below the
            // label docked at the top.
            m_listChanges.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listChanges.Location = new System.Drawing.Point(12, 28);
            m_listChanges.Size = new System.Drawing.Size(460, 196);
            m_listChanges.View = View.Details;
            m_listChanges.Columns.Add("File", 140);
            m_listChanges.Columns.Add("Folder", 220);
            m_listChanges.Columns.Add("Change", 90);

            ClientSize = new System.Drawing.Size(484, 264);
            Controls.AddRange(new Control[] { m_listChanges, m_labelConfirmMessage, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Pending Changes";
        }

        public List<string> LocalPathsToQuery { get; set; }

        public List<IPendingChangeInfo> Changes
        {
            get
            {
                return m_changes;
            }
            set
            {
                // The given list is kept as it is, and the rows are rebuilt from it. A null value
                // clears the rows and leaves Changes null rather than empty.
                m_changes = value;
                m_listChanges.Items.Clear();

                foreach (IPendingChangeInfo change in value ?? new List<IPendingChangeInfo>())
                {
                    // One row per change, with its columns in the order File, Folder, Change.
                    m_listChanges.Items.Add(new ListViewItem(new[] { change.FileName, change.Path, change.ChangeDescription }));
                }
            }
        }

        public bool ConfirmOperation { get; set; }

        public string ConfirmMessage
        {
            get { return m_labelConfirmMessage.Text; }
            set { m_labelConfirmMessage.Text = value; }
        }

        public ConfirmedCommand CommandToRunIfOperationIsConfirmed { get; set; }

        /// <summary>
        /// The callback is optional, and with none set the dialog just closes. The callback runs
        /// before Close, so it still sees the dialog's Changes and message.
        /// </summary>
        private void Finish(bool confirmed)
        {
            if (CommandToRunIfOperationIsConfirmed != null)
            {
                CommandToRunIfOperationIsConfirmed(this, confirmed);
            }

            Close();
        }
    }
}
