#region ENGLISH DESCRIPTION
/*
 * DgvSASDataset: a DataGridView to open and examine SAS datasets in CSV format with labels and formats.
 *
 */
#endregion

#region TRADUCTION FRANCAISE DE LA DESCRIPTION
/*
 * DgvSASDataset: contrôle pour ouvrir et examiner des jeux de données SAS en format CSV avec labels et formats.
 *
 */
#endregion

using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace SAS
{
  #pragma warning disable 612 //  'System.Windows.Forms.DataGridView.ColumnHeadersHeightSizeMode' is obsolete

  /// <summary>
  /// Read-only grid that loads a dataset on a background worker through CsSAS.SASDataset and binds
  /// the table's DefaultView. Each column shows its caption as header text and keeps the variable
  /// name in Tag. Row filters and sorts are set on that DefaultView. Column visibility is set on
  /// the grid columns. Header names and cell values can be dragged out as text.
  /// </summary>
  [ToolboxBitmap(typeof(DataGridView))]
	public class DgvSASDataset : DataGridView
	{
    /// <summary>
    /// The loaded table, assigned only in the worker-completed handler on the UI thread. Filters
    /// and sorts act on its DefaultView, which is the view SetDataSource binds, so any change shows
    /// in the grid at once.
    /// </summary>
    private DataTable datatable;

    /// <summary>
    /// Path passed to the last OpenData call. ReloadData, DataSetName, DataDirectory and the
    /// full-dataset Excel export read it, and CloseOpenedData clears it.
    /// </summary>
    private string datapath;
		
    /// <summary>
    /// When true, the worker does not bind the table itself. On completion, a table with more than
    /// 20 columns is held behind the "Display data" button, and a smaller one is bound directly.
    /// </summary>
    public bool DelayOpenWithButton;

    /// <summary>
    /// Maps variable names to CsSAS.DataTableVarProperties, as the casts in the lookups show. It
    /// stays null until the first load completes.
    /// </summary>
    private Hashtable varproperties;

    private IContainer components;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenu colcontextmenu;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems2;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem colctxCopyVarName;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem colctxViewDistinct;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems1;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuHeading kryptonContextMenuHeading1;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem kryptonContextMenuItem3;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems3;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem kryptonContextMenuItem4;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems4;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem kryptonContextMenuItem5;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem colctxHide;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem kryptonContextMenuItem8;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems6;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem ctxOrderAscending;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem ctxOrderDescending;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenu cellcontextmenu;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems5;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem ctxCopySelection;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems kryptonContextMenuItems7;
    /// <summary>
    /// Shown at position 10,10 while a load runs. It shares that position with btnDelayOpen, and
    /// the load paths show only one of the two at a time.
    /// </summary>
    private Label lblLoading;
    /// <summary>
    /// Appears instead of the loading label when a wide table is held back. Clicking it binds the
    /// table that is already loaded.
    /// </summary>
    private ComponentFactory.Krypton.Toolkit.KryptonButton btnDelayOpen;
    private ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem colctxVarProp;

    /// <summary>
    /// Set to true in OpenData and back to false in SetDataSource or on a failed load.
    /// CheckIfCanDoOperationOnData refuses user actions while it is true.
    /// </summary>
    public bool LoadingData { get; set; }

    public DataTable DataTable
    {
      get { return datatable; }
    }

    #region EVENEMENT ET FONCTIONS DE RAPPEL

    /// <summary>
    /// Carries a row count. It is raised after a load, after each filter or reset, and with 0 when
    /// the data is closed.
    /// </summary>
    public class NobsChangeEventArgs : EventArgs
    {
      public int Nobs { get; internal set; }
      public NobsChangeEventArgs(int nobs)
      {
        Nobs = nobs;
      }
    }
    public delegate void NobsChangeHandler(object sender, NobsChangeEventArgs data);
    public event NobsChangeHandler NobsChange;
    /// <summary>
    /// The sender argument is not used; listeners always receive this grid as sender.
    /// </summary>
    protected void OnNobsChange(object sender, int nobs)
    {
      if (NobsChange != null)
      {
        NobsChangeEventArgs args = new NobsChangeEventArgs(nobs);
        NobsChange(this, args);
      }
    }

    /// <summary>
    /// Filename is null when raised from CloseOpenedData, so listeners can clear their display.
    /// </summary>
    public class DataFileOpenedEventArgs : EventArgs
    {
      public string Filename { get; internal set; }
      public DataFileOpenedEventArgs(string filename)
      {
        Filename = filename;
      }
      /// <summary>
      /// File name with its extension, taken from the full path, for example "class.sas7bdat".
      /// Returns an empty string for a null or blank Filename.
      /// </summary>
      public string ShortName
      {
        get
        {
          if (string.IsNullOrWhiteSpace(Filename))
            return string.Empty;
          return new FileInfo(Filename).Name;
        }
      }
    }
    public delegate void DataFileOpenedHandler(object sender, DataFileOpenedEventArgs data);
    public event DataFileOpenedHandler DataFileOpened;
    /// <summary>
    /// Called after a load whose worker produced a result, and with null on close. A load whose
    /// worker returned no result does not raise it.
    /// </summary>
    protected void OnDataFileOpened(string filename)
    {
      if (DataFileOpened != null)
      {
        DataFileOpenedEventArgs args = new DataFileOpenedEventArgs(filename);
        DataFileOpened(this, args);
      }
    }
    #endregion

    #region Délégués

    // Délégués pour accéder à des ressources d'interfaces utilisateurs depuis un autre thread.
    // Ils permettent d'éviter des soucis de verrouillage et des blocages du thread appellant.
    // Les versions anonymes avec lambda expression pourraient être utilisées, mais je préfère ne pas les utiliser
    // pour conserver la compatibilité avec .NET 2.0 et Visual Studio 2005.
    private delegate void RaiseMessageDelegate(string Msg);

    /// <summary>
    /// Lets the worker thread hand the table to SetDataSource, which re-invokes itself on the UI
    /// thread.
    /// </summary>
    private delegate void SetDataSourceDelegate(DataTable datatable);
    #endregion

    public DgvSASDataset()
		{
			InitializeComponent();

      BackgroundColor = Color.White;
      BorderStyle = BorderStyle.Fixed3D;
      ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      AllowUserToResizeColumns = true;
      AllowUserToResizeRows = true;
      // Column reordering by mouse is turned off while header dragging is allowed, because both
      // start with a left-button drag on a header. The AllowDragVariableNames setter keeps the two
      // in step.
      AllowUserToOrderColumns = !allowDragVariableNames;
      ReadOnly = true;

			LoadingData = false;
			// The label and the button are added as child controls here, not in
			// InitializeComponent, so they are drawn over the grid's own surface.
			Controls.Add(this.lblLoading);
			lblLoading.Left = 10;
			lblLoading.Top = 10;

      Controls.Add(btnDelayOpen);
      btnDelayOpen.Left = 10;
      btnDelayOpen.Top = 10;

      // Subscribed here rather than in the designer code; it starts the drag of header names and
      // cell values.
      this.MouseDown += new MouseEventHandler(Event_MouseDown);
    }

    /// <summary>
    /// Only the first dropped path is used, and only if that file exists; its extension is not
    /// checked. The else belongs to the inner if, so the hint appears only for a file drop whose
    /// first entry is unusable. Drops in other formats are ignored.
    /// </summary>
    public void DgvSASDataset_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      var dataFormatInput = new List<string>(e.Data.GetFormats());
      if (dataFormatInput.Contains("FileDrop"))
        if (e.Data.GetData("FileDrop") is string[] informationInput && informationInput[0].Length > 0 && File.Exists(informationInput[0]))
          OpenData(informationInput[0]);
        else
          Message.InfoMessage("Please drag a SAS dataset file (*.sas7bdat).");
    }
    /// <summary>
    /// Accepts any file drop and refuses every other data format, so DragDrop only sees file lists.
    /// </summary>
    public void DgvSASDataset_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
      var dataFormatInput = new List<string>(e.Data.GetFormats());
      if (dataFormatInput.Contains("FileDrop"))
        e.Effect = DragDropEffects.Move;
      else
        e.Effect = DragDropEffects.None;
    }

    // Quand on clique sur le label d'une variable pour l'intégrer dans une édition
    private void Event_MouseDown(object sender, MouseEventArgs e)
    {
      // The SizeWE cursor test skips the drag while the user is resizing a column border, so
      // resizing still works.
      if (Cursor != Cursors.SizeWE && AllowDragVariableNames && datatable != null)
        if (e.Button == MouseButtons.Left)
        {
          var clickposition = HitTest(e.X, e.Y);
          if (clickposition.ColumnIndex >= 0)
          {
            DataObject dataObj = new DataObject();
            if (clickposition.Type == DataGridViewHitTestType.ColumnHeader)
            {
              // The grid column index is used directly on the table's columns. This relies on
              // SetDataSource, where grid column i matches table column i.
              var varname = datatable.Columns[clickposition.ColumnIndex].ColumnName;
              dataObj.SetData(DataFormats.Text, varname);

              // Alongside the plain name, the variable's properties travel in the Serializable
              // format, so a drop target can also read label and format.
              if (VariableProperties.ContainsKey(varname))
              {
                var varprop = VariableProperties[varname] as CsSAS.DataTableVarProperties;
                if (varprop != null)
                  dataObj.SetData(DataFormats.Serializable, varprop);
              }
            
              DoDragDrop(dataObj, DragDropEffects.Copy);
              // Returning here keeps a header drag from also being handled as a cell drag below.
              return;

            }

            if (clickposition.Type == DataGridViewHitTestType.Cell)
              if (clickposition.RowIndex >= 0)
              {
                var value = this[clickposition.ColumnIndex, clickposition.RowIndex].Value;
                if (value != null && value.ToString().Length > 0)
                {
                  string strvalue = value.ToString();
                  // String values are wrapped in single quotes unless they already contain one:
                  // ABC becomes 'ABC' and O'Neil stays as is. Numeric values are dragged unquoted.
                  if (datatable.Columns[clickposition.ColumnIndex].DataType.ToString().Equals("System.String"))
                    if (!strvalue.Contains("'"))
                      strvalue = "'" + strvalue + "'";
                  
                  
                  dataObj.SetData(DataFormats.Text, strvalue);
                  DoDragDrop(dataObj, DragDropEffects.Copy);
                }
              }
          }
        }
    }

    /// <summary>
    /// This handler and the next accept only string data. They pair with the two drop handlers
    /// below on a Krypton text box.
    /// </summary>
    public void KryptonTextBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(string)))
        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
    }
    public void KryptonTextBox_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(string)))
        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
    }

    /// <summary>
    /// A space is inserted unless the box is empty, already ends with a space, or the dropped text
    /// starts with one. Dropping "AGE" onto "where" gives "where AGE"; dropping it onto "where "
    /// gives "where AGE".
    /// </summary>
    public void KryptonTextBox_DragDrop_Append(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(string)))
      {
        var editbox = sender as ComponentFactory.Krypton.Toolkit.KryptonTextBox;
        if (editbox != null)
        {
          var strAdd = e.Data.GetData(System.Windows.Forms.DataFormats.Text).ToString();
          if (editbox.Text.Length.Equals(0) || editbox.Text.EndsWith(" ") || strAdd.StartsWith(" "))
            editbox.Text = editbox.Text + strAdd;
          else
            editbox.Text = editbox.Text + " " + strAdd;
        }
      }
    }
    /// <summary>
    /// The box's whole text is replaced by the dropped text.
    /// </summary>
    public void KryptonTextBox_DragDrop_Replace(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(string)))
      {
        var editbox = sender as ComponentFactory.Krypton.Toolkit.KryptonTextBox;
        if (editbox != null)
          editbox.Text = e.Data.GetData(System.Windows.Forms.DataFormats.Text).ToString();
      }
    }

    #region ACTIONS SUR LES DONNEES

    /// <summary>
    /// Indique si une action peut être réalisée sur les données, ou si les données sont en cours de chargement
    /// </summary>
    /// <returns>True si on n'est pas en cours de chargement des données</returns>
    private bool CheckIfCanDoOperationOnData()
    {
      // Showing the message is a side effect of every refused call, so callers only need to test
      // the result.
      if (LoadingData)
        Message.InfoMessage("Please wait that data has been loaded before performing any action");

      return !LoadingData;
    }

    /// <summary>
    /// Starts an asynchronous load. The grid is cleared, the path and the loading flag are
    /// recorded, and a new BackgroundWorker is started for each call. The catch covers only this
    /// setup; errors during the load itself are reported from the worker.
    /// </summary>
    public void OpenData(string datasetpath)
    {
      try
      {
        if (CheckIfCanDoOperationOnData() == false)
          return;

        DataSource = null;
        
        // Update the interface controls
        lblLoading.Visible = true;

				// Set 'global' values before starting the background thread
				datapath = datasetpath;
				// Set before the worker starts, so a second OpenData, or any filter, sort or find,
				// is refused until SetDataSource clears it.
				LoadingData = true;

        BackgroundWorker bwopendata = new BackgroundWorker();
        bwopendata.DoWork += bwopendata_DoWork;
        bwopendata.RunWorkerCompleted += bwopendata_RunWorkerCompleted;
        bwopendata.RunWorkerAsync(datasetpath);
      }
      catch(Exception ex)
			{
        Message.InfoMessage("An error occured while opening the file '" + datasetpath + "':\n" + ex.Message);
        LoadingData = false;
        lblLoading.Visible = false;
			}
    }

    /// <summary>
    /// Can be called from the worker thread. Invoke runs the message on the UI thread and waits for
    /// it to return before the worker continues.
    /// </summary>
    private void RaiseMessage(string Msg)
    {
      if (InvokeRequired)
      {
        Invoke(new RaiseMessageDelegate(RaiseMessage), Msg);
        return;
      }

      Message.InfoMessage(Msg);
    }

    /// <summary>
    /// Runs on the UI thread when the worker was started from it. A null Result means the worker
    /// returned early or caught an exception; only the loading state is reset then, and no events
    /// are raised.
    /// </summary>
    private void bwopendata_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      var argresults = e.Result as object[];
      if (argresults == null)
      {
        LoadingData = false;
        lblLoading.Visible = false;
        return;
      }
      // Both fields are set here on the UI thread. The worker uses a local table of its own, so
      // the fields are never written from the worker thread.
      datatable = argresults[0] as DataTable;
      varproperties = argresults[1] as Hashtable;

      // The row count is reported even when the table is held behind the button and not yet
      // displayed.
      if (datatable != null)
        OnNobsChange(this, DataTable.Rows.Count); // Datatable is initialized in another thread, and not null at this time


      // Delay the display of good datasets
      if (DelayOpenWithButton)
        if (datatable != null && datatable.Columns.Count > 20)
        {
          // With delayed opening and more than 20 columns, the table is kept and the button is
          // shown, so LoadingData stays true until the button is clicked. A table of 20 columns or
          // fewer, or a null table, goes to SetDataSource, which also ends the loading state.
          if (lblLoading.InvokeRequired)
            lblLoading.Invoke((MethodInvoker)(() => { lblLoading.Visible = false; }));
          else
            lblLoading.Visible = false;

          if (btnDelayOpen.InvokeRequired)
            btnDelayOpen.Invoke((MethodInvoker)(() => { btnDelayOpen.Visible = true; }));
          else
            btnDelayOpen.Visible = true;
        }
        else
          SetDataSource(datatable);

      OnDataFileOpened(datapath);
    }

		/// <summary>
		/// Loads the file on the worker thread. In the default mode it binds the table right away
		/// through the marshalled SetDataSource, before completion stores it in the field.
		/// </summary>
		private void bwopendata_DoWork(object sender, DoWorkEventArgs e)
    {
      if (e.Argument == null)
        return;
      
      var datasetpath = e.Argument.ToString();

      try
      {
        // This local variable shadows the field of the same name; the field is assigned later from
        // Result.
        DataTable datatable = CsSAS.SASDataset(datasetpath, out string warningmsg, out Hashtable varprop);
        object[] results = { datatable, varprop };
        
        if (DelayOpenWithButton == false)
          SetDataSource(datatable);

        // Result is set only after a load that did not throw, so a failed load leaves it null. The
        // completed handler treats that null as the failure case.
        e.Result = results;

        // A warning from the reader is shown after the result is stored, so the data is still
        // used.
        if (string.IsNullOrEmpty(warningmsg) == false)
          RaiseMessage(warningmsg);

      }
      catch (Exception ex)
      {
        // Result stays null here, which tells the completed handler that the load failed.
        RaiseMessage("An error occured while opening the file '" + datasetpath + "':\n" + ex.Message);
      }
    }

    /// <summary>
    /// Set the datasource, update the interface.
    /// Do not call directly within a non-UI thread !
    /// </summary>
    /// <param name="datatable">The datatable corresponding to the SAS dataset</param>
    private void SetDataSource(DataTable datatable)
    {
      // Re-enters itself on the UI thread when called from the worker.
      if (InvokeRequired)
      {
        Invoke(new SetDataSourceDelegate(SetDataSource), datatable);
        return;
      }

      if (datatable != null)
      {
        // The bound view is the table's DefaultView, so RowFilter and Sort set elsewhere on
        // DataTable.DefaultView change what the grid shows.
        DataSource = datatable.DefaultView;
        for (int i = 0; i < datatable.Columns.Count; i++)
        {
          // The header shows the caption, usually the label. Tag keeps the real column name, and
          // every name lookup in this class reads Tag.
          Columns[i].HeaderText = datatable.Columns[i].Caption;
          Columns[i].Tag = datatable.Columns[i].ColumnName;
          // Programmatic mode stops header clicks from sorting, which leaves right-clicks free for
          // the column menu. Sorting goes through SortData or the menu instead.
          Columns[i].SortMode = DataGridViewColumnSortMode.Programmatic;
        }
      }

      // Runs for a null table as well, so a failed or empty load still ends the loading state.
      LoadingData = false;
      lblLoading.Visible = false;
    }

    public enum OpenWhatInExcel { FullDataset, CurrentView };
    /// <summary>
    /// FullDataset opens the source file when a path is known, and otherwise the unfiltered table.
    /// CurrentView passes the DefaultView with its current filter and sort.
    /// </summary>
    public void OpenInExcel(OpenWhatInExcel openwhat = OpenWhatInExcel.FullDataset)
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      if (DataTable == null)
        return;

      if (openwhat == OpenWhatInExcel.FullDataset)
      {
        // A path is preferred, so the export uses the file rather than the table held in memory.
        if (string.IsNullOrEmpty(datapath) == false)
          CsExcel.OpenDatasetInExcel(datapath, true);
        else if (datatable != null)
        {
          string datatablename = DataSetName;
          if (string.IsNullOrWhiteSpace(datatablename))
            CsExcel.OpenDataViewInExcel(new DataView(datatable), "Data", varproperties);
          else
            CsExcel.OpenDataViewInExcel(new DataView(datatable), datatablename, varproperties);
        }
      }
      else if (openwhat == OpenWhatInExcel.CurrentView)
      {
        string datatablename = DataSetName;
        if (string.IsNullOrWhiteSpace(datatablename))
          CsExcel.OpenDataViewInExcel(DataTable.DefaultView, "Data", varproperties);
        else
          CsExcel.OpenDataViewInExcel(DataTable.DefaultView, datatablename, varproperties);
      }
    }

    /// <summary>
    /// The field is cleared first, then the same path is loaded again. With no recorded path this
    /// leaves the grid with no table.
    /// </summary>
    public void ReloadData()
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      datatable = null;
      if (string.IsNullOrWhiteSpace(datapath) == false)
        OpenData(datapath);
    }

    /// <summary>
    /// Returns the number of observations (rows) visible
    /// </summary>
    public int NObsVisible
    {
      get
      {
        // Counts the rows of the bound view after its RowFilter. It gives 0 while nothing is
        // bound, for example while a wide table waits behind the button.
        DataView dataview = DataSource as DataView;
        if (dataview == null)
          return 0;

        return dataview.Count;
      }
    }

    /// <summary>
    /// Filter observations (rows) or variables (columns) (or both)
    /// </summary>
    /// <param name="query">Text typed in the filter textbox (as the user typed)</param>
    /// <param name="filtertype">What to filter</param>
    /// <param name="matchcase">True if case consideration must be taken into account</param>
    /// <param name="matchentirecell">True if the value given by query must correspond to the complete value of the cell</param>
    public enum FilterDataType { Rows, Columns, Variables }
    /// <summary>
    /// Three modes. Variables shows columns by name or label. Rows sets the view's RowFilter.
    /// Columns shows only the columns whose displayed cells match. Each mode ends by reporting the
    /// visible row count.
    /// </summary>
    public void FilterData(string query, FilterDataType filtertype, bool matchcase = false, bool matchentirecell = false)
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      if (DataTable == null)
        return;

      // Filter variables (columns) only
      if (filtertype == FilterDataType.Variables)
      {
        // A single word with matchentirecell off is a substring match on the header text, so "ag"
        // shows columns labelled "Age" or "Stage". Several words, or matchentirecell, need an
        // exact name match against Tag, ignoring case: "age sex" shows only AGE and SEX. An empty
        // query with matchentirecell off changes nothing.
        string[] words = query.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 1 && matchentirecell == false)
        {
          string searchtext = words[0].ToLower();
          foreach (DataGridViewColumn col in Columns)
          {
            if (matchcase == false)
              col.Visible = col.HeaderText.ToLower().Contains(searchtext);
            else
              col.Visible = col.HeaderText.Contains(words[0]);
          }
        }
        else if (words.Length > 0 || matchentirecell)
          foreach (DataGridViewColumn col in Columns)
          {
            if (col.Tag != null)
              col.Visible = words.Any(s => s.Equals(col.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase));
            else
              col.Visible = false;
          }
      }
      // Filter observations (rows) only
      else if (filtertype == FilterDataType.Rows)
      {
        // Filter with a query in C#
        if (query.Trim().Contains(" ") || query.Contains("=") || query.Contains("<") || query.Contains(">")) // Filter with a query
        {
          // A space inside the trimmed query, or any of = < >, makes it an expression converted by
          // CsData.ConvertSASToSQL. If the result is rejected, the previous filter is put back.
          var previousfilter = DataTable.DefaultView.RowFilter;
          try
          {
            DataTable.DefaultView.RowFilter = CsData.ConvertSASToSQL(query);
          }
          catch (Exception ex)
          {
            Message.InfoMessage("Cannot use the given filter expression:\n" + ex.Message);
            DataTable.DefaultView.RowFilter = previousfilter;
          }
        }
        // Filter with a search ccriterion
        else
        {
          // A plain search term is ORed across the columns. For query 12 over NAME (string), AGE
          // (Int32) and W (Double) it gives "NAME LIKE '*12*' OR AGE=12 OR W=12". A query of 1.5
          // skips the integer columns, and a non-numeric query only searches the string columns.
          double doubleQueryValue;
          bool queryisdouble = double.TryParse(query, out doubleQueryValue);
          int intQueryValue;
          bool queryisint = int.TryParse(query, out intQueryValue);

          var filterexpr = string.Empty;
          foreach (DataColumn col in DataTable.Columns)
          {
            if (col.DataType == Type.GetType("System.String")) // For string variables
            {
              if (string.IsNullOrWhiteSpace(filterexpr) == false)
                filterexpr += " OR ";
              // Single quotes are doubled so the term stays inside the LIKE literal, and the
              // wildcards and brackets in the term are bracketed so they match as plain text. The
              // stars make it a "contains" match.
              filterexpr = filterexpr + col.ColumnName + " LIKE '*" + System.Text.RegularExpressions.Regex.Replace(query.Replace("'", "''"), @"[\[\]*%]", "[$0]") + "*'";
            }
            // For numerics
            else if (queryisdouble && (col.DataType == Type.GetType("System.Decimal") || col.DataType == Type.GetType("System.Double") ||    col.DataType == Type.GetType("System.Single"))) // Numeric variable
            {
              if (string.IsNullOrWhiteSpace(filterexpr) == false)
                filterexpr += " OR ";
              // Invariant culture makes the decimal separator a dot, which the filter syntax needs
              // whatever the current culture.
              filterexpr = filterexpr + col.ColumnName + "=" + doubleQueryValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (queryisint && (col.DataType == Type.GetType("System.Int16") || col.DataType == Type.GetType("System.Int32") || col.DataType == Type.GetType("System.Int64") 
              || col.DataType == Type.GetType("System.UInt16") || col.DataType == Type.GetType("System.UInt32") || col.DataType == Type.GetType("System.UInt64"))) // Numeric variable
            {
              if (string.IsNullOrWhiteSpace(filterexpr) == false)
                filterexpr += " OR ";
              filterexpr = filterexpr + col.ColumnName + "=" + intQueryValue.ToString();
            }
          }
          // If no column could take the term, for example a word on a table with no string
          // columns, the filter is reset. That also makes every column visible again.
          if (string.IsNullOrWhiteSpace(filterexpr) == false)
            DataTable.DefaultView.RowFilter = filterexpr;
          else
            ResetFilter();
        }
      }
      else if (filtertype == FilterDataType.Columns)
      {
        // Columns mode scans the grid rows, which are the rows that pass the current RowFilter. A
        // column is shown once any of its cells matches, and is not checked again after that.
        bool[] IsColumnVisible = new bool[Columns.Count];
        for (int icol = 0; icol < Columns.Count; icol++)
          IsColumnVisible[icol] = false;

        string[] words = query.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);

        foreach (DataGridViewRow row in Rows)
          for (int icol = 0; icol < Columns.Count; icol++)
            if (IsColumnVisible[icol] == false)
            {
              var colvalue = row.Cells[icol].Value;
              if (colvalue != null)
              {
                string colvalstr = colvalue.ToString();
                // Entire-cell matching compares against the whole query. Otherwise any one of the
                // split words may appear in the cell, so an empty word list hides every column.
                if (matchentirecell)
                {
                  if (matchcase)
                    IsColumnVisible[icol] = colvalstr.Equals(query);
                  else
                    IsColumnVisible[icol] = colvalstr.Equals(query, StringComparison.InvariantCultureIgnoreCase);
                }
                else
                {
                  if (matchcase)
                    IsColumnVisible[icol] = words.Any(s => colvalstr.Contains(s));
                  else
                    IsColumnVisible[icol] = words.Any(s => colvalstr.ToLowerInvariant().Contains(s.ToLowerInvariant()));
                }
              }
            }

        for (int icol = 0; icol < Columns.Count; icol++)
          Columns[icol].Visible = IsColumnVisible[icol];
      }

      // Update the indicators of the number of observations
      OnNobsChange(this, NObsVisible);
    }

    /// <summary>
    /// Clears only the row filter and shows every column again; the current sort is kept.
    /// </summary>
    public void ResetFilter()
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      if (DataTable == null)
        return;

      DataTable.DefaultView.RowFilter = "";
      foreach (DataGridViewColumn col in Columns)
        col.Visible = true;

      // Update the indicators of the number of observations
      OnNobsChange(this, NObsVisible);
    }

    /// <summary>
    /// Find a text within the data
    /// </summary>
    /// <param name="text">The text to be found</param>
    /// <param name="findtype">Where to find: in text or variable</param>
    /// <param name="direction">Search sens</param>
    /// <param name="matchcase">True if case consideration must be taken into account</param>
    /// <param name="matchentirecell">True if the value given by query must correspond to the complete value of the cell</param>
    public enum FindTextType { Data, Variables }
    public enum FindDirection { Previous, Next, None }
    /// <summary>
    /// Finds the next or previous cell or column whose content matches and selects it, stopping at
    /// the first hit. Direction None does nothing in Data mode. Variables mode always searches
    /// forward.
    /// </summary>
    public void FindText(string text, FindTextType findtype, FindDirection direction = FindDirection.Next, bool matchcase = false, bool matchentirecell = false)
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      // A blank search does nothing, so the word-based matching below never sees an empty list
      // from blank input.
      if (text.Trim().Length.Equals(0))
        return;

      string textlowcase = text.ToLower();

      string[] words = text.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);

      if (findtype == FindTextType.Data)
      {
        // The search starts from the first entry of SelectedCells, or from cell 0,0 when nothing
        // is selected.
        int currentrow = 0;
        int currentcol = 0;
        if (SelectedCells.Count > 0)
        {
          currentrow = SelectedCells[0].RowIndex;
          currentcol = SelectedCells[0].ColumnIndex;
        }

        // Forward search runs in row-major order from the cell after the current one to the end,
        // then wraps from the top to the cell before it; the current cell itself is never tested.
        // With 3 columns and current cell row 1, column 1, the order is (1,2), row 2 onward, then
        // (0,0) to (0,2), then (1,0).
        if (direction == FindDirection.Next)
        {
          // Going forward: current row from current column
          for (int irow = currentrow; irow < Rows.Count; irow++)
            for (int icol = 0; icol < Columns.Count; icol++)
              if (icol > currentcol || irow != currentrow)
                if (FindTextInCell(icol, irow, text, textlowcase, matchcase, matchentirecell))
                  return; // exit the method because the search found an occurence

          // Going forward: loop from column 0 to current column in the current row
          for (int irow = 0; irow <= currentrow; irow++)
            for (int icol = 0; icol < Columns.Count; icol++)
            {
              if (irow == currentrow && icol >= currentcol) // Stop when reaching current position
                break;

              if (FindTextInCell(icol, irow, text, textlowcase, matchcase, matchentirecell))
                return; // exit the method because the search found an occurence
            }

          return;
        }
        else if (direction == FindDirection.Previous)
        {
          // Going backward: Loop from current col down to 0 in the current row           
          for (int irow = currentrow; irow >= 0; irow--)
            for (int icol = this.Columns.Count - 1; icol >= 0; icol--)
            {
              // Backward search first covers the cells before the current one, back to the top. It
              // then wraps from the last row down to the cells after the current one in its own
              // row, again never testing the current cell.
              if (irow == currentrow && icol >= currentcol) // Go down to current position
                continue;

              if (FindTextInCell(icol, irow, text, textlowcase, matchcase, matchentirecell))
                return; // exit the method because the search found an occurence
            }

          // Going backward: loop from last col up to current column in the last rows
          for (int irow = (Rows.Count - 1); irow >= currentrow; irow--)
            for (int icol = (Columns.Count - 1); icol >= 0; icol--)
            {
              if (icol <= currentcol && irow == currentrow) // Stop when reaching current position
                break;

              if (FindTextInCell(icol, irow, text, textlowcase, matchcase, matchentirecell))
                return; // exit the method because the search found an occurence
            }

          return;
        }
      }
      else if (findtype == FindTextType.Variables)
      {
        // Starting at -1 makes the first loop begin at column 0 when nothing is selected. With a
        // selection, the search starts at the next column and wraps round to the current one,
        // which is tested last.
        int currentcol = -1;
        if (SelectedCells.Count > 0)
          currentcol = SelectedCells[0].ColumnIndex;

        for (int icol = currentcol + 1; icol < Columns.Count; icol++)
          if (FindTextInVar(icol, text, words, matchcase, matchentirecell))
            return;

        for (int icol = 0; icol <= currentcol; icol++)
          if (FindTextInVar(icol, text, words, matchcase, matchentirecell))
            return;
      }
    }

    // Search for a variable name
    private bool FindTextInVar(int icol, string text, string[] words, bool matchcase, bool matchentirecell)
    {
      // Uses the same matching rules as the Variables mode of FilterData. Hidden columns never
      // match.
      DataGridViewColumn col = Columns[icol];

      if (col.Visible == false)
        return false;

      bool found = false;

      if (words.Length == 1 && matchentirecell == false)
      {
        string searchtext = words[0].ToLower();
        found = false;

        if (matchcase == false)
          found = (col.HeaderText.ToLower().Contains(searchtext));
        else
          found = (col.HeaderText.Contains(words[0]));
      }
      else if (words.Length > 0 || matchentirecell)
      {
        // A check to avoid a crash in weird cases
        if (col.Tag != null)
          found = words.Any(s => s.Equals(col.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase));
      }

      // A column is found by selecting its cell in the first row, so with no row shown it
      // cannot be.
      if (found && Rows.Count > 0)
      {
        ClearSelection();
        this[icol, 0].Selected = true;
        ScrollToDisplaySelectedCell();
        return true;
      }

      return false;
    }

    // Search for a value in a cell
    private bool FindTextInCell(int icol, int irow, string text, string textlowcase, bool matchcase, bool matchentirecell)
    {
      // Hidden columns are skipped, so a value in a column hidden by a filter is never found.
      if (Columns[icol].Visible == false)
        return false;

      var colvalue = this[icol, irow].Value;
      if (colvalue != null)
      {
        var valtext = colvalue.ToString();

        bool found = false;
        // The case-insensitive contains test uses the lowered search text that the caller computed
        // once, rather than lowering it for every cell.
        if (matchentirecell)
        {
          if (matchcase && valtext.Equals(text))
            found = true;
          if (!matchcase && valtext.Equals(text, StringComparison.InvariantCultureIgnoreCase))
            found = true;
        }
        else
        {
          if (matchcase && valtext.Contains(text))
            found = true;
          if (!matchcase && valtext.ToLowerInvariant().Contains(textlowcase))
            found = true;
        }

        if (found)
        {
          ClearSelection();
          this[icol, irow].Selected = true;
          ScrollToDisplaySelectedCell();
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Scrolls only when the first selected cell is off screen and its column is visible; the
    /// loading check makes it do nothing during a load.
    /// </summary>
    public void ScrollToDisplaySelectedCell()
    {
      if (CheckIfCanDoOperationOnData() == false)
        return;

      if (SelectedCells.Count > 0)
        if (SelectedCells[0].Displayed == false)
        {
          if(Columns[SelectedCells[0].ColumnIndex].Visible)
          {
            // The target is placed five columns from the left edge and two rows from the top,
            // clamped at 0, and a hidden first column gives way to the next visible one. Column
            // 12 gives first column 7. Rows are scrolled only if the cell is still off screen
            // after the horizontal scroll.
            int firstcol = SelectedCells[0].ColumnIndex - 5;
            if (firstcol < 0)
              firstcol = 0;
            while (Columns[firstcol].Visible == false)
              firstcol++;
            FirstDisplayedScrollingColumnIndex = firstcol;

            // Row scrolling is attempted only if the horizontal scroll did not already bring the
            // cell into view.
            if (SelectedCells[0].Displayed == false)
            {
              int firstrow = SelectedCells[0].RowIndex - 2;
              if (firstrow < 0)
                firstrow = 0;
              FirstDisplayedScrollingRowIndex = firstrow;
            }
          }
        }
    }

    
    /// <summary>
    /// Sort the datatable with one or several variables, ascnding or descending
    /// </summary>
    /// <param name="sortdataby">A variable name to be used for sorting.</param>
    /// <param name="order">the sorting order, ascending or descending.</param>

    public enum SortDataOrder { Ascending, Descending };

    // Sort according to a list of variables
    public void SortData(string sortdataby, SortDataOrder order = SortDataOrder.Ascending)
    {
      // Builds a DataView sort string from a list of variables and applies it, putting the
      // previous sort back if the view rejects the string.
      if (CheckIfCanDoOperationOnData() == false)
        return;

      if (DataTable == null)
        return;

      var sortbefore = DataTable.DefaultView.Sort;
      try
      {
        // Replace make some replacements in the sortdataby string
        if (sortdataby.Contains(",") == false)
        {
          // Without commas, the input is read as space-separated: "age name" becomes "age, name".
          // Tabs count as spaces, and one pass turns double spaces into single ones.
          sortdataby = sortdataby.Trim();
          sortdataby = sortdataby.Replace("\t", " ");
          sortdataby = sortdataby.Replace("  ", " ");
          sortdataby = sortdataby.Replace(" ", ", ");
        }

        // Add "ASC" after each variable if no order is specified
        string[] allvars = sortdataby.Split(new string[]{ "," }, StringSplitOptions.RemoveEmptyEntries);
        List<string> newsortdataby = new List<string>();
        foreach (var var in allvars)
        {
          if (string.IsNullOrWhiteSpace(var) == false)
          {
            string varstr = var.Trim();
            // Entries that already end in ASC or DESC keep their direction, and the others get the
            // one given by order. "age desc, name" with Ascending becomes "age desc, name ASC".
            if (varstr.ToUpperInvariant().EndsWith(" ASC") == false && varstr.ToUpperInvariant().EndsWith(" DESC") == false)
              if (order == SortDataOrder.Ascending)
                varstr = varstr + " ASC";
              else
                varstr = varstr + " DESC";
            
            newsortdataby.Add(varstr);
          }
        }
        sortdataby = string.Join(", ", newsortdataby.ToArray());

        DataTable.DefaultView.Sort = sortdataby;
      }
      catch(Exception ex)
      {
        Message.InfoMessage("An error occurred while sorting the data:\n" + ex.Message);
        // An unknown column name makes the view throw, and the sort that was in place before is
        // restored.
        DataTable.DefaultView.Sort = sortbefore;
      }
    }

    #endregion

    #region Gestionnaire des menus contextuels

    /// <summary>
    /// Only right-clicks on a header open the column menu. Left-clicks are left to the drag started
    /// in Event_MouseDown.
    /// </summary>
    private void DgvSASDataset_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // The clicked column is stored as the tag of the context menu to use it in the context menu click event handler 
        colcontextmenu.Tag = e.ColumnIndex;
        colcontextmenu.Show(sender);
      }
    }

    /// <summary>
    /// This and the other column-menu handlers read back the column index stored in the menu's Tag.
    /// They do nothing if the Tag is missing or not an integer.
    /// </summary>
    private void colctxCopyVarName_Click(object sender, EventArgs e)
    {
      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
          if (Columns[iCol].Tag != null)
          {
            System.Windows.Forms.Clipboard.SetText(Columns[iCol].Tag.ToString());
          }
    }

    private void colctxHide_Click(object sender, EventArgs e)
    {
      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
        {
          Columns[iCol].Visible = false;
        }
    }

    /// <summary>
    /// Shows the distinct values of the clicked column in a separate window.
    /// </summary>
    private void colctxViewDistinct_Click(object sender, EventArgs e)
    {
      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
          if (Columns[iCol].Tag != null)
          {
            var colname = Columns[iCol].Tag.ToString();
            object[] coldistinctvalues;
            // While the view is bound, ToTable with distinct set to true keeps only the rows that
            // pass the current filter. Without a bound view, every row of the table is used and
            // LINQ Distinct removes repeats.
            DataView dataview = DataSource as DataView;
            if (dataview != null)
              coldistinctvalues = dataview.ToTable(true, new string[] { colname }).Rows.Cast<DataRow>().Select((row) => row[colname]).ToArray();
            else
              coldistinctvalues = DataTable.Rows.Cast<DataRow>().Select((row) => row[colname]).Distinct().ToArray();

              FrmDistinctValues frmDistinct = new FrmDistinctValues(colname, coldistinctvalues);
            frmDistinct.Show();
          }
    }

    /// <summary>
    /// Replaces any sort already on the view with a single descending sort on this column. Unlike
    /// SortData it does not check LoadingData.
    /// </summary>
    private void ctxOrderDescending_Click(object sender, EventArgs e)
    {
      if (DataTable == null)
        return;

      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
        {
          if (Columns[iCol].Tag != null)
          {
            string colname = Columns[iCol].Tag.ToString();
            DataTable.DefaultView.Sort = colname + " DESC";
          }
        }
    }

    private void colctxVarProp_Click(object sender, EventArgs e)
    {
      if (DataTable == null)
        return;

      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
        {
          if (Columns[iCol].Tag != null)
          {
            string colname = Columns[iCol].Tag.ToString();

            // Missing properties are reported to the user instead of opening an empty dialog.
            var varprop = GetVariableProperties(colname);

            if (varprop == null)
            {
              Message.InfoMessage("No properties are associated to the variable '" + colname + "'");
              return;
            }

            FrmVarProperties frmVarprop = new FrmVarProperties(varprop);
            frmVarprop.Show();
          }
        }
    }

    private void ctxOrderAscending_Click(object sender, EventArgs e)
    {
      if (DataTable == null)
        return;

      int iCol;
      if (colcontextmenu.Tag != null)
        if (int.TryParse(colcontextmenu.Tag.ToString(), out iCol))
        {
          if (Columns[iCol].Tag != null)
          {
            string colname = Columns[iCol].Tag.ToString();
            // A column name with no direction sorts ascending. It replaces any earlier sort, as in
            // the descending handler.
            DataTable.DefaultView.Sort = colname;
          }
        }
    }

    private void ctxCopySelection_Click(object sender, EventArgs e)
    {
      try
      {
        // The content is the grid's own clipboard form of the selected cells; passing true keeps
        // it on the clipboard after the application exits.
        System.Windows.Forms.Clipboard.SetDataObject(this.GetClipboardContent(), true);
      }
      catch (Exception ex)
      {
        Message.InfoMessage("An error occured during copy to clipboard:\n" + ex.Message);
      }
    }

    private void DgvSASDataset_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
    {
      // Only data cells open the copy menu. The event's ContextMenuStrip is not set; the Krypton
      // menu is shown directly instead.
      if (e.RowIndex >= 0)      
        cellcontextmenu.Show(sender);
    }
    #endregion

    #region Autres activités

    /// <summary>
    /// Draws a row number centred in the row header after each row is painted.
    /// </summary>
    private void DgvSASDataset_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
    {
      var dgv = sender as DataGridView;

      // The number is the grid row index plus one, so it follows the displayed order after a sort
      // or filter, not the row's position in the file.
      string rowidx = (e.RowIndex + 1).ToString();
      var centerFormat = new StringFormat()
      {
        Alignment = StringAlignment.Center,
        LineAlignment = StringAlignment.Center
      };
      
      Rectangle headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, dgv.RowHeadersWidth, e.RowBounds.Height);
      // The font is two points smaller than the loading label's, which gives 8 points from the
      // 10-point label font.
      Font f = new Font(lblLoading.Font.FontFamily, lblLoading.Font.Size - 2);
      e.Graphics.DrawString(rowidx, f, SystemBrushes.ControlDark, headerBounds, centerFormat);
    }

		/// <summary>
		/// Binds the table that the completed handler held back. SetDataSource then ends the
		/// loading state.
		/// </summary>
		private void btnDelayOpen_Click(object sender, System.EventArgs e)
		{
			SetDataSource(datatable);
			btnDelayOpen.Visible = false;
		}

    /// <summary>
    /// Read by the drag and property lookups. It is null until a load completes.
    /// </summary>
    public Hashtable VariableProperties
    {
      get { return varproperties; }      
    }

    private bool allowDragVariableNames = true;
    public bool AllowDragVariableNames
    {
			get { return allowDragVariableNames; }
      set 
      { 
        allowDragVariableNames = value;
        // Dragging names and reordering columns both use a left-button drag on a header, so
        // enabling one disables the other.
        AllowUserToOrderColumns = !value;
      }
    }

    public string DatasetPath
    {
      get { return datapath; }
    }

    public string DataSetName
    {
      get
      {
        if (string.IsNullOrWhiteSpace(datapath))
          return null;

        FileInfo finfo = new FileInfo(datapath);
        // The file name without its extension: "class.sas7bdat" gives "class". Returns null when
        // no path is recorded.
        return finfo.Name.Substring(0, finfo.Name.Length - finfo.Extension.Length);
      }
    }
    /// <summary>
    /// The folder of the recorded path, or null when none is recorded.
    /// </summary>
    public string DataDirectory
    {
      get
      {
        if (string.IsNullOrWhiteSpace(datapath))
          return null;

        FileInfo finfo = new FileInfo(datapath);
        return finfo.DirectoryName;
      }
    }

    /// <summary>
    /// Counts grid columns hidden by a filter or by the Hide menu item.
    /// </summary>
    public int HiddenColumnsNumber
    {
      get
      {
        int n = 0;
        foreach (DataGridViewColumn col in Columns)
          if (col.Visible == false)
            n++;
        return n;
      }
    }

    public int HiddenRowsNumber
    {
      get
      {
        // The table's row count minus the grid's rows, which is the number of rows the RowFilter
        // excludes. 100 rows with 80 shown gives 20. It needs a loaded table.
        return datatable.Rows.Count - Rows.Count;
      }
    }

    #endregion

    /// <summary>
    /// Return variable label or null if no label found
    /// </summary>
    public string GetVariableLabel(string varname)
    {
      // Returns null when no properties were loaded, the name is unknown, or the stored entry is
      // not a DataTableVarProperties.
      if (VariableProperties == null)
        return null;

      if (VariableProperties.ContainsKey(varname) == false)
        return null;

      var varprop = VariableProperties[varname] as CsSAS.DataTableVarProperties;
      if (varprop == null)
        return null;

      return varprop.Label;
    }

    /// <summary>
    /// Return all variable properties (labels, formats...) or null if no label found
    /// </summary>
    public CsSAS.DataTableVarProperties GetVariableProperties(string varname)
    {
      // Uses the same three null cases as GetVariableLabel, but returns the whole properties
      // object.
      if (VariableProperties == null)
        return null;

      if (VariableProperties.ContainsKey(varname) == false)
        return null;

      var varprop = VariableProperties[varname] as CsSAS.DataTableVarProperties;
      if (varprop == null)
        return null;

      return varprop;
    }

    /// <summary>
    /// Return the variable name of a grid column or null if none
    /// </summary>
    public string GetVariableName(int dgvcolumnindex)
    {
      // Reads the name that SetDataSource stored in the column's Tag. The index must be a valid
      // grid column index.
      if (Columns[dgvcolumnindex].Tag != null)
        return Columns[dgvcolumnindex].Tag.ToString();

      return null;
    }

    /// <summary>
    /// Close the opened dataset, clear all references
    /// </summary>
    public void CloseOpenedData()
    {
      // Clears the path and unbinds the grid before dropping the table, so the grid no longer
      // holds the view when the reference goes.
      datapath = null;

      DataSource = null;
      datatable = null;

      // Any exception from clearing the rows is ignored, so closing always goes on to notify
      // listeners.
      try { Rows.Clear(); }
      catch(Exception) { } // Silently ignore exceptions

      // Update window label
      OnNobsChange(this, 0);
      OnDataFileOpened(null);
    }

    /// <summary>
    /// Disposes the designer container only when disposing is true, then lets the grid release its
    /// own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Builds the column-header menu (copy name, distinct values, hide, an ordering submenu and
    /// properties) and the cell menu with copy selection. It creates the label and button and wires
    /// the grid's cell-menu, header-click and row-paint events.
    /// </summary>
    private void InitializeComponent()
    {
      this.colcontextmenu = new ComponentFactory.Krypton.Toolkit.KryptonContextMenu();
      this.kryptonContextMenuItems2 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.colctxCopyVarName = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.colctxViewDistinct = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.colctxHide = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItem8 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItems6 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.ctxOrderAscending = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.ctxOrderDescending = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.colctxVarProp = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItems1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.kryptonContextMenuHeading1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuHeading();
      this.kryptonContextMenuItem3 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItems3 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.kryptonContextMenuItem4 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItems4 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.kryptonContextMenuItem5 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.cellcontextmenu = new ComponentFactory.Krypton.Toolkit.KryptonContextMenu();
      this.kryptonContextMenuItems5 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.ctxCopySelection = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItem();
      this.kryptonContextMenuItems7 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
      this.lblLoading = new System.Windows.Forms.Label();
      this.btnDelayOpen = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
      this.SuspendLayout();
      // 
      // colcontextmenu
      // 
      this.colcontextmenu.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems2});
      // 
      // kryptonContextMenuItems2
      // 
      this.kryptonContextMenuItems2.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.colctxCopyVarName,
            this.colctxViewDistinct,
            this.colctxHide,
            this.kryptonContextMenuItem8,
            this.colctxVarProp});
      // 
      // colctxCopyVarName
      // 
      this.colctxCopyVarName.Image = global::SAS.Properties.Resources.page_copy;
      this.colctxCopyVarName.Text = "Copy variable name";
      this.colctxCopyVarName.Click += new System.EventHandler(this.colctxCopyVarName_Click);
      // 
      // colctxViewDistinct
      // 
      this.colctxViewDistinct.Image = global::SAS.Properties.Resources.text_list_bullets;
      this.colctxViewDistinct.Text = "View distinct values";
      this.colctxViewDistinct.Click += new System.EventHandler(this.colctxViewDistinct_Click);
      // 
      // colctxHide
      // 
      this.colctxHide.Image = global::SAS.Properties.Resources.hide_table_column;
      this.colctxHide.Text = "Hide";
      this.colctxHide.Click += new System.EventHandler(this.colctxHide_Click);
      // 
      // kryptonContextMenuItem8
      // 
      this.kryptonContextMenuItem8.Image = global::SAS.Properties.Resources.sort_ascend;
      this.kryptonContextMenuItem8.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems6});
      this.kryptonContextMenuItem8.Text = "Order values";
      // 
      // kryptonContextMenuItems6
      // 
      this.kryptonContextMenuItems6.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.ctxOrderAscending,
            this.ctxOrderDescending});
      // 
      // ctxOrderAscending
      // 
      this.ctxOrderAscending.Image = global::SAS.Properties.Resources.sort_ascend;
      this.ctxOrderAscending.Text = "Ascending";
      this.ctxOrderAscending.Click += new System.EventHandler(this.ctxOrderAscending_Click);
      // 
      // ctxOrderDescending
      // 
      this.ctxOrderDescending.Image = global::SAS.Properties.Resources.sort_descend;
      this.ctxOrderDescending.Text = "Descending";
      this.ctxOrderDescending.Click += new System.EventHandler(this.ctxOrderDescending_Click);
      // 
      // colctxVarProp
      // 
      this.colctxVarProp.Image = global::SAS.Properties.Resources.property_16;
      this.colctxVarProp.Text = "Variable properties...";
      this.colctxVarProp.Click += new System.EventHandler(this.colctxVarProp_Click);
      // 
      // kryptonContextMenuHeading1
      // 
      this.kryptonContextMenuHeading1.ExtraText = "";
      // 
      // kryptonContextMenuItem3
      // 
      this.kryptonContextMenuItem3.Text = "Menu Item";
      // 
      // kryptonContextMenuItem4
      // 
      this.kryptonContextMenuItem4.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems4});
      this.kryptonContextMenuItem4.SplitSubMenu = true;
      this.kryptonContextMenuItem4.Text = "Menu Item";
      // 
      // kryptonContextMenuItem5
      // 
      this.kryptonContextMenuItem5.Text = "Menu Item";
      // 
      // cellcontextmenu
      // 
      this.cellcontextmenu.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.kryptonContextMenuItems5});
      // 
      // kryptonContextMenuItems5
      // 
      this.kryptonContextMenuItems5.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
            this.ctxCopySelection});
      // 
      // ctxCopySelection
      // 
      this.ctxCopySelection.Text = "Copy selection";
      this.ctxCopySelection.Click += new System.EventHandler(this.ctxCopySelection_Click);
      // 
      // lblLoading
      // 
      this.lblLoading.AutoSize = true;
      this.lblLoading.BackColor = System.Drawing.Color.White;
      this.lblLoading.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblLoading.ForeColor = System.Drawing.Color.DimGray;
      this.lblLoading.Location = new System.Drawing.Point(0, 0);
      this.lblLoading.Name = "lblLoading";
      this.lblLoading.Size = new System.Drawing.Size(100, 23);
      this.lblLoading.TabIndex = 0;
      this.lblLoading.Text = "Loading data...";
      this.lblLoading.Visible = false;
      // 
      // btnDelayOpen
      // 
      this.btnDelayOpen.Location = new System.Drawing.Point(0, 0);
      this.btnDelayOpen.Name = "btnDelayOpen";
      this.btnDelayOpen.Size = new System.Drawing.Size(90, 25);
      this.btnDelayOpen.TabIndex = 0;
      this.btnDelayOpen.Values.Text = "Display data";
      this.btnDelayOpen.Visible = false;
      this.btnDelayOpen.Click += new System.EventHandler(this.btnDelayOpen_Click);
      // 
      // DgvSASDataset
      // 
      this.AllowDrop = true;
      this.RowHeadersWidth = 30;
      this.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.DgvSASDataset_CellContextMenuStripNeeded);
      this.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DgvSASDataset_ColumnHeaderMouseClick);
      this.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.DgvSASDataset_RowPostPaint);
      ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }

  #pragma warning restore 612 // 'System.Windows.Forms.DataGridView.ColumnHeadersHeightSizeMode' is obsolete
}
