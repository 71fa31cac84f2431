/*
 * Main window with a toolbar, a read-only procedure grid and a log box. The constructor loads
 * settings from the start folder and runs the schema script through the database object. Only then
 * does it build the exchange object from the settings, log path, log box and database, so that
 * object receives parts that are already set up. The grid is filled on Load.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace piTrainer
{
    class frmMain : Form
    {
        private ToolStrip tsMain;
        private ToolStripButton tsbStartStop;
        private ToolStripButton tsbSettings;
        private ToolStripButton tsbClearFolders;
        private DataGridView gridProcedures;
        private TextBox txtLog;

        internal GlobalSettings m_sGSettings;
        internal clsDB m_clsDB;
        internal clsACTO m_clsACTO;

        public frmMain()
        {
            InitializeComponent();

            m_sGSettings = new GlobalSettings(Application.StartupPath);
            m_sGSettings.LoadSettings();
            Text = "piTrainer " + m_sGSettings.m_sProductVerion;

            m_clsDB = new clsDB(ref gridProcedures);
            // Схема БД: таблицы создаются при первом запуске
            m_clsDB.ExecuteUpdateQuery(File.ReadAllText(Application.StartupPath + "\\ED_DATA.sql"));
            m_clsACTO = new clsACTO(ref m_sGSettings, Application.StartupPath + "\\piTrainer.log", ref txtLog, ref m_clsDB);
        }

        private void InitializeComponent()
        {
            tsMain = new ToolStrip();
            tsbStartStop = new ToolStripButton();
            tsbSettings = new ToolStripButton();
            tsbClearFolders = new ToolStripButton();
            gridProcedures = new DataGridView();
            txtLog = new TextBox();
            SuspendLayout();

            tsbStartStop.Text = "Старт";
            tsbStartStop.Click += new EventHandler(tsbStartStop_Click);
            tsbSettings.Text = "Настройки";
            tsbSettings.Click += new EventHandler(tsbSettings_Click);
            tsbClearFolders.Text = "Очистить папки";
            tsbClearFolders.Click += new EventHandler(tsbClearFolders_Click);
            tsMain.Items.AddRange(new ToolStripItem[] { tsbStartStop, tsbSettings, tsbClearFolders });

            gridProcedures.Name = "gridProcedures";
            gridProcedures.Dock = DockStyle.Fill;
            gridProcedures.ReadOnly = true;
            gridProcedures.AllowUserToAddRows = false;
            gridProcedures.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gridProcedures.MultiSelect = false;

            txtLog.Name = "txtLog";
            txtLog.Dock = DockStyle.Bottom;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Height = 200;

            ClientSize = new System.Drawing.Size(900, 600);
            Controls.Add(gridProcedures);
            Controls.Add(txtLog);
            Controls.Add(tsMain);
            Load += new EventHandler(frmMain_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            m_clsDB.RefreshProcedureGrid();
        }

        private void tsbStartStop_Click(object sender, EventArgs e)
        {
            // Start/Stop only flips the exchange timer, and the caption follows the new state, so
            // "Стоп" shows while the timer runs.
            m_clsACTO.m_Timer.Enabled = !m_clsACTO.m_Timer.Enabled;
            tsbStartStop.Text = m_clsACTO.m_Timer.Enabled ? "Стоп" : "Старт";
        }

        private void tsbSettings_Click(object sender, EventArgs e)
        {
            frmSettings l_frmSettings = new frmSettings();
            m_sGSettings.SetSetttingsToForm(ref l_frmSettings);
            // Settings are read back and saved only when the dialog returns OK. Cancel leaves the
            // loaded values untouched.
            if (l_frmSettings.ShowDialog(this) == DialogResult.OK)
            {
                m_sGSettings.GetSetttingsFromForm(l_frmSettings);
                m_sGSettings.SaveSettings();
            }
        }

        private void tsbClearFolders_Click(object sender, EventArgs e)
        {
            m_clsACTO.ClearXMLinUserFolders();
        }
    }
}
