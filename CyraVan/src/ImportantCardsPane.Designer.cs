using CyraVan.Properties;

namespace CyraVan
{
    partial class ImportantCardsPane
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ImportantTasksGrid = new System.Windows.Forms.DataGridView();
            this.Type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CreateDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TaskName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Comment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.State = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CurrentActor = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.popupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeItem = new System.Windows.Forms.ToolStripMenuItem();
            this.columnMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.createDateItem = new System.Windows.Forms.ToolStripMenuItem();
            this.taskNameItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stateItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentActorItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commentItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.captionLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ImportantTasksGrid)).BeginInit();
            this.popupMenu.SuspendLayout();
            this.columnMenu.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // ImportantTasksGrid
            // 
            this.ImportantTasksGrid.AllowDrop = true;
            this.ImportantTasksGrid.AllowUserToAddRows = false;
            this.ImportantTasksGrid.AllowUserToDeleteRows = false;
            this.ImportantTasksGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.ImportantTasksGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ImportantTasksGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ImportantTasksGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Type,
            this.CreateDate,
            this.TaskName,
            this.Comment,
            this.State,
            this.CurrentActor});
            this.ImportantTasksGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ImportantTasksGrid.MultiSelect = false;
            this.ImportantTasksGrid.Name = "ImportantTasksGrid";
            this.ImportantTasksGrid.ReadOnly = true;
            this.ImportantTasksGrid.RowHeadersVisible = false;
            this.ImportantTasksGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ImportantTasksGrid.TabIndex = 0;
            this.ImportantTasksGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ImportantTasksGrid_CellContentClick);
            this.ImportantTasksGrid.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.importantTasksGrid_CellMouseClick);
            // Mono's grid raises no CellMouseClick for the header row: the header's own click takes its place.
            this.ImportantTasksGrid.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.importantTasksGrid_CellMouseClick);
            this.ImportantTasksGrid.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.grid_CellMouseDoubleClick);
            this.ImportantTasksGrid.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.ImportantTasksGrid_DataBindingComplete);
            this.ImportantTasksGrid.SelectionChanged += new System.EventHandler(this.ImportantTasksGrid_SelectionChanged);
            this.ImportantTasksGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.ImportantTasksGrid_DragDrop);
            this.ImportantTasksGrid.DragEnter += new System.Windows.Forms.DragEventHandler(this.ImportantTasksGrid_DragEnter);
            // 
            // Type
            // 
            this.Type.HeaderText = "Тип";
            this.Type.Name = "Type";
            this.Type.ReadOnly = true;
            // 
            // CreateDate
            // 
            this.CreateDate.HeaderText = Resources.COLUMN_CREATE_DATE;
            this.CreateDate.Name = "CreateDate";
            this.CreateDate.ReadOnly = true;
            // 
            // TaskName
            // 
            this.TaskName.HeaderText = Resources.COLUMN_NAME;
            this.TaskName.Name = "TaskName";
            this.TaskName.ReadOnly = true;
            // 
            // Comment
            // 
            this.Comment.HeaderText = "Комментарий";
            this.Comment.Name = "Comment";
            this.Comment.ReadOnly = true;
            // 
            // State
            // 
            this.State.HeaderText = "Состояние";
            this.State.Name = "State";
            this.State.ReadOnly = true;
            // 
            // CurrentActor
            // 
            this.CurrentActor.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.CurrentActor.HeaderText = "Исполнитель";
            this.CurrentActor.Name = "CurrentActor";
            this.CurrentActor.ReadOnly = true;
            // 
            // popupMenu
            // 
            this.popupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openItem,
            this.removeItem});
            this.popupMenu.Name = "popupMenu";
            // 
            // openItem
            // 
            this.openItem.Name = "openItem";
            this.openItem.Text = Resources.BUTTON_OPEN;
            this.openItem.Click += new System.EventHandler(this.openMenuItem_Click);
            // 
            // removeItem
            // 
            this.removeItem.Name = "removeItem";
            this.removeItem.Text = Resources.BUTTON_REMOVE;
            this.removeItem.Click += new System.EventHandler(this.removeItem_Click);
            // 
            // columnMenu
            // 
            this.columnMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createDateItem,
            this.taskNameItem,
            this.commentItem,
            this.stateItem,
            this.currentActorItem});
            this.columnMenu.Name = "columnMenu";
            // 
            // createDateItem
            // 
            this.createDateItem.Checked = true;
            this.createDateItem.CheckOnClick = true;
            this.createDateItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.createDateItem.Name = "createDateItem";
            this.createDateItem.Text = Resources.COLUMN_CREATE_DATE;
            this.createDateItem.Click += new System.EventHandler(this.createDateItem_Click);
            // 
            // taskNameItem
            // 
            this.taskNameItem.Checked = true;
            this.taskNameItem.CheckOnClick = true;
            this.taskNameItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.taskNameItem.Name = "taskNameItem";
            this.taskNameItem.Text = Resources.COLUMN_NAME;
            this.taskNameItem.Click += new System.EventHandler(this.taskNameItem_Click);
            // 
            // commentItem
            // 
            this.commentItem.Checked = true;
            this.commentItem.CheckOnClick = true;
            this.commentItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.commentItem.Name = "commentItem";
            this.commentItem.Text = "Комментарий";
            this.commentItem.Click += new System.EventHandler(this.commentItem_Click);
            // 
            // stateItem
            // 
            this.stateItem.Checked = true;
            this.stateItem.CheckOnClick = true;
            this.stateItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.stateItem.Name = "stateItem";
            this.stateItem.Text = "Состояние";
            this.stateItem.Click += new System.EventHandler(this.stateItem_Click);
            // 
            // currentActorItem
            // 
            this.currentActorItem.Checked = true;
            this.currentActorItem.CheckOnClick = true;
            this.currentActorItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.currentActorItem.Name = "currentActorItem";
            this.currentActorItem.Text = "Исполнитель";
            this.currentActorItem.Click += new System.EventHandler(this.currentActorItem_Click);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.IsSplitterFixed = true;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.captionLabel);
            this.splitContainer.Panel1.Controls.Add(this.pictureBox1);
            this.splitContainer.Panel1Collapsed = true;
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.ImportantTasksGrid);
            this.splitContainer.Size = new System.Drawing.Size(420, 300);
            this.splitContainer.SplitterDistance = 22;
            this.splitContainer.SplitterWidth = 1;
            this.splitContainer.TabIndex = 0;
            // 
            // captionLabel
            // 
            this.captionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Text = Resources.TITLE_IMPORTANT_TASK;
            this.captionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Image = Resources.gnome_window_close;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(22, 22);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
            // 
            // ImportantCardsPane
            // 
            this.ClientSize = new System.Drawing.Size(420, 300);
            this.Controls.Add(this.splitContainer);
            this.Name = "ImportantCardsPane";
            this.Text = Resources.TITLE_IMPORTANT_TASK;
            this.Activated += new System.EventHandler(this.ImportantCardsPane_Activated);
            this.Deactivate += new System.EventHandler(this.ImportantCardsPane_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportantCardsPane_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImportantCardsPane_FormClosed);
            this.Load += new System.EventHandler(this.ImportantCardsPane_Load);
            this.Shown += new System.EventHandler(this.ImportantCardsPane_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.ImportantTasksGrid)).EndInit();
            this.popupMenu.ResumeLayout(false);
            this.columnMenu.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
