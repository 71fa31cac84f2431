/*
 * Settings dialog with an interval box and a SourceGrid2 user table of five columns: name, ID,
 * active, in folder and out folder. The constructor makes row 0 the header and subscribes to the
 * shared folder editor, so the "..." button of a folder cell opens a folder picker. OK and Cancel
 * close the dialog through their DialogResult, and the caller reads the fields and grid back.
 */
using System;
using System.Windows.Forms;
using SourceGrid2;

namespace piTrainer
{
    class frmSettings : Form
    {
        private Label lblSendInerval;
        private TextBox txtSendInerval;
        public SourceGrid2.Grid gridUsers;
        private Button btnAddUser;
        private Button btnOK;
        private Button btnCancel;

        private SourceGrid2.DataModels.EditorTextBoxButton m_dmFolder;

        public frmSettings()
        {
            InitializeComponent();

            gridUsers.Rows.Insert(0);
            gridUsers[0, 0] = new SourceGrid2.Cells.Real.Cell("Пользователь", typeof(string));
            gridUsers[0, 1] = new SourceGrid2.Cells.Real.Cell("ID пользователя", typeof(string));
            gridUsers[0, 2] = new SourceGrid2.Cells.Real.Cell("Активен", typeof(string));
            gridUsers[0, 3] = new SourceGrid2.Cells.Real.Cell("Входящая папка", typeof(string));
            gridUsers[0, 4] = new SourceGrid2.Cells.Real.Cell("Исходящая папка", typeof(string));

            m_dmFolder = new SourceGrid2.DataModels.EditorTextBoxButton(typeof(string));
            // One editor object serves every folder cell, so this single handler finds its cell
            // through the sender.
            m_dmFolder.GetEditorTextBoxTypedButton(gridUsers).DialogOpen += new EventHandler(CellButtonGrid_Click);
        }

        private void InitializeComponent()
        {
            lblSendInerval = new Label();
            txtSendInerval = new TextBox();
            gridUsers = new SourceGrid2.Grid();
            btnAddUser = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            lblSendInerval.Text = "Интервал проверки, сек.:";
            lblSendInerval.SetBounds(12, 15, 160, 20);
            txtSendInerval.Name = "txtSendInerval";
            txtSendInerval.SetBounds(180, 12, 80, 20);

            gridUsers.Name = "gridUsers";
            gridUsers.SetBounds(12, 44, 776, 300);
            gridUsers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            btnAddUser.Text = "Добавить";
            btnAddUser.SetBounds(12, 356, 100, 26);
            btnAddUser.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnAddUser.Click += new EventHandler(btnAddUser_Click);

            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(582, 356, 100, 26);
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            btnCancel.Text = "Отмена";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(688, 356, 100, 26);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            ClientSize = new System.Drawing.Size(800, 394);
            Controls.AddRange(new Control[] { lblSendInerval, txtSendInerval, gridUsers, btnAddUser, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Настройки";
            ResumeLayout(false);
        }

        private void btnAddUser_Click(object sender, EventArgs e)
        {
            // The current row count is the index of the new last row. With the header and two
            // users, Count is 3 and the new row is 3.
            int rowsInGrid = gridUsers.Rows.Count;
            gridUsers.Rows.Insert(rowsInGrid);
            gridUsers[rowsInGrid, 0] = new SourceGrid2.Cells.Real.Cell("", typeof(string));
            gridUsers[rowsInGrid, 1] = new SourceGrid2.Cells.Real.Cell("", typeof(string));
            gridUsers[rowsInGrid, 2] = new SourceGrid2.Cells.Real.CheckBox(false);
            gridUsers[rowsInGrid, 3] = new SourceGrid2.Cells.Real.Cell("", typeof(string));
            gridUsers[rowsInGrid, 4] = new SourceGrid2.Cells.Real.Cell("", typeof(string));

            // Only the two folder columns get the editor; column 2 holds a check box cell.
            gridUsers[rowsInGrid, 3].DataModel = m_dmFolder;
            gridUsers[rowsInGrid, 4].DataModel = m_dmFolder;
        }

        // Кнопка ячейки с папкой: выбор папки и запись её в ячейку
        public void CellButtonGrid_Click(object sender, EventArgs e)
        {
            SourceGrid2.Cells.Real.Cell l_Cell = (SourceGrid2.Cells.Real.Cell)sender;
            FolderBrowserDialog l_dlgFolder = new FolderBrowserDialog();
            l_dlgFolder.SelectedPath = l_Cell.Value.ToString();
            // Cancelling the picker leaves the cell unchanged.
            if (l_dlgFolder.ShowDialog(this) == DialogResult.OK)
                l_Cell.Value = l_dlgFolder.SelectedPath;
        }
    }
}
