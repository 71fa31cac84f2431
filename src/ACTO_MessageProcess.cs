using System;
using System.IO;
using System.Windows.Forms;
    

namespace piTrainer
{
    delegate void callBackForWaiteMessage(string iMsgType, int iMsgNumb);
    
    class clsACTO 
    {
	    public GlobalSettings m_sGSettings;
    	
        /// <summary>
        /// Mirrors every log line for the screen; it is cleared once it passes 900 lines.
        /// </summary>
        private TextBox m_txtErrList;
    	private string  m_sAppPathLog;
	    /// <summary>
	    /// Reopened and closed on each WriteLog call, so no file handle stays open between calls.
	    /// </summary>
	    private StreamWriter  m_iLogFile;
        /// <summary>
        /// Index into m_alUsers of the user being processed; Timer_Tick sets it before
        /// LoadUserMessages, and SendMessage reads it to find the outgoing folder.
        /// </summary>
        private int m_iCurrentUser;
        /// <summary>
        /// Sequence number added to generated file names so that names made within the same second
        /// still differ; it is set to zero only in the constructor.
        /// </summary>
        private long m_iMessageCnt;
        /// <summary>
        /// The constructor sets the interval and Tick handler but does not start the timer.
        /// </summary>
        public Timer m_Timer = new Timer();
        /// <summary>
        /// Counts ticks for the log; shown padded to nine digits.
        /// </summary>
        private long m_iMSgCheckCount;
    	
	    public System.Collections.SortedList isCurrencyList = new System.Collections.SortedList();
	    private clsDB             iclsDataBase;
	
        public float             iflUSDCost;
        public float             iflEUROCost;				
								
        
        /// <summary>
        /// The single parser shared by all methods; its i_s fields always describe the file it
        /// loaded last.
        /// </summary>
        private clsEdMessage	iEdMSG;
        
        public clsACTO(ref GlobalSettings   n_sGSettings, string n_sLogFl, ref TextBox n_txtErrList, ref clsDB  nclsDB)
        {
    		m_sGSettings = n_sGSettings;
		    iEdMSG = new clsEdMessage(ref m_sGSettings);
    		m_txtErrList = n_txtErrList;
    		m_sAppPathLog = n_sLogFl;

    	    // The setting is in seconds, so "5" gives 5000 ms; a value of zero or less leaves the
    	    // timer's default interval. int.Parse throws if the setting is not a number.
    	    if (int.Parse(m_sGSettings.m_alSettings["txtSendInerval"].ToString()) > 0)
	            m_Timer.Interval = int.Parse(m_sGSettings.m_alSettings["txtSendInerval"].ToString()) * 1000;

    	    m_Timer.Tick    += new EventHandler(Timer_Tick);

	        iclsDataBase = nclsDB;
            
            // Starting at zero makes the first generated file number 1.
            m_iMessageCnt = m_iMSgCheckCount = 0;
            iflUSDCost = iflEUROCost = 0;
        }
    	
    	public void Timer_Tick( object sender, EventArgs e )
        {
            m_iMSgCheckCount++;
            // Users are handled in list order, and each active one gets its own folder scan.
            for( int i = 0; i<m_sGSettings.m_alUsers.Count; i++)
    		    if (((ed2user)m_sGSettings.m_alUsers[i]).m_bIsActive )
                {
                    m_iCurrentUser = i;
                    // A tick count of 42 is logged as [000000042].
                    WriteLog("[" + m_iMSgCheckCount.ToString("000000000") + "]");
				    WriteLog("Загрузка сообщений для пользователя: [" + ((ed2user)m_sGSettings.m_alUsers[i]).m_sUserName + "]");
				    LoadUserMessages();
                }
            // Runs once per tick after all users, even when no user is active.
            iclsDataBase.RefreshProcedureGrid();
        }
	
	    private string GetNewNumb()
	    {
		    // The counter is incremented before it is read, so the first call returns "1" and the
		    // next "2".
		    m_iMessageCnt++;
		    return m_iMessageCnt.ToString();
	    }

	    private static string EscapeSql(string nsValue)
	    {
		    // Doubles each single quote so the value can sit inside the '...' literals of the
		    // INSERT strings: O'Neil becomes O''Neil. Null stays null, and String.Format renders
		    // it as empty.
		    return nsValue == null ? null : nsValue.Replace("'", "''");
	    }
				
