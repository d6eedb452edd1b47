/*
 * Task pane, hosted as an Add-in Express Outlook form, that shows the shared ImportantCardCore's
 * MainSource in a grid of six bound columns. A double-click or right-click on a row stores that
 * card and core.Map in currentImportantCard and currentMap. OpenUrl then opens the card's Url
 * through the core, and the remove handler passes the card to core.RemoveImportantTask on a
 * background thread. Column widths and visibility are restored from Settings on Load and saved on
 * Deactivate, and a header right-click offers checkable items that hide columns but never the last
 * visible one. Files dropped on the grid are read whole and handed to core.addFileInDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.OL;
using ReminderCore;
using CyraVan.Properties;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyraVan {
    public partial class ImportantCardsPane : AddinExpress.OL.ADXOlForm
    {
        /// <summary>
        /// These constants serve twice: as DataPropertyName for binding in the constructor, and as
        /// keys for Columns[...] lookups in the menu handlers and in Load.
        /// </summary>
        private static string COLUMN_CREATE_DATE = "CreateDate";
        private static string COLUMN_NAME = "TaskName";
        private static string COLUMN_STATE = "State";
        private static string COLUMN_CURRENT_ACTOR = "CurrentActor";
        private static string COLUMN_COMMENT = "Comment";
        private static string COLUMN_TYPE = "Type";

        private DataGridView ImportantTasksGrid;
        private ContextMenuStrip popupMenu;
        private ToolStripMenuItem openItem;
        private ToolStripMenuItem removeItem;
        private ContextMenuStrip columnMenu;
        private ToolStripMenuItem createDateItem;
        private ToolStripMenuItem taskNameItem;
        private ToolStripMenuItem stateItem;
        private ToolStripMenuItem currentActorItem;
        private ToolStripMenuItem commentItem;
        private SplitContainer splitContainer;
        private Label captionLabel;
        private PictureBox pictureBox1;
        private DataGridViewTextBoxColumn Type;
        private DataGridViewTextBoxColumn CreateDate;
        private DataGridViewTextBoxColumn TaskName;
        private DataGridViewTextBoxColumn Comment;
        private DataGridViewTextBoxColumn State;
        private DataGridViewTextBoxColumn CurrentActor;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Set by a double-click or right-click on a data row and read by OpenUrl and
        /// removeItem_Click; OpenUrl resets it to null after use.
        /// </summary>
        private ImportantCard currentImportantCard = null;
        /// <summary>
        /// Follows the grid selection so that DataBindingComplete can select the same card again
        /// after the list is reset.
        /// </summary>
        private ImportantCard selectedImportantCard = null;
        /// <summary>
        /// Holds a reference to core.Map taken at click time; OpenUrl only checks it for null,
        /// while GoRemoveTask looks up the card's Id in it.
        /// </summary>
        private Hashtable currentMap = null;
        private ImportantCardCore core;
        private string caption;
        /// <summary>
        /// Created on the first drop and reused for every later drop.
        /// </summary>
        private DelegateOpenFile delegateOpenFile;

        private delegate void DelegateOpenFile(string s);

        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The order of steps matters here. InitializeComponent must run before the grid is
        /// touched. caption is read after it, so it holds the designer text that Deactivate later
        /// restores.
        /// </summary>
        public ImportantCardsPane() {            
            components = null;
            this.FontHeight = 20;
            this.FormBorderStyle = FormBorderStyle.None;

            core = (ImportantCardCore)ImportantCardCore.GetInstance();
            this.InitializeComponent();
            // With auto-generation off, only the six designer columns appear, and each is bound by
            // position. This assumes the designer order is Type, CreateDate, TaskName, Comment,
            // State, CurrentActor.
            ImportantTasksGrid.AutoGenerateColumns = false;
            ImportantTasksGrid.DataSource = core.MainSource;

            ImportantTasksGrid.Columns[0].DataPropertyName = ImportantCardsPane.COLUMN_TYPE;
            ImportantTasksGrid.Columns[1].DataPropertyName = ImportantCardsPane.COLUMN_CREATE_DATE;
            ImportantTasksGrid.Columns[2].DataPropertyName = ImportantCardsPane.COLUMN_NAME;
            ImportantTasksGrid.Columns[3].DataPropertyName = ImportantCardsPane.COLUMN_COMMENT;
            ImportantTasksGrid.Columns[4].DataPropertyName = ImportantCardsPane.COLUMN_STATE;
            ImportantTasksGrid.Columns[5].DataPropertyName = ImportantCardsPane.COLUMN_CURRENT_ACTOR;

            ImportantTasksGrid.Columns[0].SortMode = DataGridViewColumnSortMode.Automatic;
            ImportantTasksGrid.Columns[1].SortMode = DataGridViewColumnSortMode.Automatic;
            ImportantTasksGrid.Columns[2].SortMode = DataGridViewColumnSortMode.Automatic;
            ImportantTasksGrid.Columns[3].SortMode = DataGridViewColumnSortMode.Automatic;
            ImportantTasksGrid.Columns[4].SortMode = DataGridViewColumnSortMode.Automatic;
            ImportantTasksGrid.Columns[5].SortMode = DataGridViewColumnSortMode.Automatic;

            caption = this.Text;

            // The grid and the form are registered with the core and with AddinModule; what those
            // registrations are used for is decided outside this class.
            core.ImportantTaskGrids.Add(ImportantTasksGrid);

            AddinModule.addForm(this);

        }


        private void grid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
			try
			{
                // RowIndex is -1 for a click on the column header, so header clicks open nothing.
                if (e.RowIndex > -1)
                {
                    ImportantTasksGrid.CurrentCell = ImportantTasksGrid[e.ColumnIndex, e.RowIndex];
                    // The grid row index is used directly as the position in core.MainSource.List.
                    currentImportantCard = (ImportantCard)core.MainSource.List[e.RowIndex];
                    currentMap = core.Map;
                    this.OpenUrl();
                }
			}
			catch (Exception ex)
			{                
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
			}
        }
        private void openMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenUrl();
        }

        private bool isImportantCardRemoving = false;
        /// <summary>
        /// Does nothing until a row has been clicked. It does not clear currentImportantCard, so a
        /// second click on remove queues the same card again.
        /// </summary>
        private void removeItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (currentImportantCard != null)
                {
                    // The card and map go to the thread in a Hashtable, so the worker uses the
                    // references captured here even if later clicks change the fields.
                    Thread removeThread = new Thread(new ParameterizedThreadStart(GoRemoveTask));
                    Hashtable removeArgs = new Hashtable();
                    removeArgs.Add("core", core);
                    removeArgs.Add("currentImportantCard", currentImportantCard);
                    removeArgs.Add("currentMap", currentMap);
                    removeThread.IsBackground = true;
                    removeThread.Start(removeArgs);    
                }
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a background thread. While another removal has the flag set, it polls once per
        /// second, then sets the flag and clears it in finally, even if RemoveImportantTask throws.
        /// </summary>
        private void GoRemoveTask(Object args) {
            while (isImportantCardRemoving==true)
            {
                Thread.Sleep(1000);
            }
            isImportantCardRemoving = true;
            try
            {
                Hashtable removeArgs = (Hashtable)args;
                ImportantCard currentImportantCard = (ImportantCard)removeArgs["currentImportantCard"];
                ImportantCardCore core = (ImportantCardCore)removeArgs["core"];
                Hashtable currentMap = (Hashtable)removeArgs["currentMap"];
                // The second argument is the map entry for the card's Id. A Hashtable returns null
                // for a missing key, so in that case null is passed on.
                core.RemoveImportantTask(currentImportantCard, (string)currentMap[currentImportantCard.Id]);
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            finally
            {
                isImportantCardRemoving = false;
            }
        }

        private void importantTasksGrid_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Only right-clicks act here. A data row gets the row menu, and the header row
                // (-1) gets the column chooser.
                if (e.Button == MouseButtons.Right)
                {
                    if (e.RowIndex > -1)
                    {
                        ImportantTasksGrid.CurrentCell = ImportantTasksGrid[e.ColumnIndex, e.RowIndex];
                        // ContextMenuStrip.Show returns at once, so the two fields below are set
                        // before any menu item can be clicked.
                        popupMenu.Show(Control.MousePosition, ToolStripDropDownDirection.Right);
                        currentImportantCard = (ImportantCard)core.MainSource.List[e.RowIndex];
                        currentMap = core.Map;
                    }
                    else
                    {
                        columnMenu.Show(Control.MousePosition, ToolStripDropDownDirection.Right);
                    }
                }
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }
        private void OpenUrl()
        {
            // Both fields must be set, which means a row click has happened since the last open.
            // Clearing them afterwards means the next open needs a fresh row click.
            if (currentImportantCard != null && currentMap != null)
            {
                core.OpenUrl(currentImportantCard.Url);
                currentImportantCard = null;
                currentMap = null;
            }
            
        }

        private void ImportantCardsPane_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void ImportantCardsPane_Shown(object sender, EventArgs e)
        {
            
            core.updateImportantCardsPane();
        }

        private void ImportantTasksGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            try
            {
                // Runs only for a Reset, and only when the previously selected card is still in
                // MainSource. Its index is looked up again because a reset can move it.
                if (selectedImportantCard != null && core.MainSource.Contains(selectedImportantCard) && e.ListChangedType == ListChangedType.Reset)
                {
                    int row = core.MainSource.IndexOf(selectedImportantCard);
                    // Selection is posted with BeginInvoke so that it runs after this binding
                    // handler returns. row is captured now, before the post.
                    ImportantTasksGrid.BeginInvoke(new MethodInvoker(delegate()
                    {
                        ImportantTasksGrid.Rows[row].Selected = true;
                        ImportantTasksGrid.CurrentCell = ImportantTasksGrid[0, row];
                    }));
                }
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }
        private void ImportantTasksGrid_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected row is used. When nothing is selected, the last
                // remembered card is kept.
                if (ImportantTasksGrid.SelectedRows.Count > 0)
                    selectedImportantCard = (ImportantCard)core.MainSource[ImportantTasksGrid.SelectedRows[0].Index];
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Counts every column, including Type, which has no menu item. Returns true only when
        /// exactly one column is visible.
        /// </summary>
        private bool IsOneColumn() {
            int visibleColumnCount = 0;
            foreach (DataGridViewColumn item in ImportantTasksGrid.Columns)
            {
                if(item.Visible)
                    visibleColumnCount++;
            }
            return visibleColumnCount == 1;
            
        }
        private void createDateItem_Click(object sender, EventArgs e)
        {
            // A checked item shows the column. An unchecked one hides it, unless it is the only
            // visible column; then the check mark is put back so that menu and grid stay in step.
            // For example, if only CreateDate is visible, unchecking it leaves it shown and
            // checked.
            if (createDateItem.CheckState == CheckState.Checked)
                ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CREATE_DATE].Visible = true;
            else
            {
                if (!this.IsOneColumn())
                    ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CREATE_DATE].Visible = false;
                else
                    createDateItem.CheckState = CheckState.Checked;
            }
        }

        private void taskNameItem_Click(object sender, EventArgs e)
        {
            // Same rule as createDateItem_Click, applied to the TaskName column.
            if (taskNameItem.CheckState == CheckState.Checked)
                ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_NAME].Visible = true;
            else
            {
                if (!this.IsOneColumn())
                    ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_NAME].Visible = false;
                else
                    taskNameItem.CheckState = CheckState.Checked;
            }
        }

        private void stateItem_Click(object sender, EventArgs e)
        {
            // Same rule as createDateItem_Click, applied to the State column.
            if (stateItem.CheckState == CheckState.Checked)
                ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_STATE].Visible = true;
            else
            {
                if (!this.IsOneColumn())
                    ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_STATE].Visible = false;
                else
                    stateItem.CheckState = CheckState.Checked;
            }
        }

        private void currentActorItem_Click(object sender, EventArgs e)
        {
            // Same rule as createDateItem_Click, applied to the CurrentActor column.
            if (currentActorItem.CheckState == CheckState.Checked)
                ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CURRENT_ACTOR].Visible = true;
            else
            {
                if (!this.IsOneColumn())
                    ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CURRENT_ACTOR].Visible = false;
                else
                    currentActorItem.CheckState = CheckState.Checked;
            }
        }

        /// <summary>
        /// Toggles the Comment column.
        /// </summary>
        private void commentItem_Click(object sender, EventArgs e)
        {
            // Hides the column only when another column stays visible, and re-checks the item
            // otherwise.
            if (commentItem.CheckState == CheckState.Checked)
                ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_COMMENT].Visible = true;
            else
            {
                if (!this.IsOneColumn())
                    ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_COMMENT].Visible = false;
                else
                    commentItem.CheckState = CheckState.Checked;
            }
        }

        private void ImportantCardsPane_Activated(object sender, EventArgs e)
        {
            try
            {
                // Only in the sliding region state is the caption text blanked and Panel1 shown;
                // Deactivate undoes both.
                if (this.RegionState == ADXRegionState.rsSliding)
                {
                    this.Text = " ";
                    splitContainer.Panel1Collapsed = false;                    
                }
            }
            catch (Exception ex)
            {                
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
            
        }

        private void ImportantCardsPane_Deactivate(object sender, EventArgs e)
        {
            try
            {
                // Restores the caption saved in the constructor and collapses Panel1 in every
                // region state, not only after sliding.
                this.Text = caption;
                splitContainer.Panel1Collapsed = true;
                // Only columns 0 to 4 are written, so CurrentActor at index 5 keeps its designer
                // width and visibility across sessions.
                Settings.Default.COLUMN_W0 = ImportantTasksGrid.Columns[0].Width;
                Settings.Default.COLUMN_W1 = ImportantTasksGrid.Columns[1].Width;
                Settings.Default.COLUMN_W2 = ImportantTasksGrid.Columns[2].Width;
                Settings.Default.COLUMN_W3 = ImportantTasksGrid.Columns[3].Width;
                Settings.Default.COLUMN_W4 = ImportantTasksGrid.Columns[4].Width;
                Settings.Default.COLUMN_V0 = ImportantTasksGrid.Columns[0].Visible;
                Settings.Default.COLUMN_V1 = ImportantTasksGrid.Columns[1].Visible;
                Settings.Default.COLUMN_V2 = ImportantTasksGrid.Columns[2].Visible;
                Settings.Default.COLUMN_V3 = ImportantTasksGrid.Columns[3].Visible;
                Settings.Default.COLUMN_V4 = ImportantTasksGrid.Columns[4].Visible;
                // Saved on every deactivation, so layout changes persist without waiting for the
                // form to close.
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click hides the pane and saves VISIBLE_PANE as false, so the hidden state
            // outlasts this session.
            if (e.Button == MouseButtons.Left)
            {
                Settings.Default.VISIBLE_PANE = false;
                Settings.Default.Save();
                this.Visible = false;
            }
        }

        private void ImportantCardsPane_Load(object sender, EventArgs e)
        {
            // Indexes here follow grid order: 0 is the type column, not CreateDate. The menu check
            // marks below are taken from the restored columns they toggle.
            ImportantTasksGrid.Columns[0].Width = Settings.Default.COLUMN_W0;
            // Widths come first, then visibility, and the menu check marks are read last, from the
            // columns as restored.
            ImportantTasksGrid.Columns[1].Width = Settings.Default.COLUMN_W1;
            ImportantTasksGrid.Columns[2].Width = Settings.Default.COLUMN_W2;
            ImportantTasksGrid.Columns[3].Width = Settings.Default.COLUMN_W3;
            ImportantTasksGrid.Columns[4].Width = Settings.Default.COLUMN_W4;

            ImportantTasksGrid.Columns[0].Visible = Settings.Default.COLUMN_V0;
            ImportantTasksGrid.Columns[1].Visible = Settings.Default.COLUMN_V1;
            ImportantTasksGrid.Columns[2].Visible = Settings.Default.COLUMN_V2;
            ImportantTasksGrid.Columns[3].Visible = Settings.Default.COLUMN_V3;
            ImportantTasksGrid.Columns[4].Visible = Settings.Default.COLUMN_V4;

            // Columns are looked up by name here rather than by index, so each menu item matches
            // its own column whatever its position.
            createDateItem.Checked = ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CREATE_DATE].Visible;
            taskNameItem.Checked = ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_NAME].Visible;
            stateItem.Checked = ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_STATE].Visible;
            currentActorItem.Checked = ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_CURRENT_ACTOR].Visible;
            commentItem.Checked = ImportantTasksGrid.Columns[ImportantCardsPane.COLUMN_COMMENT].Visible;

        }

        private void ImportantCardsPane_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void OpenFile(string sFile)
        {
            try
            {
                // The whole file is read into memory before anything is sent to the core.
                Byte[] bytes = System.IO.File.ReadAllBytes(sFile);

                // The name is the file name of the path. For example, "C:\docs\a.txt" gives
                // "a.txt".

                String fileName = System.IO.Path.GetFileName(sFile);

                // Both the upload and any read failure happen inside this try, because the caller
                // posts this method and cannot catch its exceptions.
                core.addFileInDocument(fileName, bytes);
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("ERROR:" + ex.Message);
                CoreIT.WriteLog("STACK TRACE:" + ex.StackTrace);
            }
        }

        private void ImportantTasksGrid_DragDrop(object sender, DragEventArgs e)
        {
            // Acts only when DragEnter has set the effect to Copy, which it does only for file
            // drops.
            if (e.Effect != DragDropEffects.Copy)
                return;
            try
            {
                Array data = (Array)e.Data.GetData(DataFormats.FileDrop);
                if (data != null)
                {
                    // Only the first dropped path is used; any further files in the same drop are
                    // ignored.
                    string sFile = data.GetValue(0).ToString();
                    if (delegateOpenFile == null)
                        delegateOpenFile = new DelegateOpenFile(this.OpenFile);
                    // Reading and uploading is posted to run after the drop handler returns, so
                    // the drag source is not held while the file is read. An exception there is
                    // not caught by this handler, so OpenFile catches and logs it itself.
                    BeginInvoke(delegateOpenFile, new object[] { sFile });
                    // Brings the pane to the front after the drop, while the posted read is still
                    // pending.
                    Activate();
                }
            }
            catch (Exception ex)
            {
                CoreIT.WriteLog("Error in DragDrop function: " + ex.Message);
            }
        }
        private void ImportantTasksGrid_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts the drag only when the data holds a file-drop list; no automatic conversion
            // is asked for.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false) == true)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
        private void ImportantTasksGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not from the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    }
}
