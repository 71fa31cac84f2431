/*
 * Keeps the application's settings and a list of user records in memory and moves them between an
 * XML file and a settings form. The constructor fixes the file path and seeds a default key.
 * LoadSettings overwrites values from the root element's children and rebuilds the user list from
 * USERS, and SaveSettings writes both back. SetSetttingsToForm copies values into TextBox and
 * CheckBox controls whose Name matches a key and fills the user grid, while GetSetttingsFromForm
 * reads them back. Only keys already present in the list are exchanged with controls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using SourceGrid2;

namespace piTrainer
{
    /// <summary>
    /// Holds one user's record; its public fields are read and written directly by GlobalSettings.
    /// </summary>
    class ed2user
    {
        public String m_sUserName;
        public String m_sUserID;
        public String m_sInFolder;
        public String m_sOutFolder;
        /// <summary>
        /// Written to the file under the element NOTACTIVE and read back from that same element.
        /// </summary>
        public bool m_bIsActive;

        public ed2user()
        {

        }

        /// <summary>
        /// The in-folder argument comes before the out-folder argument, which differs from the
        /// field order.
        /// </summary>
        public ed2user(String n_sUserName, String n_sUserID, bool n_bIsActive, string n_sInFolder, string n_sOutFolder)
        {
            m_sUserName = n_sUserName;
            m_sUserID = n_sUserID;
            m_bIsActive = n_bIsActive;
            m_sOutFolder = n_sOutFolder;
            m_sInFolder = n_sInFolder;

        }
    }

    class GlobalSettings
    {
        public string m_SettingFileName;
        public String m_sProductVerion = "0.09";
        /// <summary>
        /// Keys are element and control names. The seeded value is an int, and values read from the
        /// file or form are strings. SortedList keeps keys ordered, so SaveSettings writes elements
        /// in key order.
        /// </summary>
        public System.Collections.SortedList m_alSettings = new SortedList();
        /// <summary>
        /// Holds ed2user objects, which are cast back on every access.
        /// </summary>
        public System.Collections.ArrayList m_alUsers = new ArrayList();
               
        public GlobalSettings(string n_StartPath)
        {
            m_SettingFileName = n_StartPath + "\\settings.xml";

            m_alSettings.Clear();
            // This default survives a missing or unreadable file, because LoadSettings returns
            // before changing anything.
            m_alSettings.Add("txtSendInerval", 10);
        }

        public void LoadSettings()
        {
            XmlDocument xmlDoc = new XmlDocument();

            // On any load failure, such as a missing file or malformed XML, the current settings
            // and users stay as they are.
            try
            {
                xmlDoc.Load(m_SettingFileName);
            }
            catch
            {
                return;
            }

                // Item(1) follows the layout SaveSettings writes: the declaration at index 0 and
                // the root element at index 1.
                if (xmlDoc.ChildNodes.Count > 0)
                {
                    for (int i = 0; i < xmlDoc.ChildNodes.Item(1).ChildNodes.Count; i++)
                    {
                        // Each non-USERS child becomes or replaces a key with its text, e.g.
                        // <txtSendInerval>30</txtSendInerval> replaces 10 with "30".
                        if (xmlDoc.ChildNodes.Item(1).ChildNodes[i].Name != "USERS")
                            m_alSettings[xmlDoc.ChildNodes.Item(1).ChildNodes[i].Name] = xmlDoc.ChildNodes.Item(1).ChildNodes[i].InnerText;
                    }
                }

                // The user list is rebuilt only after the file has loaded.
                m_alUsers.Clear();
                if (xmlDoc.ChildNodes.Item(1)["USERS"] != null)
                {
                    for (int i = 0; i < xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes.Count; i++)
                    {
                        // Each USERS child must contain NAME, USERID, NOTACTIVE, INPATH and
                        // OUTPATH. NOTACTIVE must parse as a bool such as "True" or "false".
                        m_alUsers.Add(new ed2user(
                            xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NAME"].InnerText,
                            xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["USERID"].InnerText,
                            Boolean.Parse(xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NOTACTIVE"].InnerText),
                            xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["INPATH"].InnerText,
                            xmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["OUTPATH"].InnerText));
                    }
                }
        }

        public void SaveSettings()
        {

            XmlDocument xmlDoc = new XmlDocument();

            // The declaration goes first so that the root lands at ChildNodes index 1, where
            // LoadSettings looks for it.
            System.Xml.XmlNode node = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(node);

            node = xmlDoc.CreateElement("", "SETTINGS", "");
            xmlDoc.AppendChild(node);

            System.Xml.XmlNode xmlNode;
            for (int i = 0; i < m_alSettings.Count; i++)
            {
                // Each key becomes an element name, so keys must be valid XML names.
                xmlNode = xmlDoc.CreateElement("", m_alSettings.GetKey(i).ToString(), "");
                xmlNode.InnerText = m_alSettings.GetByIndex(i).ToString();
                xmlDoc.ChildNodes.Item(1).AppendChild(xmlNode);
            }

            // USERS is appended after the plain settings and is written even when there are no
            // users.
            System.Xml.XmlNode parNode = xmlDoc.CreateElement("", "USERS", "");
            for (int i = 0; i < m_alUsers.Count; i++)
            {
                xmlNode = xmlDoc.CreateElement("", "USER", "");
                System.Xml.XmlNode childNode;
                childNode = xmlDoc.CreateElement("", "NAME", "");
                childNode.InnerText = ((ed2user)m_alUsers[i]).m_sUserName;
                xmlNode.AppendChild(childNode);

                childNode = xmlDoc.CreateElement("", "USERID", "");
                childNode.InnerText = ((ed2user)m_alUsers[i]).m_sUserID;
                xmlNode.AppendChild(childNode);

                childNode = xmlDoc.CreateElement("", "NOTACTIVE", "");
                childNode.InnerText = ((ed2user)m_alUsers[i]).m_bIsActive.ToString();
                xmlNode.AppendChild(childNode);

                childNode = xmlDoc.CreateElement("", "INPATH", "");
                childNode.InnerText = ((ed2user)m_alUsers[i]).m_sInFolder;
                xmlNode.AppendChild(childNode);

                childNode = xmlDoc.CreateElement("", "OUTPATH", "");
                childNode.InnerText = ((ed2user)m_alUsers[i]).m_sOutFolder;
                xmlNode.AppendChild(childNode);

                parNode.AppendChild(xmlNode);



            }

            xmlDoc.ChildNodes.Item(1).AppendChild(parNode);

            // Replaces any existing file at the path built in the constructor.
            xmlDoc.Save(m_SettingFileName);
        }

        /// <summary>
        /// Fills the named controls first, then the grid. One folder editor is shared by every path
        /// cell, and its dialog-open event goes to the form's handler. Rows are appended after
        /// whatever rows the grid already has.
        /// </summary>
        public void SetSetttingsToForm(ref frmSettings n_iSettings)
        {
            SetSettingsToControl(n_iSettings);
            int rowsInGrid;

            SourceGrid2.DataModels.EditorTextBoxButton folderEditor = new SourceGrid2.DataModels.EditorTextBoxButton(typeof(string));
            folderEditor.AttachEditorControl(n_iSettings.gridUsers.ScrollablePanel);
            folderEditor.GetEditorTextBoxTypedButton(n_iSettings.gridUsers).DialogOpen += new EventHandler( n_iSettings.CellButtonGrid_Click);

            for (int i = 0; i < m_alUsers.Count; i++)
            {
                rowsInGrid = n_iSettings.gridUsers.Rows.Count;
                n_iSettings.gridUsers.Rows.Insert(rowsInGrid);
                n_iSettings.gridUsers[rowsInGrid, 0] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sUserName, typeof(string));
                n_iSettings.gridUsers[rowsInGrid, 1] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sUserID, typeof(string));
                n_iSettings.gridUsers[rowsInGrid, 2] = new SourceGrid2.Cells.Real.CheckBox(((ed2user)m_alUsers[i]).m_bIsActive);
                n_iSettings.gridUsers[rowsInGrid, 3] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sInFolder, typeof(string));
                n_iSettings.gridUsers[rowsInGrid, 4] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sOutFolder, typeof(string));

                // The in-path and out-path columns use the same editor instance.
                n_iSettings.gridUsers[rowsInGrid, 3].DataModel = folderEditor;
                n_iSettings.gridUsers[rowsInGrid, 4].DataModel = folderEditor;
            }

        }

        /// <summary>
        /// Walks only direct children and recurses only into GroupBox. Controls inside any other
        /// container type are not reached.
        /// </summary>
        private void SetSettingsToControl(Control n_iCtrlCollections)
        {
            string itemName;
            for (int i = 0; i < n_iCtrlCollections.Controls.Count; i++)
            {
                itemName = n_iCtrlCollections.Controls[i].Name;
                if (n_iCtrlCollections.Controls[i] is TextBox)
                {
                    if (m_alSettings.IndexOfKey(itemName) >= 0)
                        n_iCtrlCollections.Controls[i].Text = m_alSettings[itemName].ToString();
                }
                else
                    if (n_iCtrlCollections.Controls[i] is CheckBox)
                    {
                        if (m_alSettings.IndexOfKey(itemName) >= 0)
                            ((CheckBox)n_iCtrlCollections.Controls[i]).Checked = Boolean.Parse(m_alSettings[itemName].ToString());
                    }
                    else
                        if (n_iCtrlCollections.Controls[i] is GroupBox)
                        {
                            SetSettingsToControl(n_iCtrlCollections.Controls[i]);
                        }
            }
        }

        /// <summary>
        /// Trims the text and adds a trailing backslash to a non-empty path. For example, " C:\in "
        /// becomes "C:\in\", while an empty string stays empty.
        /// </summary>
        private string IncludeTrBackslash(string iStr)
        {
            iStr = iStr.Trim();
            if (iStr.Length > 0 && iStr.Substring(iStr.Length - 1, 1) != "\\")
                iStr = iStr + "\\" ;

            return iStr;

        }

        /// <summary>
        /// Reads the named controls first, then replaces the whole user list with the grid rows.
        /// </summary>
        public void GetSetttingsFromForm(frmSettings n_iSettings)
        {

            SetSettingsToClass(n_iSettings);

            m_alUsers.Clear();
            // Starts at row 1, so row 0 is never read back. Every cell Value must be non-null, and
            // column 2 must hold a bool.
            for (int i = 1; i < n_iSettings.gridUsers.Rows.Count; i++)
            {
                m_alUsers.Add(new ed2user(n_iSettings.gridUsers[i, 0].Value.ToString(),
                    n_iSettings.gridUsers[i, 1].Value.ToString(),
                    (bool)n_iSettings.gridUsers[i, 2].Value,
                    IncludeTrBackslash(n_iSettings.gridUsers[i, 3].Value.ToString()),
                    IncludeTrBackslash(n_iSettings.gridUsers[i, 4].Value.ToString())));
            }

        }

        /// <summary>
        /// Mirrors SetSettingsToControl: it stores control text and checkbox state as strings, but
        /// only for keys that already exist, so new control names never add keys.
        /// </summary>
        private void SetSettingsToClass(Control n_iCtrlCollections)
        {
            string itemName;
            for (int i = 0; i < n_iCtrlCollections.Controls.Count; i++)
            {
                itemName = n_iCtrlCollections.Controls[i].Name;
                if (n_iCtrlCollections.Controls[i] is TextBox)
                {
                    if (m_alSettings.IndexOfKey(itemName) >= 0)
                        m_alSettings[itemName] = n_iCtrlCollections.Controls[i].Text;
                }
                else
                    if (n_iCtrlCollections.Controls[i] is CheckBox)
                    {
                        if (m_alSettings.IndexOfKey(itemName) >= 0)
                            m_alSettings[itemName] = ((CheckBox)n_iCtrlCollections.Controls[i]).Checked.ToString();
                    }
                    else
                        if (n_iCtrlCollections.Controls[i] is GroupBox)
                        {
                            SetSettingsToClass(n_iCtrlCollections.Controls[i]);
                        }
            }
        }

    }
}
