/*
 * Compares the first-column entries of two DataGridViews by file name without extension, so
 * entries that differ only in extension count as a match. colorRows paints every unmatched entry
 * red and every matched one black in both grids, and reports whether any mismatch exists.
 * removeMismatch deletes the unmatched rows from both grids. Both methods do nothing unless both
 * folder strings are non-empty, and both report errors through CsConf.ShowMsg rather than
 * throwing. Each check scans every row of one grid against every row of the other, in both
 * directions.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace WordCompare
{
    public class Functions
    {

        /// <summary>
        /// Returns true only when at least one row in either grid has no match in the other. It
        /// returns false when all rows match, when a folder string is empty, or when an exception
        /// is caught.
        /// </summary>
        public bool colorRows(string txtInFolder1, string txtInFolder2, DataGridView dgvFiles1, DataGridView dgvFiles2)                             //Colors cells in datagrids
        {
            // When either folder string is null or empty, neither grid is touched.
            if (!String.IsNullOrEmpty(txtInFolder1) && !String.IsNullOrEmpty(txtInFolder2))
            {
                // A first cell holding null makes ToString throw. The catch then shows the message
                // and returns false, and colours already set stay in place.
                try
                {
                    bool retVal = false;
                    foreach (DataGridViewRow row in dgvFiles1.Rows)                                             //Loops through each row on the dgv1
                    {
                        bool found = false;

                        foreach (DataGridViewRow row2 in dgvFiles2.Rows)                                        //Loops through each row on the dgv2
                        {

                            // The comparison is ordinal and case-sensitive, so "Report.docx" and
                            // "Report.pdf" match, but "report.docx" and "Report.docx" do not.
                            if (Path.GetFileNameWithoutExtension(row.Cells[0].Value.ToString()) == Path.GetFileNameWithoutExtension(row2.Cells[0].Value.ToString()))              //Compares for matching documents
                            {
                                // A matched cell is set back to black, so a name left red by an
                                // earlier call turns black once its partner is present.
                                row.Cells[0].Style.ForeColor = Color.Black;
                                row.Cells[0].Style.SelectionForeColor = Color.Black;
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            row.Cells[0].Style.ForeColor = Color.Red;
                            row.Cells[0].Style.SelectionForeColor = Color.Red;
                            retVal = true;
                        }
                    }

                    // The second pass checks from the other side, because a name that exists only
                    // in the second grid is never visited by the first pass.
                    foreach (DataGridViewRow row2 in dgvFiles2.Rows)
                    {
                        bool found = false;

                        foreach (DataGridViewRow row in dgvFiles1.Rows)
                        {
                            if (Path.GetFileNameWithoutExtension(row2.Cells[0].Value.ToString()) == Path.GetFileNameWithoutExtension(row.Cells[0].Value.ToString()))
                            {
                                row2.Cells[0].Style.ForeColor = Color.Black;
                                row2.Cells[0].Style.SelectionForeColor = Color.Black;
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            row2.Cells[0].Style.ForeColor = Color.Red;
                            row2.Cells[0].Style.SelectionForeColor = Color.Red;
                            retVal = true;
                        }
                    }

                    // Mono repaints no grid when a cell's style changes: show the colours at once.
                    dgvFiles1.Invalidate();
                    dgvFiles2.Invalidate();
                    if (retVal)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    CsConf.ShowMsg("Error while coloring missing files.\n\n" + ex.Message);
                    return false;
                }
            }
            return false;


        }

        /// <summary>
        /// Removes every row in either grid whose first-cell name, without extension, has no match
        /// in the other grid. Nothing is returned, and a caught exception is only reported.
        /// </summary>
        public void removeMismatch(string txtInFolder1, string txtInFolder2, DataGridView dgvFiles1, DataGridView dgvFiles2)                             //Remove missing files in datagrids
        {
            if (!String.IsNullOrEmpty(txtInFolder1) && !String.IsNullOrEmpty(txtInFolder2))
            {
                try
                {
                    System.Collections.Generic.List<int> badRows1 = new System.Collections.Generic.List<int>();
                    System.Collections.Generic.List<int> badRows2 = new System.Collections.Generic.List<int>();

                    // All unmatched indices are gathered before any row is removed, so removals
                    // cannot shift indices that are still being compared.
                    for (int i = 0; i < dgvFiles1.Rows.Count; i++)                                              //Loop through each row in the first datagrid
                    {
                        bool found = false;

                        for (int j = 0; j < dgvFiles2.Rows.Count; j++)                                          //Loop through each row in the second datagrid
                        {
                            if (Path.GetFileNameWithoutExtension(dgvFiles1.Rows[i].Cells[0].Value.ToString()) == Path.GetFileNameWithoutExtension(dgvFiles2.Rows[j].Cells[0].Value.ToString()))        //Compares the files name for matching documents
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // Indices are stored in ascending order because i only increases, and
                            // the reverse removal below relies on that.
                            badRows1.Add(i);                                                                    //Stores the missing row index on the first datagrid
                        }
                    }

                    for (int j = 0; j < dgvFiles2.Rows.Count; j++)
                    {
                        bool found = false;

                        for (int i = 0; i < dgvFiles1.Rows.Count; i++)
                        {
                            if (Path.GetFileNameWithoutExtension(dgvFiles2.Rows[j].Cells[0].Value.ToString()) == Path.GetFileNameWithoutExtension(dgvFiles1.Rows[i].Cells[0].Value.ToString()))
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            badRows2.Add(j);
                        }
                    }

                    // Removing from the last stored index backwards keeps the earlier indices
                    // valid. With badRows1 = [1, 3], row 3 goes first and index 1 still points at
                    // the right row; removing row 1 first would shift the old row 3 to index 2.
                    for (int i = badRows1.Count; i > 0; i--)
                    {
                        dgvFiles1.Rows.RemoveAt(badRows1[i - 1]);                                               //Removes the missing rows on the first datagrid
                    }

                    for (int i = badRows2.Count; i > 0; i--)
                    {
                        dgvFiles2.Rows.RemoveAt(badRows2[i - 1]);                                               //Removes the missing rows on the second datagrid
                    }
                }
                catch (Exception ex)
                {
                    // Rows removed before the exception stay removed, so the grids can be left
                    // partly pruned.
                    CsConf.ShowMsg("Error while removing missing files.\n\n" + ex.Message);
                }
            }
        }



    }
}
