/*
 * Reads from and writes to an SQLite file next to the executable, for a procedure grid and for
 * procedure, message and requested-document rows. Every public method calls SetConnection for a
 * new connection object, opens it, runs one command, reads at most the first row and closes it
 * again. The SQL is built by appending arguments to prefix strings: text values pass through
 * EscapeSqlValue and integers are appended with ToString. The connection and command fields are
 * replaced on every call, so one instance handles one call at a time. Results come back through
 * ref parameters or return values.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

namespace piTrainer
{
    class clsDB
    {
        /// <summary>
        /// Full path of the database file, set again by each SetConnection call.
        /// </summary>
        String
            iDBName;                //БД

        String
            i_sUpdateMsgConcat;        //Дополнительное значение для апдейта

        /// <summary>
        /// Each SetConnection call replaces this, and it is opened and closed inside a single
        /// method.
        /// </summary>
        SQLiteConnection
            i_sql_con;                //Соединение с БД

        SQLiteCommand
            i_sql_cmd;                //SQL обработчик

        SQLiteDataAdapter
            i_DB;                    //Обработчик БД (адаптер)

        /// <summary>
        /// Grid from the constructor; RefreshProcedureGrid binds query results to it and restores
        /// its selected row.
        /// </summary>
        DataGridView
            i_GridView;                //Указатель на грид для отображения первичной инф

        /// <summary>
        /// Kept across refreshes and cleared by Reset before each Fill, so Tables[0] holds only the
        /// latest query result.
        /// </summary>
        DataSet
            i_DS = new DataSet();    //Обработчик (адаптер)

        DataTable
            i_DT = new DataTable();    //Обработчик таблицы

        /// <summary>
        /// Most of these strings end in "= " or "SET " and are finished by the calling method. For
        /// example, i_SQL_MSG_GETLASTID gets a quoted envelope id plus an AND clause, and
        /// i_SQL_MSG_UPDATE gets a list of column assignments.
        /// </summary>
        private String
            i_SQL_MAINGRID            
                                                    =//SQL для первоначальной инициализации грида
                @"SELECT 
                ID
                , PROC_ORG
                , PROC_EDVERSION
                , PROC_USERNAME
                , PROC_PROCEDUREID
                , PROC_STARTTIME
                , PROC_STATUS
              FROM ED_PROCEDURES",
            i_SQL_MMSGGRID
                                    =// SQL Для отоброжения сообщений(данных) в правом нижнем окне
                @"SELECT 
                MSG_EVELOPEID
                ,MSG_INTIME
                , MSG_TYPE
                , MSG_TOCUSTDIRECTION
                , MSG_FILENAME
              FROM ED_MESSAGES WHERE MSG_NUMB = ",
            i_SQL_REQUESTDOC
                                    =//SQL для обработки запроса документов
                @"SELECT 
                  ED_RQ_DOCID
                , ED_RQ_DOCNAME
                , ED_RQ_DOCNUMBER 
                , ED_RQ_DOCDATE 
                , ED_RQ_DOCCODE 
                , ED_RQ_ISRECEIVE 
              FROM ED_REQUESTDOC WHERE ED_RQ_PROCID = ",
            i_SQL_MSG_GETLASTID
                                    =//Получить сообщение обьекта по конверту и тек.процедуре
                @"SELECT MSG_TYPE, MSG_NUMB FROM ED_MESSAGES WHERE MSG_EVELOPEID = ",
            i_SQL_MSG_GETMAINID
                                =//Получить основное сообщение в обьекте по тек.процедуре
                @"SELECT ID FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = ",
            i_SQL_PROC_GETREQ_CNT
                                =//Получить Кол-во документов по запросу 
                @"SELECT PROC_REQUESTDOC_CNT FROM ED_PROCEDURES WHERE ID = ",
            i_SQL_MSG_UPDATE
                                =//Обновить для основного обьекта
                @"UPDATE ED_PROCEDURES SET ",
            i_SQL_PROC_SELECTWATE
                                =//Выбрать все обьекты исходных процедур
                @"SELECT 
                  ID
                  ,PROC_PROCEDUREID
                  ,PROC_CUSTCODE
                  ,PROC_EDVERSION
                  ,PROC_USERNAME
                  ,PROC_USERID
                  ,PROC_WAITEMSG_TYPE
                  ,PROC_WAITEMSG_CNT
                  ,PROC_WAITEMSG_INITEVELOPE
                  ,PROC_WAITEMSG_DOCID
              FROM ED_PROCEDURES
              WHERE PROC_IS_WAITEMSG = 1",
            i_SQL_MSG_GETMAINDT_FNAME_DOCID
                                            =//получить основной ДТ и другую инф по нему 
                @"SELECT PROC_CURR_DT, PROC_CURR_DT_DOCID, PROC_CONTAINER_ID FROM ED_PROCEDURES WHERE ID=",
            i_SQL_MSG_REGQUESTDOC_ANSWERCNT
                                            =//Кол-во ещё не полученных запрошенных документов
                @"SELECT COUNT(*) FROM ED_REQUESTDOC WHERE ED_RQ_ISRECEIVE = 0 and ED_RQ_PROCID= ",
            i_SQL_PROC_GETALLREQDOC
                                            =//Все запрошенные документы по процедуре
                @"SELECT * FROM ED_REQUESTDOC WHERE ED_RQ_PROCID = ";

        /// <summary>
        /// Only stores the grid; no database work happens until a method runs.
        /// </summary>
        public clsDB(ref DataGridView nGrid)
        {
            i_GridView = nGrid;
        }

        /// <summary>
        /// Builds a new connection object each time. Nothing is reused between calls.
        /// </summary>
        private void SetConnection()
        {
            
            iDBName = Application.StartupPath + "\\" + "ED_DATA.db";
            i_sql_con = new SQLiteConnection("Data Source=" + iDBName + ";Version=3;New=False;Compress=True;");
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal: it's becomes
        /// it''s. Null becomes an empty string, which matches only empty column values.
        /// </summary>
        private static String EscapeSqlValue(String nsValue)
        {
            return nsValue == null ? "" : nsValue.Replace("'", "''");
        }
/*****
 * Обработка грида
 *****/
        public void RefreshProcedureGrid()
        {
            int
                nIndex = 0;


            // The index is saved before rebinding because assigning DataSource replaces the grid's
            // rows.
            if (i_GridView.SelectedRows.Count > 0)
                nIndex = i_GridView.SelectedRows[0].Cells[0].RowIndex;
            
            SetConnection();
            
            i_sql_con.Open();

            i_sql_cmd = i_sql_con.CreateCommand();
            
            i_DB = new SQLiteDataAdapter(i_SQL_MAINGRID, i_sql_con);

            // Without this, Fill would add the new rows to the previous result table, and rows
            // would pile up with each refresh.
            i_DS.Reset();

            i_DB.Fill(i_DS);

            i_DT = i_DS.Tables[0];

            i_GridView.DataSource = i_DT;

            i_sql_con.Close();

            // An index of 0 is not re-selected here. The upper bound covers a table that shrank
            // since the last refresh.
            if (nIndex > 0 && nIndex < i_GridView.Rows.Count)
            {
                i_GridView.Rows[nIndex].Selected = true;
            }
        }

