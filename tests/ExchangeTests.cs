/*
 * Runs the exchange cycle through a real main window. Each test gets fresh temporary in and out
 * folders and one active user pointing at them. Tests drop envelopes into the in folder and call
 * Timer_Tick or ClearXMLinUserFolders directly. They then check the folders, the log file and
 * ED_DATA.db in the start folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace piTrainer.Tests
{
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so both folders exist when the user
        /// is added. Tests append file names straight to these paths, which end in a backslash.
        /// </summary>
        private readonly string m_sIn = NewFolder(), m_sOut = NewFolder();
        private readonly frmMain m_frmMain = new frmMain();

        public ExchangeTests()
        {
            // Clearing first leaves exactly this user, whatever the settings file in the start
            // folder held.
            m_frmMain.m_sGSettings.m_alUsers.Clear();
            m_frmMain.m_sGSettings.m_alUsers.Add(new ed2user("testuser", "1234567890", true, m_sIn, m_sOut));
        }

        public void Dispose()
        {
            m_frmMain.Dispose();
        }

        private static string NewFolder()
        {
            string l_sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(l_sFolder);
            return l_sFolder + "\\";
        }

        private static string Request(string n_sMsgType, string n_sEnvelopeID, string n_sDocumentID)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope>"
                + "<EnvelopeID>" + n_sEnvelopeID + "</EnvelopeID><SenderInformation>smtp://eps.customs.ru/testuser</SenderInformation>"
                + "<SoftVersion>5.12.0/3.4.8</SoftVersion><MessageType>" + n_sMsgType + "</MessageType>"
                + "<ParticipantID>1234567890</ParticipantID><CustomsCode>10000000</CustomsCode>"
                + "<OrganizationName>ООО Тест</OrganizationName><DocumentID>" + n_sDocumentID + "</DocumentID></Envelope>";
        }

        private static string NodeText(XmlDocument n_Doc, string n_sName)
        {
            // local-name() matches the element in any namespace, and the first match is taken. A
            // missing element gives null, which tells replies apart below.
            XmlNode l_Node = n_Doc.SelectSingleNode("//*[local-name()='" + n_sName + "']");
            return l_Node == null ? null : l_Node.InnerText;
        }

        [Fact]
        public void RequestIsStoredAndAnsweredWithThreeReplies()
        {
            string l_sEnvelopeID = Guid.NewGuid().ToString(), l_sDocumentID = Guid.NewGuid().ToString();
            File.WriteAllText(m_sIn + "request.XML", Request("CMN.12001", l_sEnvelopeID, l_sDocumentID));

            m_frmMain.m_clsACTO.Timer_Tick(null, EventArgs.Empty);

            string l_sProc = (string)StartTests.QueryScalar("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES WHERE PROC_EVELOPEID = @p0", l_sEnvelopeID);
            // SQLite returns COUNT(*) as a 64-bit integer, hence 4L rather than 4.
            Assert.Equal(4L, StartTests.QueryScalar("SELECT COUNT(*) FROM ED_MESSAGES WHERE MSG_PROCEDUREID = @p0", l_sProc));
            // The request must leave the in folder, and a file holding its envelope ID must appear
            // under Exchange/<user>/<procedure ID> in the start folder.
            Assert.Empty(Directory.GetFiles(m_sIn));
            Assert.Contains(Directory.GetFiles(Application.StartupPath + "/Exchange/testuser/" + l_sProc),
                l_sFile => File.ReadAllText(l_sFile).Contains("<EnvelopeID>" + l_sEnvelopeID));

            string[] l_asReplies = Directory.GetFiles(m_sOut);
            Assert.Equal(3, l_asReplies.Length);
            int l_nRegistered = 0;
            foreach (string l_sReply in l_asReplies)
            {
                XmlDocument l_Doc = new XmlDocument();
                l_Doc.Load(l_sReply);
                // Every reply must point back to the request's envelope and document and be
                // addressed to its sender.
                Assert.Equal(l_sEnvelopeID, NodeText(l_Doc, "InitialEnvelopeID"));
                Assert.Equal(l_sDocumentID, NodeText(l_Doc, "RefDocumentID"));
                Assert.Equal("smtp://eps.customs.ru/testuser", NodeText(l_Doc, "ReceiverInformation"));
                if (NodeText(l_Doc, "PI_RegID") != null)
                {
                    l_nRegistered++;
                    // Exactly one reply has PI_RegID. With customs code 10000000 it must read
                    // 10000000-30-<today as ddMMyy>-<four digits>-0.
                    Assert.Matches("^10000000-30-" + DateTime.Now.ToString("ddMMyy") + @"-\d{4}-0$", NodeText(l_Doc, "PI_RegID"));
                }
            }
            Assert.Equal(1, l_nRegistered);
        }

        [Fact]
        public void RefDocumentIDInsideResponseIsSetWhenAnotherComesFirst()
        {
            File.WriteAllText(m_sIn + "request.XML", Request("CMN.12001", "ENV-1", "DOC-1"));
            File.WriteAllText(m_sIn + "template.XML", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope><EnvelopeID/><ReceiverInformation/>"
                + "<PreparationDateTime/><ParticipantID/><CustomsCode/><RefDocumentID/><Response><DocumentID/><RefDocumentID/></Response></Envelope>");
            // Builds one reply straight from a template without a tick. The template has a
            // RefDocumentID in the header and another inside Response.
            clsEdMessage l_EdMSG = new clsEdMessage(ref m_frmMain.m_sGSettings);
            Assert.True(l_EdMSG.LoadEdMessageFromFile(m_sIn + "request.XML"));

            l_EdMSG.XMLPrepareHeaderBodyAndSave(m_sIn + "template.XML", m_sOut + "reply.XML", "CMN.00002", 1);

            XmlDocument l_Doc = new XmlDocument();
            l_Doc.Load(m_sOut + "reply.XML");
            // The nested Response/RefDocumentID must get the request's DocumentID even though the
            // header one comes first.
            Assert.Equal("DOC-1", l_Doc.SelectSingleNode("//*[local-name()='Response']/*[local-name()='RefDocumentID']").InnerText);
        }

        [Fact]
        public void ReceiptIsDeletedOtherAndUnreadableFilesStay()
        {
            File.WriteAllText(m_sIn + "receipt.XML", Request("CMN.00004", Guid.NewGuid().ToString(), "D1"));
            File.WriteAllText(m_sIn + "other.XML", Request("CMN.11111", Guid.NewGuid().ToString(), "D2"));
            File.WriteAllText(m_sIn + "broken.XML", "не XML");
            object l_nProcedures = StartTests.QueryScalar("SELECT COUNT(*) FROM ED_PROCEDURES");

            // The receipt (CMN.00004) must be deleted. The unknown type and the non-XML file must
            // stay, with no procedure added and no reply written.
            m_frmMain.m_clsACTO.Timer_Tick(null, EventArgs.Empty);

            // Names are sorted so the check does not depend on the order GetFiles returns.
            Assert.Equal(new[] { "broken.XML", "other.XML" }, Directory.GetFiles(m_sIn).Select(Path.GetFileName).OrderBy(l_sName => l_sName));
            Assert.Equal(l_nProcedures, StartTests.QueryScalar("SELECT COUNT(*) FROM ED_PROCEDURES"));
            Assert.Empty(Directory.GetFiles(m_sOut));
        }

        [Fact]
        public void MissingInFolderIsLoggedAndSkipped()
        {
            string l_sMissing = m_sIn + "missing\\";
            ((ed2user)m_frmMain.m_sGSettings.m_alUsers[0]).m_sInFolder = l_sMissing;

            m_frmMain.m_clsACTO.Timer_Tick(null, EventArgs.Empty);

            Assert.Contains("Директория не существует: " + l_sMissing, File.ReadAllText(Application.StartupPath + "/piTrainer.log"));
        }

        [Fact]
        public void ClearEmptiesOnlyActiveUsersInFolders()
        {
            string l_sInactiveIn = NewFolder();
            // The second user is inactive; only the active user's in folder may be emptied.
            m_frmMain.m_sGSettings.m_alUsers.Add(new ed2user("inactive", "2", false, l_sInactiveIn, m_sOut));
            File.WriteAllText(m_sIn + "a.XML", "<a/>");
            File.WriteAllText(l_sInactiveIn + "b.XML", "<b/>");

            m_frmMain.m_clsACTO.ClearXMLinUserFolders();

            Assert.Empty(Directory.GetFiles(m_sIn));
            Assert.Single(Directory.GetFiles(l_sInactiveIn));
        }
    }
}
