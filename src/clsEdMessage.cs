/*
 * Reads an incoming XML message and writes a reply built from a template file. Values are found by
 * the element's local name, so namespace prefixes do not matter, and each lookup takes the first
 * match anywhere in the document. LoadEdMessageFromFile must run first: it fills the public i_s
 * fields, and XMLPrepareHeaderBodyAndSave then copies them into the template along with fresh
 * envelope and document GUIDs. Both paths need a namespace file under the Template folder beside
 * the executable, and both give up when that file is absent.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace piTrainer
{     
    class clsEdMessage
    {
        /// <summary>
        /// These fields hold values from the last message loaded. They are not cleared between
        /// loads.
        /// </summary>
        public string i_sMsgType;      
        public string i_sUser, i_sUserID, i_sVersionFormat, i_sCustCode;
        public string i_sEnvelopeID, i_sINITEnvelopeID, i_sOrgName, i_sNewProcedure;
        public string i_sDocumentID, i_sXMLFName, i_sMainDT_XMLFName, i_sMainDT_DOCID, i_sContainerID;
        public string i_sNewEvelopeID, i_sNewDocumentID, i_sRequestDocumentID, i_sRecipDocumentID;

        public GlobalSettings m_sGSettings;

        private string iXMLfName;
        /// <summary>
        /// The header namespace file sits directly in Template, while the body file sits in a
        /// subfolder for each format version.
        /// </summary>
        private string isF_HeaderNameSpace = "msg_head_ns.xml";
        private string isF_BodyNameSpace = "msg_body_ns.xml"; 
        public ArrayList ialRequestDoc = new ArrayList();
        public ArrayList ialErrorList = new ArrayList();

        

        public clsEdMessage(ref GlobalSettings n_sGSettings)
        {
            m_sGSettings = n_sGSettings;
        }


        private bool LoadLastMessageFromDB(string nsProcedure, string nsInitEvelopeId)
        {
            return true;
        }


        // Читает файл сообщения и создает экземпляр интерфейса сообщения
        public bool LoadEdMessageFromFile(string nXMLfName)
        {
            iXMLfName = nXMLfName; 

            XmlDocument x_doc = new XmlDocument();
            // With no resolver set, the loader fetches no external DTDs or entities that the file
            // references.
            x_doc.XmlResolver = null;
            try
            {
                x_doc.Load(iXMLfName);
            }
            catch (Exception)
            {                
                // Any load failure, such as a missing file or malformed XML, returns false and
                // leaves the earlier field values as they were.
                return false;
            }

           
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(x_doc.NameTable);
            // A missing header namespace template stops the load before any field is read.
            if (LoadHeaderNameSpace(ref nsmgr) == false)
            {
                return false;
            }

            // An absent element becomes an empty string rather than null, so the Replace calls and
            // string building that follow never see null here.
            i_sEnvelopeID = (x_doc.SelectSingleNode("//*[local-name()='EnvelopeID']") != null )? x_doc.SelectSingleNode("//*[local-name()='EnvelopeID']").InnerText : "";
            i_sINITEnvelopeID = (x_doc.SelectSingleNode("//*[local-name()='InitialEnvelopeID']") != null) ? x_doc.SelectSingleNode("//*[local-name()='InitialEnvelopeID']").InnerText : "";
            i_sCustCode = (x_doc.SelectSingleNode("//*[local-name()='CustomsCode']") != null) ? x_doc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText : "";

            i_sVersionFormat = (x_doc.SelectSingleNode("//*[local-name()='SoftVersion']") != null) ? x_doc.SelectSingleNode("//*[local-name()='SoftVersion']").InnerText : "";
            // The version names a folder in LoadBodyNameSpace, so slashes become dashes to keep it
            // one path segment: 1/2 becomes 1-2.
            i_sVersionFormat = i_sVersionFormat.Replace("/", "-");
            i_sUser = (x_doc.SelectSingleNode("//*[local-name()='SenderInformation']") != null) ? x_doc.SelectSingleNode("//*[local-name()='SenderInformation']").InnerText : "";
            i_sMsgType = (x_doc.SelectSingleNode("//*[local-name()='MessageType']") != null) ? x_doc.SelectSingleNode("//*[local-name()='MessageType']").InnerText : "";
            i_sUserID = (x_doc.SelectSingleNode("//*[local-name()='ParticipantID']") != null) ? x_doc.SelectSingleNode("//*[local-name()='ParticipantID']").InnerText : "";

            // Removing the transport prefix leaves the bare sender address.
            // XMLPrepareHeaderBodyAndSave adds the same prefix back when it addresses the reply to
            // that sender.
            i_sUser = i_sUser.Replace("smtp://eps.customs.ru/", "");

            // Only CMN.12001 and CMN.12068 start a new procedure GUID and read the organization
            // name and document ID. Any other type keeps those three fields from an earlier load,
            // or null if there was none.
            switch (i_sMsgType)
            {

                case "CMN.12001"://запрос о создании партии товаров
                    i_sNewProcedure = System.Guid.NewGuid().ToString();
                    i_sOrgName = (x_doc.SelectSingleNode("//*[local-name()='OrganizationName']") != null) ? x_doc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText : "";
                    i_sDocumentID = (x_doc.SelectSingleNode("//*[local-name()='DocumentID']") != null) ? x_doc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText : "";
                    break;
                case "CMN.12068":
                    // запрос на аннулирование уведомления о предоставлении информации об уплате платежей
                    i_sNewProcedure = System.Guid.NewGuid().ToString();
                    i_sOrgName = (x_doc.SelectSingleNode("//*[local-name()='OrganizationName']") != null) ? x_doc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText : "";
                    i_sDocumentID = (x_doc.SelectSingleNode("//*[local-name()='DocumentID']") != null) ? x_doc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText : "";
                    break;
                case "CMN.00004":
                    break;
            }
                
            

            return true;

        }

               
        /// <summary>
        /// This copies fields set by LoadEdMessageFromFile. The template must contain EnvelopeID,
        /// ReceiverInformation, PreparationDateTime, ParticipantID and CustomsCode, or a
        /// NullReferenceException is thrown. InitialEnvelopeID and ProccessID are filled only when
        /// present.
        /// </summary>
        public void XMLPrepareHeaderBodyAndSave(string nsSourceFile, string nsDistinationFile, string nsMSGType, int niMsgNumb)
        {                               
            i_sNewEvelopeID = Guid.NewGuid().ToString();
            i_sNewDocumentID = Guid.NewGuid().ToString();

            XmlDocument x_doc = new XmlDocument();
            x_doc.Load(nsSourceFile);    
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(x_doc.NameTable);

            x_doc.SelectSingleNode("//*[local-name()='EnvelopeID']").InnerText = i_sNewEvelopeID;
            if (x_doc.SelectSingleNode("//*[local-name()='InitialEnvelopeID']") != null)
            {
                // The incoming envelope ID becomes the reply's initial envelope ID, which ties the
                // reply to the request.
                x_doc.SelectSingleNode("//*[local-name()='InitialEnvelopeID']").InnerText = i_sEnvelopeID;
            }
            x_doc.SelectSingleNode("//*[local-name()='ReceiverInformation']").InnerText = "smtp://eps.customs.ru/" + i_sUser;
            // UTC clock time, so the fixed +00:00 suffix is true.
            x_doc.SelectSingleNode("//*[local-name()='PreparationDateTime']").InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") + "+00:00";
            x_doc.SelectSingleNode("//*[local-name()='ParticipantID']").InnerText = i_sUserID;
            if (x_doc.SelectSingleNode("//*[local-name()='ProccessID']") != null)
            {
                x_doc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText = i_sNewProcedure;
            }
            x_doc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = i_sCustCode;

            // If the body namespace file for this version is missing, the method returns before
            // Save, so no destination file is written.
            if (LoadBodyNameSpace(ref nsmgr, i_sVersionFormat) == false)
            {
                return;
            }
            
            switch (nsMSGType)
            {
                case "CMN.00004":
                case "CMN.00002":
                    x_doc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = i_sNewDocumentID;
                    // The first RefDocumentID in the document and the one under Response both
                    // receive the incoming DocumentID. If the first one is already inside
                    // Response, that node is simply set twice.
                    x_doc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = i_sDocumentID;
                    x_doc.SelectSingleNode("//*[local-name()='Response']").SelectSingleNode(".//*[local-name()='RefDocumentID']").InnerText = i_sDocumentID;
                    break;
                case "CMN.12002":
                    Random rnd = new Random();
                    // The registration number is built as customs code, then -30-, then the local
                    // date as ddMMyy, then a random number from 1000 to 9998 (the upper bound is
                    // exclusive), then -0. For example, code 123 with a draw of 4567 gives
                    // 123-30-<ddMMyy>-4567-0. Unlike PreparationDateTime, this value uses local
                    // time.
                    string sPi_regId = i_sCustCode + "-30-" + DateTime.Now.ToString("ddMMyy") + "-" + rnd.Next(1000, 9999) + "-0";
                    x_doc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = i_sNewDocumentID;
                    x_doc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = i_sDocumentID;
                    x_doc.SelectSingleNode("//*[local-name()='PI_RegID']").InnerText = sPi_regId;
                    break;
            }

            // Message types outside the switch get only the header changes before saving.
            x_doc.Save(nsDistinationFile);
        }


        public float AsFloat(string s)
        {
            // Both comma and dot decimals are accepted: 3,5 and 3.5 each give 3.5. A string
            // containing both separators, such as 1.234,5, becomes 1.234.5 and throws
            // FormatException.
            return float.Parse(s.Replace(",", "."), CultureInfo.InvariantCulture);
        }


        // Загружает namespace для header
        private bool LoadHeaderNameSpace(ref XmlNamespaceManager nXmlNSMng)
        {
            if (File.Exists(Application.StartupPath + "\\Template\\" + isF_HeaderNameSpace) == false)
            {                
                return false;
            }
            XmlDocument docH = new XmlDocument();
            docH.Load(Application.StartupPath + "\\Template\\" + isF_HeaderNameSpace);
            // ChildNodes[1] is the second top-level node, which is the root when the file opens
            // with an XML declaration. Each child element adds a prefix equal to its name, bound
            // to its text as the URI.
            for (int i = 0; i < docH.ChildNodes[1].ChildNodes.Count;i++ )
            {
                nXmlNSMng.AddNamespace(docH.ChildNodes[1].ChildNodes[i].Name, docH.ChildNodes[1].ChildNodes[i].InnerText);
            }

            return true;

        }



        // Загружает namespace для body
        private bool LoadBodyNameSpace(ref XmlNamespaceManager nXmlNSMng, string isFormat)
        {
            // The path includes the cleaned version string, so each message format version has its
            // own body namespace file.
            if (File.Exists(Application.StartupPath + "\\Template\\" + isFormat + "\\" + isF_BodyNameSpace) == false)
            {
                return false;
            }
            XmlDocument docB = new XmlDocument();
            docB.Load(Application.StartupPath + "\\Template\\" + isFormat + "\\" + isF_BodyNameSpace);
            for (int i = 0; i < docB.ChildNodes[1].ChildNodes.Count; i++)
            {
                nXmlNSMng.AddNamespace(docB.ChildNodes[1].ChildNodes[i].Name, docB.ChildNodes[1].ChildNodes[i].InnerText);
            }

            return true;


        }


    }


    
}
