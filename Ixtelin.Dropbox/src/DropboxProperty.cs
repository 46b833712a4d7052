/*
 * Persists Dropbox login records and per-game start times as XML files under the machine-wide
 * application data folder, and declares plain data structs that the Dropbox client passes around.
 * DropboxProperty keeps a single account record in one file. Save overwrites that record. Get
 * returns it only when the stored account matches, and otherwise rewrites the file as an empty
 * record. ClearSession(account) and isLogin both go through Get. DropboxEvneliaBindTime keeps one
 * file per account holding a list of game names with nullable times, updated by read-modify-write.
 * Errors while reading or writing these files are caught and sent to the error log, so callers get
 * default or empty values instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ixtelin.WPF.Library.Helper;


namespace Ixtelin.Dropbox
{
    /// <summary>
    /// Dropbox相关属性(登录时写入DRopboxt.xml)
    /// </summary>
    public class DropboxProperty
    {
        /// <summary>
        /// Save记录
        /// </summary>
        /// <param name="strAccount"></param>
        /// <param name="strToken"></param>
        /// <param name="strUserid"></param>
        public static void Save(string strAccount, string strToken, string strUserid)
        {
            // A null or empty account writes nothing, so no record is ever stored without an
            // account name.
            if (string.IsNullOrEmpty(strAccount))
            {
                return;
            }

            // Serialization runs inside Try, so a failed write, such as an inaccessible folder, is
            // logged and Save returns normally.
            Try(() =>
            {
                // The record is stamped with the local current time. The file holds one record
                // rather than a list, so saving replaces whatever account was stored before.
                PropertyData propertyData = new
                    PropertyData(System.DateTime.Now, strAccount, strToken, strUserid);

                XmlHelper.Serialize(DropboxTokenPath, propertyData);

            });
        }

        /// <summary>
        /// Lives under CommonApplicationData, so every Windows user on the machine reads and writes
        /// the same file.
        /// </summary>
        private static string DropboxTokenPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Ixtelin\GameBooster2\Dropbox.xml";

        /// <summary>
        /// Property数据
        /// </summary>
        public struct PropertyData
        {
            /// <summary>
            /// Save fills this with DateTime.Now, while the empty records built by Get and
            /// ClearSession use default(DateTime).
            /// </summary>
            public DateTime StartTime;
            public string strAccount;
            public string strAccessToken;
            public string strUserID;

            /// <summary>
            /// 构造函数
            /// </summary>
            public PropertyData(DateTime dt, string strAcc, string strToken, string strUser)
            {
                StartTime = dt;
                strAccount = strAcc;
                strAccessToken = strToken;
                strUserID = strUser;
            }
        }

        /// <summary>
        /// Property数据列表
        /// </summary>
        public struct GroupPropertyData
        {
            /// <summary>
            /// Stays null until init() is called, because a default-constructed struct does not
            /// allocate the list.
            /// </summary>
            public List<PropertyData> listData;

            public void init()
            {
                this.listData = new List<PropertyData>();
            }
        }

        #region 取得对应account的信息
        /// <summary>
        /// 取得对应account的信息
        /// </summary>
        /// <param name="strAccount"></param>
        /// <returns></returns>
        public static PropertyData Get(string strAccount)
        {
            // An empty account returns an empty record without touching the file, unlike the
            // mismatch path below.
            if (string.IsNullOrEmpty(strAccount))
            {
                return new PropertyData(default(DateTime), string.Empty, string.Empty, string.Empty);
            }

            // Starts as the empty record, so a missing or unreadable file (caught and logged by
            // Try) falls through as a mismatch.
            PropertyData propertyData = new PropertyData(default(DateTime), string.Empty, string.Empty, string.Empty);
            Try(() =>
            {
                propertyData = XmlHelper.DeserializeFromFile<PropertyData>(DropboxTokenPath);
            });
            if (propertyData.strAccount == strAccount)
                return propertyData;

            // On a mismatch the stored record is overwritten with an empty one, so asking about a
            // different account discards the previous account's token. The same empty record is
            // returned.
            PropertyData data = new PropertyData(default(DateTime), string.Empty, string.Empty, string.Empty);

            Try(() =>
            {             
                XmlHelper.Serialize(DropboxTokenPath, data);

            });

            return data;
        }
        #endregion

        /// <summary>
        /// 清除缓存文件
        /// </summary>
        public static void ClearSession()
        {
            // Overwrites the file with an empty record rather than deleting it, so later reads
            // still find a parsable file.
            Try(() =>
            {
                PropertyData propertyData = new
                    PropertyData(default(DateTime), string.Empty, string.Empty, string.Empty);

                XmlHelper.Serialize(DropboxTokenPath, propertyData);

            });
        }

        /// <summary>
        /// 登出dropbox时清除缓存文件
        /// </summary>
        /// <param name="strAccount"></param>
        public static void ClearSession(string strAccount)
        {
            // Get already empties the file when the account does not match, so the explicit clear
            // below only matters when the stored record belongs to this account and holds a token.
            PropertyData result = Get(strAccount);
            if (!string.IsNullOrEmpty(result.strAccessToken))
            {
                ClearSession();
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool isLogin(string account)
        {
            // Returns false without reading or changing the file.
            if (string.IsNullOrEmpty(account))
            {
                return false;
            }

            // Goes through Get, so checking login for an account other than the stored one also
            // clears the stored record.
            PropertyData result = Get(account);
            
            // Both token and user ID must be present. A record saved with an empty strUserid
            // counts as logged out even if it has a token.
            if (result.strAccessToken != string.Empty && result.strUserID != string.Empty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 通用TRY方法
        /// </summary>
        /// <param name="callback"></param>
        private static void Try(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                // StackTrace(1) skips Try's own frame, so frame 0 is the method that called Try
                // (Save, Get or ClearSession). This gives log lines such as "DropboxProperty.Get
                // <message>"; the lambda's frame has already unwound by the time this catch runs.
                System.Diagnostics.StackTrace strackTrace = new System.Diagnostics.StackTrace(1);

                // Fallback label used when no calling frame is available.
                string strMethodName = "Try";

                if (strackTrace.FrameCount > 0)
                {
                    System.Reflection.MethodBase mb = strackTrace.GetFrames()[0].GetMethod();
                    strMethodName = mb.Name;
                }

                SafeWriteErrorLog("DropboxProperty." + strMethodName + " " + ex.Message);

            }
        }

        /// <summary>
        /// 安全方式写日志
        /// </summary>
        /// <param name="message">message</param>
        internal static void SafeWriteErrorLog(string message)
        {
            // Failures of the logger itself are swallowed, so logging cannot throw out of Try or
            // out of the catch blocks that call it.
            try
            {
                Ixtelin.WPF.Library.Logging.Log4netLogger.Instance.LogError(message);
            }
            catch { }
        }

    }

    /// <summary>
    /// EVNELIA start后保存GameName+StartTime
    /// </summary>
    public class DropboxEvneliaBindTime
    {
        /// <summary>
        /// Saves the settings.
        /// </summary>
        public static void Save(string account, string gameName, DateTime? time)
        {
            // The account is used as the file name, so an empty one returns before any file work.
            if (string.IsNullOrEmpty(account))
                return;

            try
            {
                // One file per account: for example, account "abc" maps to GameSaves\abc.xml.
                string path = GameSavesPath + account + ".xml";
                if (!Directory.Exists(GameSavesPath))
                    Directory.CreateDirectory(GameSavesPath);
                List<BindTimeData> bindTime = new List<BindTimeData>();
                // A missing or unreadable file is treated as an empty list, so the write below
                // replaces it with only the new entry.
                try
                {
                    bindTime = XmlHelper.DeserializeFromFile<List<BindTimeData>>(path);
                }
                catch { }

                bool bSame = false;

                // Updates the first entry with the same GameName in place. For example,
                // [{A,t1},{B,t2}] saved with ("B",t3) becomes [{A,t1},{B,t3}], while saving
                // ("C",null) appends {C,null}.
                for (int i = 0; i < bindTime.Count(); i++)
                {
                    if (bindTime[i].GameName == gameName)
                    {
                        bSame = true;
                        bindTime[i] = new BindTimeData(gameName, time);
                        break;
                    }
                }

                if (!bSame)
                {
                    bindTime.Add(new BindTimeData(gameName, time));
                }

                // The whole list is written back, overwriting the previous file contents.
                XmlHelper.Serialize(path, bindTime);  
                  
            }
            catch (Exception ex)
            {
                DropboxProperty.SafeWriteErrorLog("DropboxEvneliaBindTime.Save " + ex.Message);
            }
        }

        /// <summary>
        /// The trailing backslash lets the account name be appended directly to form the file path.
        /// </summary>
        private static string GameSavesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Ixtelin\GameBooster2\GameSaves\";

        /// <summary>
        /// BindTime数据结构(保存游戏启动时间)
        /// </summary>
        public struct BindTimeData
        {
            /// <summary>
            /// Nullable, so a game can be stored with no time. Get returns null both for such
            /// entries and for games that are not found.
            /// </summary>
            public DateTime? BindTime;
            public string GameName;

            /// <summary>
            /// 构造函数
            /// </summary>
            public BindTimeData(string game, DateTime? dt)
            {
                BindTime = dt;
                GameName = game;
            }
        }

        /// <summary>
        /// 按PK分组的记录
        /// </summary>
        public struct GroupBindTimeData
        {
            /// <summary>
            /// Null until init() is called, the same as GroupPropertyData.
            /// </summary>
            public List<BindTimeData> listData;


            public void init()
            {
                this.listData = new List<BindTimeData>();
            }
        }


        /// <summary>
        /// 获取BindTime
        /// </summary>
        public static Nullable<DateTime> Get(string account, string gameName)
        {
            // Starts as null and is returned as null when the file is missing, unreadable or has
            // no entry for gameName.
            Nullable<DateTime> time = new Nullable<DateTime>();

            // Unlike Save, there is no empty-account check here; a null or empty account yields a
            // path ending in "\.xml".
            string path = GameSavesPath + account + ".xml";

            List<BindTimeData> bindTime = new List<BindTimeData>();
            try
            {
                bindTime = XmlHelper.DeserializeFromFile<List<BindTimeData>>(path);
            }
            catch
            { 
            
            }

            // Stops at the first match. Save never adds a second entry for a name already in the
            // list.
            for (int i = 0; i < bindTime.Count(); i++)
            {
                if (bindTime[i].GameName == gameName)
                {
                    time = bindTime[i].BindTime;
                    break;
                }
            }      

            return time;
        }
    }

    public struct AccountInfo
    {
        public long DataStores;
        public long UsedSpace;
        public long FreeSpace;
        public long TotalSpace;
        public string Email;

        /// <summary>
        /// Returns a new value each time, with all sizes zero and an empty Email.
        /// </summary>
        public static AccountInfo Empty
        {
            get
            {
                return new AccountInfo(0, 0, 0, "");
            }
        }

        /// <summary>
        /// DataStores is always set to 0 here, and the int sizes are widened into the long fields.
        /// </summary>
        public AccountInfo(int used, int free, int total, string email)
        {
            this.DataStores = 0;
            this.UsedSpace = used;
            this.FreeSpace = free;
            this.TotalSpace = total;
            this.Email = email;
        }
    }

    /// <summary>
    /// 文件或文件夹的元数据(用于获得MetaData方法)
    /// </summary>
    public struct MetaDataInfo
    {
        public string FilePath; // 文件路径
        public bool isDir;      // 是否是文件夹
        public long FileSize;   // 文件大小 

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="filesize"></param>
        /// <param name="isdir"></param>
        public MetaDataInfo(string filepath, long filesize, bool isdir)
        {
            // The constructor takes the size before the isdir flag, the reverse of the field
            // order.
            this.FilePath = filepath;
            this.isDir = isdir;
            this.FileSize = filesize;
        }
    }

    /// <summary>
    /// 线程处理文件夹需要的数据结构
    /// </summary>
    public struct DirectoryThreadParameter
    {
        /// <summary>
        /// 路径为沙盒根路径
        /// </summary>
        public string Root;

        /// <summary>
        /// dropbox目标地址（相对根路径）
        /// </summary>
        public string DropboxDirectory;

        /// <summary>
        /// 本地目标地址（相对根路径）
        /// </summary>
        public string LocalDirectory;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="root">路径为沙盒根路径</param>
        /// <param name="dropboxdirectory">dropbox目标地址（相对根路径）</param>
        /// <param name="localdirectory">本地目标地址（相对根路径）</param>
        public DirectoryThreadParameter(string root, string dropboxdirectory, string localdirectory)
        {
            this.Root = root;
            this.DropboxDirectory = dropboxdirectory;
            this.LocalDirectory = localdirectory;
        }
    }

}