	    //============================= FUNCTIONS ==========================//
	    private  void   LoadUserMessages()
	    {			
		    // A missing folder only writes a log line; no files are read or touched.
		    if (! Directory.Exists(((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder))
		    {
    		    WriteLog("Действие отменено. Директория не существует: " + ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder);
		        return ;
		    }
			    
            DirectoryInfo d = new DirectoryInfo(((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder );
            FileInfo[] Files = d.GetFiles("*.XML");
            string      iFMsgName;            
            int j=0;
            foreach(FileInfo file in Files)
    		{
                // j counts every XML found, including files that fail to load or have other types.
                // So the header is logged once before the first file, and the empty message is
                // logged only when the folder has no XML.
                j++;
    		    if (j==1)
    		      WriteLog("Найдены новые сообщения: ");

                // Plain concatenation, so m_sInFolder must end with a backslash.
                iFMsgName = ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder + file.Name;
                // Files the parser rejects, and types the switch does not list, stay in the folder
                // and are seen again on the next tick.
                if (iEdMSG.LoadEdMessageFromFile(iFMsgName))
                {
                    switch (iEdMSG.i_sMsgType)
                    {                   
                        case "CMN.12068" :
                        case "CMN.12001" : 
                            WriteLog( j.ToString() + ". "  +  file.Name + " " +  iEdMSG.i_sOrgName + 
                                                " {" + iEdMSG.i_sMsgType  + 
                                                "; " + iEdMSG.i_sVersionFormat + 
                                                "; CUST:" + iEdMSG.i_sCustCode + "}");
                            // CreatePI moves the file out of the incoming folder, so it is not
                            // processed twice.
                            CreatePI(iFMsgName);
                            break;
                        case "CMN.00004" :
                            WriteLog( j.ToString() + ". "  +  file.Name + " " +  iEdMSG.i_sOrgName + 
                                                " {" + iEdMSG.i_sMsgType  + 
                                                "; " + iEdMSG.i_sVersionFormat + 
                                                "; CUST:" + iEdMSG.i_sCustCode + "}");
                            // This type is only logged and removed; no database row is written for
                            // it.
                            File.Delete(iFMsgName);
                            break;
                    }
                }
				
    		}
		    
		    if ( j == 0)
                WriteLog("Нет сообщений для обработки.\r\n");
            return ;
	    }

        private void  WriteMsgToBase(string iXMLfName, int niMsgNumb)
        {
	        string XMLfName    = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-00"
                             + GetNewNumb() + ".XML";
            string iNewFName = Application.StartupPath + "\\Exchange\\" + iEdMSG.i_sUser + "\\" + iEdMSG.i_sNewProcedure + "\\" + XMLfName;		
            File.Copy(iXMLfName, iNewFName);
            string iSQLlog = "INSERT INTO  ED_MESSAGES ("
						    + "MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, "
						    + " MSG_INTIME, "
						    + " MSG_TYPE, "
						    + " MSG_TOCUSTDIRECTION, "
						    + " MSG_FILENAME"
						    + ") values ("
						    + "'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}'"
						    + "); ";		
		    string SQLlogCMD = String.Format(iSQLlog, niMsgNumb
                                                    , EscapeSql(iEdMSG.i_sNewProcedure)
                                                    , EscapeSql(iEdMSG.i_sEnvelopeID) 
						                            , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
						                            , EscapeSql(iEdMSG.i_sMsgType)
						                            , true
						                            , EscapeSql(iNewFName)            );
						
            iclsDataBase.ExecuteInsertQuery(SQLlogCMD);
		    iEdMSG.i_sXMLFName = iNewFName;			
    	    WriteLog(XMLfName + " " +  iEdMSG.i_sOrgName + 
                                      " {" + iEdMSG.i_sMsgType  + 
                                      "}; " + iEdMSG.i_sVersionFormat + 
                                      "; CUST:" + iEdMSG.i_sCustCode + "}");
            File.Delete(iXMLfName);
        }
        
	    /// <summary>
	    /// Builds a reply from Template\version\type.XML. It names it with a timestamp, "-00" and
	    /// the counter (counter 12 gives ...-0012.XML) and saves it in the procedure folder, which
	    /// CreatePI has already created through CopyXMLFile.
	    /// </summary>
	    private  void   SendMessage(string iMsgType, int niMsgNumb)
        {			    
    	    string	TemplateFile = Application.StartupPath + "\\Template\\" + iEdMSG.i_sVersionFormat + "\\" + iMsgType  + ".XML";					
    	    string	XMLfName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "-00"
    						                                                    + GetNewNumb() + ".XML";			
    	    string	NewFName = Application.StartupPath + "\\Exchange\\" + iEdMSG.i_sUser + "\\" + iEdMSG.i_sNewProcedure + "\\" + XMLfName;
    	    iEdMSG.XMLPrepareHeaderBodyAndSave(TemplateFile, NewFName, iMsgType, niMsgNumb);				
    	    // The archive copy stays in the procedure folder and a second copy goes to the
    	    // outgoing folder, whose path must end with a backslash. File.Copy throws if that name
    	    // already exists.
    	    File.Copy(NewFName, ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sOutFolder + XMLfName);
    		
    	    string iSQLlog = "INSERT INTO  ED_MESSAGES ("
    						    + "MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, "
    						    + " MSG_INTIME, "
    						    + " MSG_TYPE, "
    						    + " MSG_TOCUSTDIRECTION, "
    						    + " MSG_FILENAME"
    						    + ") values ("
    						    + "'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}'"
    						    + "); ";		
    	    string SQLlogCMD = String.Format(iSQLlog, niMsgNumb
                                                    , EscapeSql(iEdMSG.i_sNewProcedure)
                                                    , EscapeSql(iEdMSG.i_sNewEvelopeID) 
    						                        , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
    						                        , EscapeSql(iMsgType)
    						                        , false
    						                        , EscapeSql(NewFName)            );
    						
    	    // Leaves the parser pointing at the reply just written rather than the received file.
    	    iEdMSG.i_sXMLFName = NewFName;			
    		
    	    iclsDataBase.ExecuteInsertQuery(SQLlogCMD);
    	    WriteLog(XMLfName     +  " " +  iEdMSG.i_sOrgName + 
                                  " {" + iMsgType  + 
                                  "}; " + iEdMSG.i_sVersionFormat + 
                                  "; CUST:" + iEdMSG.i_sCustCode + "}");
            
        }
		
	    /// <summary>
	    /// The order matters. The procedure row is inserted first, and the value ExecuteInsertQuery
	    /// returns becomes the message number for every row and reply below. The move then creates
	    /// the folders SendMessage writes into, the incoming message is recorded, and the three
	    /// replies follow.
	    /// </summary>
	    private  void 	CreatePI(string iXMLfName)
	    {			
            string SQLlogCMD = "INSERT INTO  ED_PROCEDURES ("
							                    + "PROC_EVELOPEID, "
							                    + "PROC_PROCEDUREID, "
							                    + "PROC_CUSTCODE, "
							                    + " PROC_USERNAME ,"
							                    + " PROC_USERID, "
							                    + " PROC_ORG, "
							                    + " PROC_EDVERSION, "
							                    + " PROC_STARTTIME, "
							                    + " PROC_LMSGTIME "						
							                    + ") values ("
							                    + "'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}'"
						                        + "); ";
			
            // The start time and the last-message time get the same current time.
            string SQLlogCMD2 = String.Format(	 SQLlogCMD	, EscapeSql(iEdMSG.i_sEnvelopeID) 
								                            , EscapeSql(iEdMSG.i_sNewProcedure)
								                            , EscapeSql(iEdMSG.i_sCustCode)
								                            , EscapeSql(iEdMSG.i_sUser)
								                            , EscapeSql(iEdMSG.i_sUserID)
								                            , EscapeSql(iEdMSG.i_sOrgName)
								                            , EscapeSql(iEdMSG.i_sVersionFormat)
								                            , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
								                            , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
	    	int iLogMsgID = iclsDataBase.ExecuteInsertQuery(SQLlogCMD2);

	    	// Hyphens replace colons in the time because Windows file names cannot contain colons;
	    	// the name always ends in -001.XML.
	    	string iNewFName = CopyXMLFile(iEdMSG.i_sUser, iEdMSG.i_sNewProcedure, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);
				
			    				
		    string iSQLlog = "INSERT INTO  ED_MESSAGES ("
						    + "MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, "
						    + " MSG_INTIME, "
						    + " MSG_TYPE, "
						    + " MSG_TOCUSTDIRECTION, "
						    + " MSG_FILENAME"						
						    + ") values ("
						    + "'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}'"
						    + "); ";		
		    SQLlogCMD = String.Format(  iSQLlog	  , iLogMsgID
								                    , EscapeSql(iEdMSG.i_sNewProcedure)
								                    , EscapeSql(iEdMSG.i_sEnvelopeID) 
						                            , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
						                            , EscapeSql(iEdMSG.i_sMsgType)
						                            , true
						                            , EscapeSql(iNewFName));
						
            iclsDataBase.ExecuteInsertQuery(SQLlogCMD);
		
    		// The three replies share iLogMsgID but each takes a new counter value for its file
    		// name.
    		SendMessage("CMN.00002", iLogMsgID);			
    		SendMessage("CMN.00004", iLogMsgID);
    		SendMessage("CMN.12002", iLogMsgID);
	    }
			
	    private  string CopyXMLFile(string nsUser,
						    string nsProc,
						    string nsNewFName,
						    string nsOldFName)
	    {
		    string NewFName_dir		= Application.StartupPath 
								    + "\\Exchange\\";
	 					
		    NewFName_dir	= NewFName_dir + nsUser + "\\";			
		    if (!Directory.Exists(NewFName_dir)	)
			    Directory.CreateDirectory(NewFName_dir);		
			
		    NewFName_dir	= NewFName_dir + nsProc + "\\";			
		    if (!Directory.Exists(NewFName_dir)	)
			    Directory.CreateDirectory(NewFName_dir);		
						
		    // Copy before delete, so if the copy throws the source file is kept.
		    File.Copy(nsOldFName, NewFName_dir + nsNewFName);
		    File.Delete(nsOldFName);
		
		    // Returns the full path of the moved file for the ED_MESSAGES row.
		    return NewFName_dir + nsNewFName;
        }
	    //======================= End  FUNCTIONS ===========================//
	
        public void ClearXMLinUserFolders()
        {
            // Deletes every XML in the incoming folder of each active user. The first exception
            // stops the loop and shows one message box, and files already deleted stay deleted.
            try
            {
                string fileName ;
                for (int k = 0; k < m_sGSettings.m_alUsers.Count; k++)
                    if (((ed2user)m_sGSettings.m_alUsers[k]).m_bIsActive)
	                {
		                DirectoryInfo d = new DirectoryInfo(((ed2user)m_sGSettings.m_alUsers[k]).m_sInFolder);
    		            FileInfo[] Files = d.GetFiles("*.XML");

                	    foreach (FileInfo file in Files)
		                {
			                fileName	= ((ed2user)m_sGSettings.m_alUsers[k]).m_sInFolder + file.Name;
                            FileInfo info = new FileInfo(fileName);
                            info.Delete();
		                }
	                }
            }
            catch 
	        {
                        MessageBox.Show("Ошибка удаления файлов из входящих и исходящих кталогов", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
	
	        }
	
        }


	    /// <summary>
	    /// Each call opens the log file, creating it if absent and otherwise appending, writes one
	    /// timestamped line and closes it.
	    /// </summary>
	    private void WriteLog(string nStr)
	    {
            // создаем файл или открываем существующий
		    if (!File.Exists(m_sAppPathLog))
			    m_iLogFile = new StreamWriter(m_sAppPathLog);
		    else
			    m_iLogFile = File.AppendText(m_sAppPathLog);
		
            // добавляем в файл новую строку
            m_iLogFile.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss ") + "   " + nStr);
            m_iLogFile.Close();
		
		    // A blank message still writes a timestamped line to the file, but only a bare line
		    // break is added to the text box.
		    if(nStr.Trim().Length == 0)
                m_txtErrList.AppendText("\r\n");
            else
            {
		        // очищаем TextBox
			    if (m_txtErrList.Lines.Length > 900)
			    {	                    
				    // Clearing before the append keeps the box from growing past about 900 lines;
				    // the file keeps the full history.
				    m_txtErrList.Clear();
			    }
                m_txtErrList.AppendText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss ") + "   " + nStr + "\r\n");
            }

	    }
    }
}
