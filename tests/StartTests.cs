using System;
using System.Data.SQLite;
using System.Windows.Forms;
using Xunit;

// Тесты делят одну стартовую папку (ED_DATA.db, Exchange\)
[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]
[assembly: AssemblyFixture(typeof(piTrainer.Tests.TimerWarmup))]

namespace piTrainer.Tests
{
    // После тестов раннер xunit ставит в пул потоков задачу с Task.Delay. Если таймеры Mono
    // впервые запускаются при выходе процесса, Mono падает (SIGABRT, код 134), поэтому они
    // запускаются до тестов.
    public class TimerWarmup
    {
        public TimerWarmup()
        {
            System.Threading.Tasks.Task.Delay(1).Wait();
        }
    }

    public class StartTests
    {
        // Одно значение из ED_DATA.db стартовой папки; значения передаются параметрами @p0, @p1...
        internal static object QueryScalar(string n_sSQL, params object[] n_alValues)
        {
            using (SQLiteConnection l_Con = new SQLiteConnection("Data Source=" + Application.StartupPath + "/ED_DATA.db"))
            {
                l_Con.Open();
                SQLiteCommand l_Cmd = l_Con.CreateCommand();
                l_Cmd.CommandText = n_sSQL;
                for (int i = 0; i < n_alValues.Length; i++)
                    l_Cmd.Parameters.AddWithValue("@p" + i, n_alValues[i]);
                return l_Cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void MainWindowListsProcedureFromDatabase()
        {
            using (frmMain l_frmMain = new frmMain())
            {
                l_frmMain.m_clsDB.ExecuteUpdateQuery("DELETE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-START-TEST'");
                l_frmMain.m_clsDB.ExecuteInsertQuery("INSERT INTO ED_PROCEDURES (PROC_PROCEDUREID, PROC_ORG) values ('PROC-START-TEST', 'ООО Тест'); ");

                l_frmMain.Show();

                DataGridView l_Grid = (DataGridView)l_frmMain.Controls["gridProcedures"];
                bool l_bFound = false;
                foreach (DataGridViewRow l_Row in l_Grid.Rows)
                    l_bFound |= l_Row.Cells["PROC_PROCEDUREID"].Value.ToString() == "PROC-START-TEST";
                Assert.True(l_bFound);
            }
        }
    }
}