/*****
 * Методы для обработки БД
 *****/

        public void GetLastMessageID(String nsProcedure, String nsInitEvelopeId, ref String nsMeType, ref int niMsgNumb)
        {
            // Reset first, so when no message matches the caller gets "" and 0.
            nsMeType = "";
            niMsgNumb = 0;
            
            SetConnection();
            
            i_sql_con.Open();
            
            i_sql_cmd = i_sql_con.CreateCommand();
            
            // With envelope E1 and procedure P1 the command is SELECT MSG_TYPE, MSG_NUMB FROM
            // ED_MESSAGES WHERE MSG_EVELOPEID = 'E1' AND MSG_PROCEDUREID = 'P1'. Only the first
            // matching row is used.
            i_sql_cmd.CommandText = 
                i_SQL_MSG_GETLASTID
                + "'" 
                + EscapeSqlValue(nsInitEvelopeId)
                + "' AND MSG_PROCEDUREID = '"
                + EscapeSqlValue(nsProcedure)
                + "'";

            SQLiteDataReader lsRdr = i_sql_cmd.ExecuteReader();

            if (lsRdr != null && lsRdr.Read())
            {
                nsMeType = lsRdr[0].ToString();
                // A NULL MSG_NUMB makes Convert.ToInt32 throw InvalidCastException, and then
                // neither the reader nor the connection is closed.
                niMsgNumb = Convert.ToInt32(lsRdr[1]);
            }

            lsRdr.Close();
            
            i_sql_con.Close();
        }

        /// <summary>
        /// Gives the ID of the first ED_PROCEDURES row with this procedure id, or 0 when there is
        /// none.
        /// </summary>
        public void GetMainID(String nsProcedure, ref int niMsgNumb)
        {
            niMsgNumb = 0;
            
            SetConnection();
            
            i_sql_con.Open();
            
            i_sql_cmd = i_sql_con.CreateCommand();
            
            i_sql_cmd.CommandText = i_SQL_MSG_GETMAINID + "'" + EscapeSqlValue(nsProcedure) + "'";
            
            SQLiteDataReader lsRdr = i_sql_cmd.ExecuteReader();
            
            if (lsRdr != null && lsRdr.Read())
            {
                niMsgNumb = Convert.ToInt32(lsRdr[0]);
            }
            
            lsRdr.Close();
            
            i_sql_con.Close();
        }


        /// <summary>
        /// The count is left unchanged when no row matches or its column is NULL, so the caller's
        /// value is kept.
        /// </summary>
        public void GetRequestMSGCnt(int niMsgNumb, ref int nMSgCnt)
        {
            SetConnection();

            i_sql_con.Open();

            i_sql_cmd = i_sql_con.CreateCommand();

            // niMsgNumb is an ED_PROCEDURES ID, for example a value from GetMainID.
            i_sql_cmd.CommandText = i_SQL_PROC_GETREQ_CNT + niMsgNumb.ToString();

            SQLiteDataReader lsRdr = i_sql_cmd.ExecuteReader();

            if (lsRdr != null && lsRdr.Read())
            {
                if (!(lsRdr[0] is DBNull))
                    nMSgCnt = Convert.ToInt32(lsRdr[0]);
            }

            lsRdr.Close();

            i_sql_con.Close();
        }

        public int ExecuteInsertQuery(String n_txtQuery)
        {
            SetConnection();
            
            i_sql_con.Open();
            
            i_sql_cmd = i_sql_con.CreateCommand();
            
            // last_insert_rowid is tracked per connection, so it has to run on the same connection
            // as the insert; that is why it is appended to the query. The query must end with a
            // semicolon: "INSERT INTO T(A) VALUES(1);" becomes "INSERT INTO T(A) VALUES(1);SELECT
            // last_insert_rowid();".
            i_sql_cmd.CommandText =
                n_txtQuery
                + "SELECT last_insert_rowid();";
            
            SQLiteDataReader lsRdr = null;
            try
            {
                lsRdr = i_sql_cmd.ExecuteReader();

                lsRdr.Read();
            
                // A rowid above Int32.MaxValue makes Convert.ToInt32 throw OverflowException; the
                // reader and connection are closed either way.
                return Convert.ToInt32(lsRdr[0]);
            }
            finally
            {
                if (lsRdr != null)
                    lsRdr.Close();
            
                i_sql_con.Close();
            }
        }

        public int GetRequestDocCnt(int niMsgNumb)
        {
            SetConnection();
            
            i_sql_con.Open();
            
            i_sql_cmd = i_sql_con.CreateCommand();

            i_sql_cmd.CommandText =
                i_SQL_MSG_REGQUESTDOC_ANSWERCNT
                + niMsgNumb.ToString();
            
            SQLiteDataReader lsRdr = i_sql_cmd.ExecuteReader();

            // COUNT(*) always returns exactly one row, so Read is assumed to succeed. With three
            // unreceived documents for the procedure, the result is 3.
            lsRdr.Read();
            
            int li_DocCnt = Convert.ToInt32(lsRdr[0]);
            
            lsRdr.Close();
            
            i_sql_con.Close();
            return li_DocCnt;
        }

        public void UpdateProc_WriteWaiteMsg(int niMsgId, int nbMSGStatus, string nsMSGType, int niMsgCnt, string nsEnvelopeId, string nsDocumentID )
        {
            string lsSQL;
            // For example, (5, 1, "T", 2, "E", "D") gives UPDATE ED_PROCEDURES SET
            // PROC_IS_WAITEMSG=1,  PROC_WAITEMSG_TYPE='T', PROC_WAITEMSG_CNT=2,
            // PROC_WAITEMSG_INITEVELOPE='E', PROC_WAITEMSG_DOCID='D' WHERE ID=5. A status of 1
            // makes the row match i_SQL_PROC_SELECTWATE.
            lsSQL =
                i_SQL_MSG_UPDATE
                + " PROC_IS_WAITEMSG=" 
                + nbMSGStatus.ToString()
                + ",  PROC_WAITEMSG_TYPE='"
                + EscapeSqlValue(nsMSGType) 
                + "', PROC_WAITEMSG_CNT="
                + niMsgCnt.ToString()
                + ", PROC_WAITEMSG_INITEVELOPE='"
                + EscapeSqlValue(nsEnvelopeId)
                + "', PROC_WAITEMSG_DOCID='"
                + EscapeSqlValue(nsDocumentID)
                + "' WHERE ID="
                + niMsgId.ToString();
            ExecuteUpdateQuery(lsSQL);
        }

        public void ExecuteUpdateQuery(String nsSQL)
        {
            // Text of five characters or fewer, including an empty string, is skipped without
            // error. A null string throws NullReferenceException.
            if (nsSQL.Length > 5)
            {
                SetConnection();
                i_sql_con.Open();
                i_sql_cmd = i_sql_con.CreateCommand();
                i_sql_cmd.CommandText = nsSQL;
                // The finally block closes the connection even when the statement fails, and the
                // exception still reaches the caller.
                try
                {
                    i_sql_cmd.ExecuteNonQuery();
                }
                finally
                {
                    i_sql_con.Close();
                }
            }
            
        }

        /// <summary>
        /// When no row matches, the three ref strings keep the caller's values.
        /// </summary>
        public void GetMainDTXMLFNameAndDocId(int niMsgNumb, ref String nsXMLFName, ref String nsDocId, ref String nsContId)
        {
            SetConnection();
            i_sql_con.Open();
            i_sql_cmd = i_sql_con.CreateCommand();
            i_sql_cmd.CommandText =
                i_SQL_MSG_GETMAINDT_FNAME_DOCID
                + niMsgNumb.ToString();

            SQLiteDataReader lsRdr = i_sql_cmd.ExecuteReader();

            if (lsRdr != null && lsRdr.Read())
            {
                // A NULL column gives an empty string here, because DBNull.ToString returns "".
                nsXMLFName = lsRdr["PROC_CURR_DT"].ToString();
                nsDocId = lsRdr["PROC_CURR_DT_DOCID"].ToString();
                nsContId = lsRdr["PROC_CONTAINER_ID"].ToString();
            }

            lsRdr.Close();
            i_sql_con.Close();
        }
    }
}
