/*
 * Lays out work item query text for reading by inserting line breaks around its clauses and list
 * items. It also places query text in an IWorkItemQueryAnalyzer editor, either from the editor's
 * own text or from a selected stored query.
 */
namespace Obnorio.Business.Facades
{
    using System;
    using System.Text;
    using Obnorio.Business.Interfaces;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    /// <summary>
    /// Describes the WorkItemQueryEditorFacade class.
    /// </summary>
    [Serializable]
    public class WorkItemQueryEditorFacade : IWorkItemQueryEditorFacade
    {
        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        public WorkItemQueryEditorFacade()
        {
        }

        /// <summary>
        /// Returns <see cref="string"/>.
        /// </summary>
        /// <param name="query">The <see cref="string"/> query.</param>
        public string FormatQuery(string query)
        {
            // These are plain, case-sensitive replacements, and only keywords followed by a space
            // match. For example, "SELECT [A], [B] FROM X" becomes "SELECT ", newline, "[A], ",
            // newline, "[B] ", newline, "FROM ", newline, "X". A null query throws on Trim.
            StringBuilder output = new StringBuilder(query.Trim());

            output.Replace("SELECT ",
                string.Format("SELECT {0}", Environment.NewLine));

            output.Replace("FROM ",
                string.Format("{0}FROM {0}", Environment.NewLine));

            output.Replace("WHERE ",
                string.Format("{0}WHERE {0}", Environment.NewLine));

            output.Replace("ORDER BY ",
                            string.Format("{0}ORDER BY {0}", Environment.NewLine));

            output.Replace("GROUP BY ",
                string.Format("{0}GROUP BY {0}", Environment.NewLine));

            output.Replace("], ",
                string.Format("], {0}", Environment.NewLine));

            return output.ToString();
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IWorkItemQueryAnalyzer"/> editor.</param>
        public void FormatQuery(IWorkItemQueryAnalyzer editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // Null or empty text is stored as string.Empty, so the string overload is never given
            // null.
            if (string.IsNullOrEmpty(editor.QueryText))
            {
                editor.QueryText = string.Empty;
            }
            else
            {
                editor.QueryText = FormatQuery(editor.QueryText);
            }
        }

        /// <summary>
        /// Returns <see cref="T:System.Void"/>.
        /// </summary>
        /// <param name="editor">The <see cref="T:IWorkItemQueryAnalyzer"/> editor.</param>
        /// <param name="query">The <see cref="T:StoredQuery"/> query.</param>
        public void SelectQuery(IWorkItemQueryAnalyzer editor, StoredQuery query)
        {
            if (editor == null)
            {
                throw new ArgumentNullException("editor", "Argument cannot be null.");
            }

            // CurrentQuery is set even when it is null. A stored query's text is then formatted
            // through the editor overload, which reads it back from QueryText.
            editor.CurrentQuery = query;

            if (query == null)
            {
                editor.QueryText = string.Empty;
            }
            else
            {
                editor.QueryText = query.QueryText;

                FormatQuery(editor);
            }
        }
    }
}
