// Stand-in for the SourceGrid2 grid library, which no package registry serves. It holds only the
// members that piTrainer calls, written from those callers: every cell is shown as a real control
// (a TextBox, with a "..." button when an EditorTextBoxButton is its DataModel, or a CheckBox),
// and Value reads back what the user entered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid2
{
    public class Grid : UserControl
    {
        private const int m_nColWidth = 150, m_nRowHeight = 24;
        private readonly List<List<Cells.Real.Cell>> m_alRows = new List<List<Cells.Real.Cell>>();

        public Grid()
        {
            ScrollablePanel = new Panel();
            ScrollablePanel.AutoScroll = true;
            ScrollablePanel.Dock = DockStyle.Fill;
            Controls.Add(ScrollablePanel);
            Rows = new RowsCollection(this);
        }

        public Panel ScrollablePanel { get; private set; }

        public RowsCollection Rows { get; private set; }

        public Cells.Real.Cell this[int row, int column]
        {
            get
            {
                List<Cells.Real.Cell> l_Row = m_alRows[row];
                return column < l_Row.Count ? l_Row[column] : null;
            }
            set
            {
                List<Cells.Real.Cell> l_Row = m_alRows[row];
                while (l_Row.Count <= column)
                    l_Row.Add(null);
                if (l_Row[column] != null)
                    ScrollablePanel.Controls.Remove(l_Row[column].m_Control);
                l_Row[column] = value;
                if (value != null)
                    ScrollablePanel.Controls.Add(value.m_Control);
                PlaceCells();
            }
        }

        private void PlaceCells()
        {
            for (int r = 0; r < m_alRows.Count; r++)
                for (int c = 0; c < m_alRows[r].Count; c++)
                    if (m_alRows[r][c] != null)
                        m_alRows[r][c].m_Control.Bounds = new Rectangle(c * m_nColWidth + ScrollablePanel.AutoScrollPosition.X,
                            r * m_nRowHeight + ScrollablePanel.AutoScrollPosition.Y, m_nColWidth, m_nRowHeight);
        }

        public class RowsCollection
        {
            private readonly Grid m_Grid;

            internal RowsCollection(Grid n_Grid)
            {
                m_Grid = n_Grid;
            }

            public int Count
            {
                get { return m_Grid.m_alRows.Count; }
            }

            public void Insert(int n_iRow)
            {
                m_Grid.m_alRows.Insert(n_iRow, new List<Cells.Real.Cell>());
                m_Grid.PlaceCells();
            }
        }
    }
}

namespace SourceGrid2.Cells.Real
{
    public class Cell
    {
        internal readonly Control m_Control;
        private readonly Type m_Type;
        private readonly TextBox m_Text;
        private readonly Button m_Button;
        private DataModels.EditorTextBoxButton m_DataModel;

        public Cell(object value, Type type)
        {
            m_Type = type;
            m_Text = new TextBox();
            m_Text.Dock = DockStyle.Fill;
            m_Button = new Button();
            m_Button.Text = "...";
            m_Button.Width = 24;
            m_Button.Dock = DockStyle.Right;
            m_Button.Visible = false;
            m_Button.Click += delegate { m_DataModel.RaiseDialogOpen(this); };
            m_Control = new Panel();
            m_Control.Controls.Add(m_Text);
            m_Control.Controls.Add(m_Button);
            Value = value;
        }

        protected Cell(Control n_Control)
        {
            m_Control = n_Control;
        }

        public virtual object Value
        {
            get { return Convert.ChangeType(m_Text.Text, m_Type); }
            set { m_Text.Text = value == null ? "" : value.ToString(); }
        }

        // Only a text cell shows the editor's button.
        public DataModels.EditorTextBoxButton DataModel
        {
            get { return m_DataModel; }
            set
            {
                m_DataModel = value;
                if (m_Button != null)
                    m_Button.Visible = value != null;
            }
        }
    }

    public class CheckBox : Cell
    {
        public CheckBox(bool value) : base(new System.Windows.Forms.CheckBox())
        {
            Value = value;
        }

        public override object Value
        {
            get { return ((System.Windows.Forms.CheckBox)m_Control).Checked; }
            set { ((System.Windows.Forms.CheckBox)m_Control).Checked = (bool)value; }
        }
    }
}

namespace SourceGrid2.DataModels
{
    // The editor of the cells that have it as DataModel: their button raises DialogOpen, with the
    // cell as sender.
    public class EditorTextBoxButton
    {
        public event EventHandler DialogOpen;

        /// <summary>
        /// The type argument is ignored in this stub, while the real SourceGrid2 editor keeps it as
        /// the value type for converting typed input. Here each text cell converts with its own
        /// Cell type instead.
        /// </summary>
        public EditorTextBoxButton(Type type)
        {
        }

        // The cells' own controls are always shown, so no editor control is attached.
        public void AttachEditorControl(Control n_Control)
        {
        }

        public EditorTextBoxButton GetEditorTextBoxTypedButton(Grid n_Grid)
        {
            return this;
        }

        internal void RaiseDialogOpen(Cells.Real.Cell n_Cell)
        {
            if (DialogOpen != null)
                DialogOpen(n_Cell, EventArgs.Empty);
        }
    }
}
