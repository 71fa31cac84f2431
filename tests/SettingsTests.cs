/*
 * Tests GlobalSettings against a fresh, empty start folder per test. One test makes a round trip
 * through the dialog and a saved, reloaded file; the other checks the default interval when no
 * file exists.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace piTrainer.Tests
{
    public class SettingsTests
    {
        private readonly string m_sStartPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SettingsTests()
        {
            Directory.CreateDirectory(m_sStartPath);
        }

        [Fact]
        public void FormRoundTripIsSavedAndLoaded()
        {
            GlobalSettings l_Settings = new GlobalSettings(m_sStartPath);
            l_Settings.m_alUsers.Add(new ed2user("user1", "111", true, "/tmp/in1\\", "/tmp/out1\\"));
            // The second user's folders carry spaces and lack a trailing backslash. After the
            // round trip they are expected trimmed and ending in a backslash.
            l_Settings.m_alUsers.Add(new ed2user("user2", "222", false, " /tmp/in2 ", "/tmp/out2"));

            frmSettings l_frmSettings = new frmSettings();
            l_Settings.SetSetttingsToForm(ref l_frmSettings);
            Control l_txtSendInerval = l_frmSettings.Controls["txtSendInerval"];
            Assert.Equal("10", l_txtSendInerval.Text);
            l_txtSendInerval.Text = "25";
            // Grid row 0 is the header, so row 2 is the second user. Column 0 is the name and
            // column 2 the active check box.
            l_frmSettings.gridUsers[2, 0].Value = "user2new";
            l_frmSettings.gridUsers[2, 2].Value = true;
            l_Settings.GetSetttingsFromForm(l_frmSettings);
            l_Settings.SaveSettings();

            GlobalSettings l_Loaded = new GlobalSettings(m_sStartPath);
            l_Loaded.LoadSettings();
            // The saved interval comes back as the text "25", while the default in the next test
            // is the integer 10.
            Assert.Equal("25", l_Loaded.m_alSettings["txtSendInerval"]);
            Assert.Equal(2, l_Loaded.m_alUsers.Count);
            ed2user l_User1 = (ed2user)l_Loaded.m_alUsers[0], l_User2 = (ed2user)l_Loaded.m_alUsers[1];
            Assert.Equal(new object[] { "user1", "111", true, "/tmp/in1\\", "/tmp/out1\\" },
                new object[] { l_User1.m_sUserName, l_User1.m_sUserID, l_User1.m_bIsActive, l_User1.m_sInFolder, l_User1.m_sOutFolder });
            Assert.Equal(new object[] { "user2new", "222", true, "/tmp/in2\\", "/tmp/out2\\" },
                new object[] { l_User2.m_sUserName, l_User2.m_sUserID, l_User2.m_bIsActive, l_User2.m_sInFolder, l_User2.m_sOutFolder });
        }

        [Fact]
        public void LoadWithoutFileKeepsDefaultInterval()
        {
            GlobalSettings l_Settings = new GlobalSettings(m_sStartPath);
            l_Settings.LoadSettings();
            Assert.Equal(10, l_Settings.m_alSettings["txtSendInerval"]);
        }
    }
}
