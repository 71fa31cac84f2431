/*
 * Tests clsDB's helpers against ED_DATA.db in the start folder, using a main window only to get a
 * database object with the schema applied. The first test clears its leftovers, then writes a
 * procedure, messages, request documents and a waiting state. It reads each back through the
 * matching getter. The second test checks what the getters do when nothing matches.
 */
using Xunit;

namespace piTrainer.Tests
{
    public class clsDBTests
    {
        [Fact]
        public void CallsReadBackWhatWasWritten()
        {
            using (frmMain l_frmMain = new frmMain())
            {
                clsDB l_DB = l_frmMain.m_clsDB;
                // Leftovers are deleted request documents first, since their subquery needs the
                // procedure row to still exist. The doubled quote is SQL escaping, so the stored
                // ID is PROC-DB'TEST.
                l_DB.ExecuteUpdateQuery("DELETE FROM ED_REQUESTDOC WHERE ED_RQ_PROCID IN (SELECT ID FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-DB''TEST'); "
                    + "DELETE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-DB''TEST'; "
                    + "DELETE FROM ED_MESSAGES WHERE MSG_PROCEDUREID = 'PROC-DB''TEST'");

                // The returned integer is treated as the new procedure row's ID in the assertions
                // below.
                int l_iID = l_DB.ExecuteInsertQuery("INSERT INTO ED_PROCEDURES (PROC_PROCEDUREID, PROC_REQUESTDOC_CNT, PROC_CURR_DT, PROC_CURR_DT_DOCID, PROC_CONTAINER_ID) "
                    + "values ('PROC-DB''TEST', 3, 'dt.xml', 'DOC-1', 'CONT-1'); ");
                int l_iMainID = 0;
                // The getter gets the unescaped ID and must still find the row written with the
                // escaped literal.
                l_DB.GetMainID("PROC-DB'TEST", ref l_iMainID);
                Assert.Equal(l_iID, l_iMainID);

                int l_iReqCnt = 0;
                l_DB.GetRequestMSGCnt(l_iID, ref l_iReqCnt);
                Assert.Equal(3, l_iReqCnt);

                // MSG_NUMB is filled with the procedure row's ID, which GetLastMessageID must
                // return.
                l_DB.ExecuteInsertQuery("INSERT INTO ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, MSG_TYPE) "
                    + "SELECT ID, PROC_PROCEDUREID, 'ENV-DB''TEST', 'CMN.12001' FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-DB''TEST'; ");
                string l_sType = "";
                int l_iNumb = 0;
                l_DB.GetLastMessageID("PROC-DB'TEST", "ENV-DB'TEST", ref l_sType, ref l_iNumb);
                Assert.Equal("CMN.12001", l_sType);
                Assert.Equal(l_iID, l_iNumb);

                // Не полученные документы: ED_RQ_ISRECEIVE по умолчанию 0
                l_DB.ExecuteInsertQuery("INSERT INTO ED_REQUESTDOC (ED_RQ_PROCID, ED_RQ_DOCID) SELECT ID, 'D1' FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-DB''TEST'; ");
                l_DB.ExecuteInsertQuery("INSERT INTO ED_REQUESTDOC (ED_RQ_PROCID, ED_RQ_DOCID, ED_RQ_ISRECEIVE) SELECT ID, 'D2', 1 FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-DB''TEST'; ");
                // Only D1, whose received flag is unset, is counted; D2 is marked received.
                Assert.Equal(1, l_DB.GetRequestDocCnt(l_iID));

                string l_sXMLFName = "", l_sDocId = "", l_sContId = "";
                l_DB.GetMainDTXMLFNameAndDocId(l_iID, ref l_sXMLFName, ref l_sDocId, ref l_sContId);
                Assert.Equal(new[] { "dt.xml", "DOC-1", "CONT-1" }, new[] { l_sXMLFName, l_sDocId, l_sContId });

                // The five values land in the waiting-message columns in order. Joining them with
                // '|' shows that the quote in ENV'2 survived.
                l_DB.UpdateProc_WriteWaiteMsg(l_iID, 1, "CMN.11111", 2, "ENV'2", "DOC-2");
                Assert.Equal("1|CMN.11111|2|ENV'2|DOC-2", StartTests.QueryScalar(
                    "SELECT PROC_IS_WAITEMSG || '|' || PROC_WAITEMSG_TYPE || '|' || PROC_WAITEMSG_CNT || '|' || PROC_WAITEMSG_INITEVELOPE || '|' || PROC_WAITEMSG_DOCID "
                    + "FROM ED_PROCEDURES WHERE ID = @p0", l_iID));
            }
        }

        [Fact]
        public void NoMatchGivesEmptyOrKeepsCallerValues()
        {
            using (frmMain l_frmMain = new frmMain())
            {
                clsDB l_DB = l_frmMain.m_clsDB;
                string l_sType = "x";
                int l_iNumb = 5;
                l_DB.GetLastMessageID("PROC-NONE", "ENV-NONE", ref l_sType, ref l_iNumb);
                // With no match, the outputs are reset to "" and 0. The getters below instead
                // leave the caller's values.
                Assert.Equal("", l_sType);
                Assert.Equal(0, l_iNumb);

                int l_iMainID = 5;
                l_DB.GetMainID("PROC-NONE", ref l_iMainID);
                Assert.Equal(0, l_iMainID);

                int l_iReqCnt = 7;
                l_DB.GetRequestMSGCnt(-1, ref l_iReqCnt);
                Assert.Equal(7, l_iReqCnt);
                // Счётчик NULL в строке процедуры тоже оставляет значение вызывающего
                l_DB.ExecuteUpdateQuery("DELETE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'PROC-NULL-TEST'");
                int l_iNullID = l_DB.ExecuteInsertQuery("INSERT INTO ED_PROCEDURES (PROC_PROCEDUREID, PROC_REQUESTDOC_CNT) values ('PROC-NULL-TEST', NULL); ");
                l_DB.GetRequestMSGCnt(l_iNullID, ref l_iReqCnt);
                Assert.Equal(7, l_iReqCnt);
                Assert.Equal(0, l_DB.GetRequestDocCnt(-1));

                string l_sXMLFName = "a", l_sDocId = "b", l_sContId = "c";
                l_DB.GetMainDTXMLFNameAndDocId(-1, ref l_sXMLFName, ref l_sDocId, ref l_sContId);
                // An unknown row ID leaves all three strings as the caller set them.
                Assert.Equal(new[] { "a", "b", "c" }, new[] { l_sXMLFName, l_sDocId, l_sContId });
            }
        }
    }
}
