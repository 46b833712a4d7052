using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Ixtelin.WPF.Library;
using Ixtelin.WPF.Library.Logging;

namespace Ixtelin.Dropbox
{
    /// <summary>
    /// One instance serves one account. The token fields, progress counters, cancel flag and
    /// current request are shared by every operation, so transfers on the same instance are not
    /// meant to run side by side.
    /// </summary>
    public class DropboxClient : IDropboxClient
    {
        #region - 数据类型 -

        /// <summary>
        /// Remembers the server upload_id of a chunked upload so that a later call with isContinue
        /// can resume it. An empty or whitespace UploadID means no session exists yet and the next
        /// chunk starts a new one.
        /// </summary>
        private class ChunkedUploadRecord
        {
            public ChunkedUploadRecord()
            {
            }

            public ChunkedUploadRecord(string uploadID, string filePath)
            {
                this.UploadID = uploadID;
                this.FilePath = filePath;
            }

            /// <summary>
            /// Filled only after the first chunk succeeds, and blanked when the server reports the
            /// id as unknown or expired, or when a call is made without isContinue.
            /// </summary>
            public string UploadID { get; set; }

            /// <summary>
            /// Holds the whole record key built in InnerChunkedUploadFile (root + Dropbox path +
            /// local path), not only the local file path.
            /// </summary>
            public string FilePath { get; set; }
        }

        #endregion

        #region - 属性 -

        /// <summary>
        /// Cookie domain cleared after each sign-in dialog and in ClearSession, so the embedded
        /// browser does not silently reuse an earlier Dropbox login.
        /// </summary>
        private readonly string DropboxCookieName = "dropbox.com";
        //appSettings "Dropbox.WebBase", "Dropbox.ApiBase", "Dropbox.FileApiBase" of the program's config file override the hosts
        private readonly string URL_WebBase       = GetSetting("Dropbox.WebBase", "https://www.dropbox.com/");
        /// <summary>
        /// Endpoints are built by plain concatenation, so each configured base must end with '/'.
        /// For example, the web base followed by "1/oauth2/authorize" forms the authorize endpoint.
        /// </summary>
        private string OAuthorizeURL              { get { return URL_WebBase + API_Vesion + "/oauth2/authorize"; } }
        private string QueryTokenURL              { get { return URL_ApiBase + API_Vesion + "/oauth2/token"; } }
        private string DropboxLoginURL            { get { return URL_WebBase + "login"; } }
        private string DropboxForgotPasswordURL   { get { return URL_WebBase + "forgot"; } }
        
        /// <summary>
        /// Metadata, fileops, account and token calls use this API host. File transfer endpoints
        /// (files, files_put, chunked_upload, commit_chunked_upload) use the content host below.
        /// </summary>
        private readonly string URL_ApiBase       = GetSetting("Dropbox.ApiBase", "https://api.dropbox.com/");
        private readonly string URL_FileApiBase   = GetSetting("Dropbox.FileApiBase", "https://api-content.dropbox.com/");
        /// <summary>
        /// Version segment inserted between the host and the path of every endpoint.
        /// </summary>
        private readonly string API_Vesion        = "1";
        private string URL_GetMetaData            { get { return URL_ApiBase + API_Vesion + "/metadata"; } }
        private string URL_CreateFolder           { get { return URL_ApiBase + API_Vesion + "/fileops/create_folder"; } }
        private string URL_MovePath               { get { return URL_ApiBase + API_Vesion + "/fileops/move"; } }
        private string URL_DeleteFile             { get { return URL_ApiBase + API_Vesion + "/fileops/delete"; } }
        private string URL_AccountInfo            { get { return URL_ApiBase + API_Vesion + "/account/info"; } }
        private string URL_DownloadFile           { get { return URL_FileApiBase + API_Vesion + "/files"; } }
        private string URL_UploadFile             { get { return URL_FileApiBase + API_Vesion + "/files_put"; } }
        private string URL_ChunkedUpload          { get { return URL_FileApiBase + API_Vesion + "/chunked_upload"; } }
        private string URL_CommitChunkedUpload    { get { return URL_FileApiBase + API_Vesion + "/commit_chunked_upload"; } }

        /// <summary>
        /// Key and secret are required by the constructor. The key is sent as client_id in both
        /// sign-in steps, and the secret is sent only in the token exchange.
        /// </summary>
        private string             CustomKey = null;              //custom key
        private string             CustomSecret = null;           //custom secret
        /// <summary>
        /// May be null or empty, in which case GetOAuthUrl leaves redirect_uri out of the authorize
        /// request.
        /// </summary>
        private string             CallbackUrl = null;            //OAuth callback url
        
        /// <summary>
        /// Account is the key for every DropboxProperty lookup. AccessToken and UserID are
        /// in-memory copies, loaded from the store by AuthenticationUri and IsTokenInvalid and
        /// replaced by GetAccessToken.
        /// </summary>
        private string             Account;
        private string             AccessToken;                   //AccessToken
        private string             UserID;                        //UserId

        /// <summary>
        /// Keyed by root + Dropbox path + local path concatenated. An entry is removed only after a
        /// successful commit, so a failed or canceled upload keeps its upload_id for a later resume
        /// on this instance.
        /// </summary>
        private ConcurrentDictionary<string, ChunkedUploadRecord> _chunkedUploadFileRecords = new ConcurrentDictionary<string, ChunkedUploadRecord>();

        /// <summary>
        /// Shared byte counters behind every progress event. Directory operations reset them once
        /// and add per-file deltas. Single-file operations overwrite them with absolute values.
        /// </summary>
        private long        CurSize;                                //用于进度条
        private long        TotalSize;                              //用于进度条

        /// <summary>
        /// Set by CancelAnsyFile, cleared at the start of each public transfer, and polled inside
        /// every read/write loop and in the catch blocks to tell an abort apart from a real
        /// failure.
        /// </summary>
        private bool        _CancleAnsyFile = false;
        /// <summary>
        /// Only the most recently started worker is tracked. A call with isAbortOld aborts it
        /// before starting the next.
        /// </summary>
        private Thread      _asyncThread = null;
        /// <summary>
        /// The request currently sending or receiving data, so that CancelAnsyFile can abort it.
        /// Each transfer method sets it before I/O and clears it on every exit path it handles.
        /// </summary>
        private HttpWebRequest _httpWebRequest = null;

        /// <summary>
        /// Raised on the worker thread that does the transfer, so handlers that touch WPF controls
        /// must marshal to the dispatcher themselves.
        /// </summary>
        public event EventHandler<HttpSendProgressEventArgs> HttpSendProgress;
        /// <summary>
        /// Raised by the background variants with the final result, including login, validation and
        /// cancel outcomes.
        /// </summary>
        public event EventHandler<HttpSendResult> HttpSendComplete;
        /// <summary>
        /// Raised by ClearSession, including the automatic clear after a 401 from account info or
        /// metadata.
        /// </summary>
        public event EventHandler SessionCleared;

        private ViewController vc;

        #endregion

        #region - 常用接口 -
        /// <summary>
        /// Account, key and secret must be non-empty or ArgumentNullException is thrown. The
        /// callback is optional. No network or storage access happens here.
        /// </summary>
        public DropboxClient(string account,string customkey,string customsecret,string callback)
        {
            if (String.IsNullOrEmpty(account))
            {
                throw new ArgumentNullException("account can not be null or empty.");
            }
            if (String.IsNullOrEmpty(customkey))
            {
                throw new ArgumentNullException("customkey can not be null or empty.");
            }
            if (String.IsNullOrEmpty(customsecret))
            {
                throw new ArgumentNullException("customsecret can not be null or empty.");
            }

            Account     = account;
            CustomKey   = customkey;
            CustomSecret= customsecret;
            CallbackUrl = callback;
        }

        /// <summary>
        /// Returns Success at once when the store already holds a token and uid for Account.
        /// Otherwise it opens a modal sign-in dialog and blocks until the dialog closes, then
        /// returns whatever the browser handlers left in result.
        /// </summary>
        public HttpSendResult AuthenticationUri()
        {
            string methodInfo = GetMethodInfo();
            SafeWriteInfoLog(methodInfo, "start");

            try
            {
                // Starts as Canceled, so closing the dialog before any error= or code= redirect
                // reports a cancel rather than a failure.
                HttpSendResult result = GetCanceledResult();

                if (string.IsNullOrEmpty(this.Account))
                {
                    SafeWriteErrorLog(methodInfo, "Account是空字符串");
                    return GetFailedResult(HttpSendErrorCode.None, null, "Account是空字符串");
                }

                // Both stored fields must differ from the empty string before the sign-in dialog
                // is skipped.
                DropboxProperty.PropertyData dropboxData = DropboxProperty.Get(this.Account);
                if (dropboxData.strAccessToken != string.Empty && dropboxData.strUserID != string.Empty)
                {
                    this.AccessToken = dropboxData.strAccessToken;
                    this.UserID = dropboxData.strUserID;
                    SafeWriteInfoLog(methodInfo, "success");

                    return HttpSendResult.Success;
                }

                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    // The authorize URL asks for response_type=code, so the redirect carries a
                    // code that GetAccessToken exchanges.
                    Uri oauthurl = GetOAuthUrl();

                    //启动一个窗口
                    vc = new ViewController();
                    //将跳转到浏览器页面更改为跳转到新的WinForm上的WebBrowser控件上
                    vc.OAuthWebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler((s, e) =>
                    {
                         //OAuth 错误
                         if (e.Url.Query.Contains("error="))
                         {
                             // The whole redirect query, for example "?error=access_denied",
                             // becomes the failure description.
                             result = GetFailedResult(HttpSendErrorCode.HttpError, null, e.Url.Query);
                             SafeWriteInfoLog(methodInfo, string.Format("error {0}", e.Url.Query));
                             vc.OAuthWindow.Close();
                         }
                         else if (e.Url.Query.Contains("code="))
                         {
                             // Everything after the first "code=" is kept. For example, a query of
                             // "?code=abc" gives "abc".
                             string strTokenString = e.Url.Query;
                             int indexOf = strTokenString.IndexOf("code=");
                             if (indexOf >= 0)
                             {
                                 strTokenString = strTokenString.Substring(indexOf + 5);
                             }

                             // The token exchange is a blocking HTTP call made inside the
                             // Navigated handler, so the dialog stays unresponsive until it
                             // returns. The dialog closes only afterwards.
                             result = this.GetAccessToken(strTokenString);
                             SafeWriteInfoLog(methodInfo, string.Format("get token result:{0} {1}", result.HttpStatusCode, result.strDescription));
                             vc.OAuthWindow.Close();
                         }
                    });
                    // After each page load the document's Unload event is hooked. If the browser
                    // no longer has a document when it fires, the dialog is closed so the modal
                    // call does not wait forever.
                    vc.OAuthWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler((sk, ek) =>
                    {
                        vc.OAuthWebBrowser.Document.Window.Unload += new System.Windows.Forms.HtmlElementEventHandler((s, e) =>
                        {
                            if (vc.OAuthWebBrowser.Document == null)
                            {
                                vc.OAuthWindow.Close();
                            }
                        });
                    });
                    // Navigation starts before ShowDialog. Navigated handlers run on this UI
                    // thread while the modal loop is pumping.
                    vc.OAuthWebBrowser.Navigate(oauthurl);
                    vc.OAuthWindow.ShowDialog();

                    // Runs once the dialog has closed. The browser is disposed and dropbox.com
                    // cookies are cleared, so the next sign-in starts without a browser session.
                    vc.OAuthWebBrowser.Dispose();
                    vc = null;
                    IECookie.ClearCookies(DropboxCookieName);
                }));

                // Success here means the token and uid were already saved to the store by
                // GetAccessToken.
                SafeWriteInfoLog(methodInfo, "end");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, for example from the dispatcher or the dialog, is returned as a
                // failed result instead of being thrown.
                SafeWriteErrorLog(methodInfo, string.Format("end by exception:{0}", ex));
                return GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString());
            }
        }

        /// <summary>
        /// Same two gates as the other public calls. IsLogin checks the store and gives
        /// UnAuthorize. IsTokenInvalid also copies the stored credentials into the fields and gives
        /// UnInitialiseAccessToken.
        /// </summary>
        public HttpSendResult<AccountInfo> GetAccountInfo()
        {
            if (!this.IsLogin(this.Account))
            {
                return new HttpSendResult<AccountInfo>(GetUnauthorizedResult());
            }
            if (this.IsTokenInvalid())
            {
                return new HttpSendResult<AccountInfo>(GetTokenUnInitialiseResult(), AccountInfo.Empty);
            }
            return this.DBGetAccountInfo();
        }

        /// <summary>
        /// Despite the name this is asynchronous. It runs on a dedicated worker without aborting an
        /// existing one, and an exception becomes a failed result carrying AccountInfo.Empty.
        /// </summary>
        public async Task<HttpSendResult<AccountInfo>> GetAccountInfoSync()
        {
            return await CatchRunAsyncTask(() => GetAccountInfo(), ex => new HttpSendResult<AccountInfo>(GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()), AccountInfo.Empty));
        }

        /// <summary>
        /// A folder path yields its non-deleted children, and a file path yields a one-item list.
        /// Errors come back in the result.
        /// </summary>
        public HttpSendResult<IEnumerable<MetaDataInfo>> GetMetaData(string root, string path)
        {
            if (!this.IsLogin(this.Account))
            {
                return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetUnauthorizedResult());
            }
            if (this.IsTokenInvalid())
            {
                return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetTokenUnInitialiseResult(), null);
            }

            return this.DBGetMetaData(root, path);
        }

        /// <summary>
        /// Runs on a worker thread. An exception becomes a failed result with null data.
        /// </summary>
        public async Task<HttpSendResult<IEnumerable<MetaDataInfo>>> GetMetaDataSync(string root, string path)
        {
            return await CatchRunAsyncTask(() => GetMetaData(root, path), ex => new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()), null));
        }

        //create folder
        public HttpSendResult CreateFolder(string root, string folder)
        {
            // Login and token gates run before the request. The path is escaped by DBCreateFolder,
            // the root is not.
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetTokenUnInitialiseResult();
            }
            
            return this.DBCreateFolder(root, folder);
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public async Task<HttpSendResult> CreateFolderSync(string root, string folder)
        {
            // Runs on a worker thread without aborting any running worker.
            return await CatchRunAsyncTask(() => CreateFolder(root, folder), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()));
        }

        /// <summary>
        /// Deletes a file or a whole folder at root/path after the usual login and token gates.
        /// </summary>
        public HttpSendResult DeletePath(string root, string path)
        {
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetTokenUnInitialiseResult();
            }
            
            return this.DBDeletePath(root, path);
        }

        /// <summary>
        /// Exceptions thrown on the worker are returned as failed results with the exception text.
        /// </summary>
        public async Task<HttpSendResult> DeletePathSync(string root, string path)
        {
            return await CatchRunAsyncTask(() => DeletePath(root, path), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()));
        }

        //MovePath
        public HttpSendResult MovePath(string root, string frompath, string topath)
        {
            // Unlike the other fileops, this method issues its request directly instead of going
            // through a DB* helper.
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetTokenUnInitialiseResult();
            }

            try
            {
                // The root goes into the query as is. Both paths are escaped, so "a b" becomes
                // "a%20b".
                string querystring = "root=" + root;
                querystring = querystring + "&from_path=" + Uri.EscapeDataString(frompath);
                querystring = querystring + "&to_path=" + Uri.EscapeDataString(topath);
                querystring = querystring + "&access_token=" + this.AccessToken;

                // Assigning Query replaces any query already on the endpoint string.
                UriBuilder Query = new UriBuilder(URL_MovePath) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "POST";
                // GetResponse throws WebException for 4xx/5xx statuses. The outer catch then
                // copies the status code into the result through GetFailedResult.
                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();
                httpResp.Close();

                try
                {
                    // The body is parsed only to confirm that it is JSON. No field is checked.
                    JObject ob = JObject.Parse(respont);
                    return HttpSendResult.Success;
                }
                catch (Exception ex)
                {
                    return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                }

            }
            catch (Exception ex)
            {
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        public async Task<HttpSendResult> MovePathSync(string root, string frompath, string topath)
        {
            return await CatchRunAsyncTask(() => MovePath(root, frompath, topath), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()));
        }

        //下载嘛，也要麻烦点了
        public HttpSendResult DownLoadFile(string root, string filepath, string savefolder)
        {
            // Runs on the caller's thread. Progress events are raised from here, and
            // HttpSendComplete is not raised.
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetFailedResult(HttpSendErrorCode.UnInitialiseAccessToken, null, "access token is null");
            }

            // All three arguments are required, and the failure code is FileIllegal.
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(filepath) || string.IsNullOrEmpty(savefolder))
            {
                return GetFailedResult(HttpSendErrorCode.FileIllegal, null, "root或filePath或savefolder为空");
            }

            // Reset so that a cancel left over from an earlier operation does not stop this
            // download at its first loop check.
            _CancleAnsyFile = false;
            HttpSendResult ret = this.DBDownLoadFile(root, filepath, savefolder);
            return ret;
        }

        public async Task DownLoadFileSync(string root, string filepath, string savefolder)
        {
            // isAbortOld is true, so starting a download aborts any worker still running on this
            // client. That worker then ends with a Canceled result.
            HttpSendResult result = await CatchRunAsyncTask(() => DownLoadFile(root, filepath, savefolder), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()), true);

            // Raised for every outcome, after the worker's result is in.
            OnHttpSendComplete(result);
        }


        //上传文件
        public HttpSendResult UploadFile(string root, string filepath, string uploadfile)
        {
            // Synchronous single-request upload of one local file to root/filepath.
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetFailedResult(HttpSendErrorCode.UnInitialiseAccessToken, null, "access token is null");
            }

            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(filepath) || string.IsNullOrEmpty(uploadfile))
            {
                return GetFailedResult(HttpSendErrorCode.FileIllegal, null, "root或filePath或savefolder为空");
            }

            // Opened only to read the length for progress. A missing local file throws here
            // instead of being returned as a result, and the background variant turns that throw
            // into a failed result.
            using (FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read))
            {
                this.CurSize = 0;
                this.TotalSize = fileStream.Length;
            }

            // Cleared just before the upload so that only a cancel issued during this call stops
            // it.
            _CancleAnsyFile = false;
            HttpSendResult ret = this.DBUploadDirectoryFile(root, filepath, uploadfile);
            return ret;
        }

        /// <summary>
        /// Aborts any running worker, then raises HttpSendComplete with the result, including
        /// exception results.
        /// </summary>
        public async Task UploadFileSync(string root, string filepath, string uploadfile)
        {
            HttpSendResult result = await CatchRunAsyncTask(() => UploadFile(root, filepath, uploadfile), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()), true);

            OnHttpSendComplete(result);
        }

        /// <summary>
        /// isContinue true resumes the upload_id remembered for the same root, path and local file.
        /// isContinue false always starts a new server session.
        /// </summary>
        public HttpSendResult ChunkedUploadFile(string root, string filepath, string uploadfile, bool isContinue)
        {
            if (!this.IsLogin(this.Account))
            {
                return GetUnauthorizedResult();
            }

            if (this.IsTokenInvalid())
            {
                return GetFailedResult(HttpSendErrorCode.UnInitialiseAccessToken, null, "access token is null");
            }

            // The error text mentions savefolder, but here it covers uploadfile.
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(filepath) || string.IsNullOrEmpty(uploadfile))
            {
                return GetFailedResult(HttpSendErrorCode.FileIllegal, null, "root或filePath或savefolder为空");
            }

            // Cleared so that only a cancel issued during this upload stops it.
            _CancleAnsyFile = false;

            HttpSendResult ret = this.DBChunkedUploadFile(root, filepath, uploadfile, isContinue);
            return ret;
        }

        public async Task ChunkedUploadFileAsync(string root, string filepath, string uploadfile, bool isContinue)
        {
            // Aborts any earlier worker. HttpSendComplete follows with the result.
            HttpSendResult result = await CatchRunAsyncTask(() => ChunkedUploadFile(root, filepath, uploadfile, isContinue), ex => GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()), true);

            OnHttpSendComplete(result);
        }

        //按照目录结构下载
        public void DownLoadDirecrorySync(string root, string dropboxDirectory, string localDirectory)
        {
            // Returns at once. The outcome arrives only through HttpSendComplete. Gate failures
            // are raised synchronously on the caller's thread before returning.
            if (!IsLogin(Account))
            {
                OnHttpSendComplete(GetUnauthorizedResult());
                return;
            }

            if (IsTokenInvalid())
            {
                OnHttpSendComplete(GetTokenUnInitialiseResult());
                return;
            }
            
            this._CancleAnsyFile = false;

            // DBDownLoadDirectory raises HttpSendComplete itself. The wrapper raises it only when
            // an exception escapes the worker.
            CatchRunAndAutoCompleteAsyncTask(() => this.DBDownLoadDirectory(new DirectoryThreadParameter(root, dropboxDirectory, localDirectory)), true);
        }

        /// <summary>
        /// Same shape as the download variant. The outcome is reported by DBUploadDirectory through
        /// HttpSendComplete.
        /// </summary>
        public void UpLoadDirecrorySync(string root, string dropboxDirectory, string localDirectory)
        {
            if (!this.IsLogin(this.Account))
            {
                this.OnHttpSendComplete(GetUnauthorizedResult());
                return;
            }

            if (this.IsTokenInvalid())
            {
                this.OnHttpSendComplete(GetTokenUnInitialiseResult());
                return;
            }
            
            this._CancleAnsyFile = false;
            this.CatchRunAndAutoCompleteAsyncTask(() => this.DBUploadDirectory(new DirectoryThreadParameter(root, dropboxDirectory, localDirectory)), true);
        }

        /// <summary>
        /// isContinue is passed down so that leftover temp folders and upload ids are kept and
        /// reused.
        /// </summary>
        public void ChunkedUpLoadDirecroryAsync(string root, string dropboxDirectory, string localDirectory, bool isContinue)
        {
            if (!this.IsLogin(this.Account))
            {
                this.OnHttpSendComplete(GetUnauthorizedResult());
                return;
            }

            if (this.IsTokenInvalid())
            {
                this.OnHttpSendComplete(GetTokenUnInitialiseResult());
                return;
            }
            
            this._CancleAnsyFile = false;
            this.CatchRunAndAutoCompleteAsyncTask(() => DBChunkedUploadDirectory(new DirectoryThreadParameter(root, dropboxDirectory, localDirectory), isContinue), true);
        }

        #region - 子线程操作 -
        /// <summary>
        /// 停止异步操作
        /// </summary>
        public void CancelAnsyFile()
        {
            // The flag is set first so that loops and catch blocks see it. The aborted request
            // then makes the blocked write or read throw, and the catch reports Canceled. The
            // worker thread itself is not aborted here.
            _CancleAnsyFile = true;

            // Copied to a local because the worker may clear the field at the same moment.
            HttpWebRequest request = _httpWebRequest;
            if (request != null)
            {
                request.Abort();
                _httpWebRequest = null;
            }
        }
        #endregion

        #region - 数据设置、获取 -

        //判断是否登陆，即是判断本地有没有access token
        public bool IsLogin(string account)
        {
            // Purely local. No request is made, so a token the server has revoked still counts as
            // logged in until a 401 triggers ClearSession.
            if (string.IsNullOrEmpty(account))
            {
                return false;
            }

            // Both the stored token and the stored uid must be non-empty.
            DropboxProperty.PropertyData dropboxData = DropboxProperty.Get(account);
            if (dropboxData.strAccessToken != string.Empty && dropboxData.strUserID != string.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears browser cookies and the stored session, then notifies subscribers. The in-memory
        /// token fields are left as they are, but IsLogin reads the store, so later calls report
        /// UnAuthorize.
        /// </summary>
        public void ClearSession()
        {
            IECookie.ClearCookies(DropboxCookieName);
            DropboxProperty.ClearSession();

            if (this.SessionCleared != null)
            {
                this.SessionCleared(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Drops every subscriber of the progress and completion events. SessionCleared subscribers
        /// stay.
        /// </summary>
        public void ResetEvent()
        {
            this.HttpSendComplete = null;
            this.HttpSendProgress = null;
        }

        #endregion

        #endregion -

        #region - 流程控制 -

        //获取授权页的url
        private Uri GetOAuthUrl()
        {
            // For key "k" and no callback the query is "response_type=code&client_id=k". With a
            // callback, an escaped redirect_uri is inserted before client_id.
            string querystring = "response_type=code";
            if (!string.IsNullOrEmpty(this.CallbackUrl))
            {
                querystring = querystring + "&redirect_uri=" + Uri.EscapeDataString(this.CallbackUrl);
            }
            querystring = querystring + "&client_id=" + this.CustomKey;

            UriBuilder OAuthorize = new UriBuilder(this.OAuthorizeURL) { Query = querystring };
            return OAuthorize.Uri;
        }

        //根据上面获得的key，和我事先配置的secret去换取一个最终url
        private HttpSendResult GetAccessToken(string strOAuthToken)
        {
            // Exchanges the authorization code for a bearer token and uid, then persists both for
            // Account through DropboxProperty.Save. A field missing from the response leaves the
            // earlier in-memory value in place.
            string methodInfo = GetMethodInfo();
            SafeWriteInfoLog(methodInfo, "start");

            try
            {
                // All parameters go in the query string of a POST. The code, key and secret are
                // not escaped.
                string querystring = "code=" + strOAuthToken;
                // OAuth 2 requires the redirect_uri here to match the one sent in the authorize
                // request when one was sent there.
                querystring = querystring + "&redirect_uri=" + this.CallbackUrl;
                querystring = querystring + "&client_id=" + this.CustomKey;
                querystring = querystring + "&client_secret=" + this.CustomSecret;
                querystring += "&grant_type=authorization_code";

                UriBuilder Query = new UriBuilder(this.QueryTokenURL) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "POST";
                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();

                try
                {
                    JObject ob = JObject.Parse(respont);
                    string strToken = (string)ob["access_token"];
                    if (!string.IsNullOrEmpty(strToken))
                    {
                        this.AccessToken = strToken;
                    }
                    string uid = (string)ob["uid"];
                    if (!string.IsNullOrEmpty(uid))
                    {
                        this.UserID = uid;
                    }
                    // Saving makes IsLogin true for this account on later calls and in other
                    // instances that read the same store.
                    DropboxProperty.Save(this.Account, this.AccessToken, this.UserID);

                    SafeWriteInfoLog(methodInfo, "end success");
                    return HttpSendResult.Success;
                }
                catch (Exception ex)
                {
                    SafeWriteErrorLog(methodInfo, string.Format("end by exception:{0}", ex));
                    return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                }
            }
            catch (Exception ex)
            {
                SafeWriteErrorLog(methodInfo, string.Format("end by exception:{0}", ex));
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        #endregion 流程控制 -

        #region - 事件处理 -
        //生成一个nonce
        private string GenerateOAuthNonce()
        {
            // Base64 of the decimal digits of the current local tick count, so two calls within
            // the same tick give the same value.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
        }

        //生成一个时间戳
        private string GenerateTimestamp()
        {
            // Seconds since the Unix epoch as a double, so the text can carry a fraction and uses
            // the current culture's decimal separator.
            return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds.ToString();
        }

        protected void OnHttpSendProgress(HttpSendProgressEventArgs args)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // cause a NullReferenceException.
            var handler = HttpSendProgress;
            if (handler != null)
                handler(this, args);
        }

        protected void OnHttpSendComplete(HttpSendResult args)
        {
            var handler = HttpSendComplete;
            if (handler != null)
                handler(this, args);
        }
        #endregion - 被事件监听的操作方法 -

        #region 根据业务逻辑组合的行为方法
        /// <summary>
        /// 判断是否token失效
        /// </summary>
        /// <returns></returns>
        private bool IsTokenInvalid()
        {
            // Has a side effect: stored credentials overwrite the in-memory ones whenever both are
            // present. Returns true only when a field is still empty afterwards.
            try
            {
                // Any exception from the store is swallowed, and the method then reports the token
                // as valid.
                DropboxProperty.PropertyData dropboxData = DropboxProperty.Get(this.Account);
                if (dropboxData.strAccessToken != string.Empty && dropboxData.strUserID != string.Empty)
                {
                    this.AccessToken = dropboxData.strAccessToken;
                    this.UserID = dropboxData.strUserID;
                }

                if (string.IsNullOrEmpty(this.AccessToken) || string.IsNullOrEmpty(this.UserID))
                {
                    return true;
                }
            }
            catch
            { }

            return false;
        }

        //获取dropbox里的空间等基本信息
        private HttpSendResult<AccountInfo> DBGetAccountInfo()
        {
            // GET on account/info with the token in the query string. Quota numbers come from the
            // quota_info object.
            try
            {
                string querystring = "access_token=" + this.AccessToken;
                UriBuilder Query = new UriBuilder(this.URL_AccountInfo) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "GET";

                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();
                httpResp.Close();

                try
                {
                    JObject ob = JObject.Parse(respont);
                    // Email is never read from the response, so it stays empty. Callers that test
                    // for empty Email rely on TotalSpace.
                    AccountInfo retinfo = new AccountInfo(0, 0, 0, string.Empty);
                    retinfo.UsedSpace = (long)ob["quota_info"][@"normal"];
                    retinfo.DataStores = (long)ob["quota_info"][@"datastores"];
                    retinfo.TotalSpace = (long)ob["quota_info"][@"quota"];
                    var sharedSpace = (long)ob["quota_info"][@"shared"];
                    // For example, quota 100, normal 30, datastores 5 and shared 10 give FreeSpace
                    // 55.
                    retinfo.FreeSpace = retinfo.TotalSpace - retinfo.UsedSpace - retinfo.DataStores-sharedSpace;

                    return new HttpSendResult<AccountInfo>(retinfo);
                }
                catch (Exception ex)
                {
                    return new HttpSendResult<AccountInfo>(GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                // A 401 clears the session, so IsLogin turns false, and AccessTokenTimeOut is
                // reported. Other failures are HttpError with the status copied by
                // GetFailedResult.
                HttpWebResponse httpResp = null;
                if (ex is System.Net.WebException)
                {
                    httpResp = (ex as System.Net.WebException).Response as HttpWebResponse;
                }
                if (httpResp != null && httpResp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    this.ClearSession();
                    return new HttpSendResult<AccountInfo>(GetFailedResult(HttpSendErrorCode.AccessTokenTimeOut, ex, ex.ToString()));
                }

                return new HttpSendResult<AccountInfo>(GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString()));
            }
        }

        //获取文件列表，
        private HttpSendResult<IEnumerable<MetaDataInfo>> DBGetMetaData(string root, string path)
        {
            // POST on metadata with an escaped path. The JSON is either a folder with a contents
            // array or a single file entry.
            try
            {
                string querystring = "root=" + root;
                querystring = querystring + "&path=" + Uri.EscapeDataString(path);
                querystring = querystring + "&access_token=" + this.AccessToken;

                UriBuilder Query = new UriBuilder(this.URL_GetMetaData) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "POST";
                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();
                httpResp.Close();

                try
                {
                    List<MetaDataInfo> resultList = new List<MetaDataInfo>();
                    JObject ob = JObject.Parse(respont);
                    // A missing is_dir key makes the cast throw, which is reported as
                    // AnalyzeResultError.
                    bool blIsDir = (bool)ob["is_dir"];

                    if (blIsDir)
                    {
                        // Only the direct children are listed, so callers recurse themselves for
                        // subfolders.
                        var Results = ob["contents"].Children();
                        foreach (var result in Results)
                        {
                            var oCon = (JObject)result;
                            bool deleted = false;
                            // When is_deleted is absent the cast throws, and the empty catch keeps
                            // deleted false.
                            try
                            {
                                deleted = ((bool)oCon["is_deleted"]);
                            }
                            catch { }
                            if (deleted)
                            {
                                continue;
                            }


                            MetaDataInfo ret = new MetaDataInfo();
                            // Only type, path and size are copied from each entry.
                            ret.isDir = (bool)oCon["is_dir"];
                            ret.FilePath = (string)oCon["path"];
                            ret.FileSize = (long)oCon["bytes"];
                            resultList.Add(ret);
                        }
                    }
                    else
                    {
                        // For a single file, a deleted entry leaves the list empty, which becomes
                        // a failure below.
                        bool isDeleted = false;
                        try
                        {
                            isDeleted = ((bool)ob["is_deleted"]);
                        }
                        catch { }
                        if (!isDeleted)
                        {
                            MetaDataInfo ret = new MetaDataInfo();
                            ret.isDir = (bool)ob["is_dir"];
                            ret.FilePath = (string)ob["path"];
                            ret.FileSize = (long)ob["bytes"];
                            resultList.Add(ret);
                        }
                    }
                    
                    // An empty folder still succeeds with an empty list. Only a deleted single
                    // file gives "Not get meta info".
                    if (resultList.Count > 0 || blIsDir)
                    {
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(resultList.AsEnumerable<MetaDataInfo>());
                    }
                    else
                    {
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.AnalyzeResultError, null, "Not get meta info"));
                    }

                }
                catch (Exception ex)
                {
                    return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                // The status mapping matters to callers. 404 becomes MetadataNotFound, which the
                // resumable directory upload treats as a folder that does not exist yet, and 401
                // clears the session.
                HttpWebResponse httpResp = null;
                if (ex is System.Net.WebException)
                {
                    httpResp = (ex as System.Net.WebException).Response as HttpWebResponse;
                }
                if (httpResp != null)
                {
                    if (httpResp.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.MetadataNotFound, ex, "Metadata path not found in dropbox."));
                    }
                    else if (httpResp.StatusCode == System.Net.HttpStatusCode.NotModified)
                    {
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.HttpError, ex, "The folder contents have not changed (relies on hash parameter)."));
                    }
                    else if (httpResp.StatusCode == System.Net.HttpStatusCode.NotAcceptable)
                    {
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.HttpError, ex, "There are too many file entries to return."));
                    }
                    else if (httpResp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        this.ClearSession();
                        return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.AccessTokenTimeOut, ex, "token time out"));
                    }
                }
                
                return new HttpSendResult<IEnumerable<MetaDataInfo>>(GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString()));
            }
        }

        //创建目录
        private HttpSendResult DBCreateFolder(string root, string folder)
        {
            // Success means only that the response parsed as JSON. Errors such as an existing
            // folder come back as HttpError with the status copied.
            try
            {
                string querystring = "root=" + root;
                querystring = querystring + "&path=" + Uri.EscapeDataString(folder);
                querystring = querystring + "&access_token=" + this.AccessToken;

                UriBuilder Query = new UriBuilder(this.URL_CreateFolder) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "POST";
                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();
                httpResp.Close();

                try
                {
                    JObject ob = JObject.Parse(respont);

                    return HttpSendResult.Success;
                }
                catch (Exception ex)
                {
                    return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                }

            }
            catch (Exception ex)
            {
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        //删除文件or文件夹
        private HttpSendResult DBDeletePath(string root, string path)
        {
            // Callers that clean up temp folders ignore this result, so a 404 for a missing path
            // does no harm there.
            try
            {
                string querystring = "root=" + root;
                querystring = querystring + "&path=" + Uri.EscapeDataString(path);
                querystring = querystring + "&access_token=" + this.AccessToken;

                UriBuilder Query = new UriBuilder(this.URL_DeleteFile) { Query = querystring };
                WebRequest request = WebRequest.Create(Query.Uri);
                request.Method = "POST";
                HttpWebResponse httpResp = (HttpWebResponse)request.GetResponse();
                Stream stream = httpResp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string respont = sr.ReadToEnd();
                stream.Close();
                sr.Close();
                httpResp.Close();

                try
                {
                    JObject ob = JObject.Parse(respont);

                    return HttpSendResult.Success;
                }
                catch (Exception ex)
                {
                    return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                }

            }
            catch (Exception ex)
            {
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        //按目录上传
        private void DBUploadDirectory(object param)
        {
            // Order: validate, measure the local tree, check free space, clear any old temp
            // folder, upload into the temp folder, then swap it in. Every outcome goes out through
            // HttpSendComplete rather than a return value.
            DirectoryThreadParameter parameter = (DirectoryThreadParameter)param;

            if (string.IsNullOrEmpty(parameter.Root) || string.IsNullOrEmpty(parameter.LocalDirectory) || string.IsNullOrEmpty(parameter.DropboxDirectory))
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.FileIllegal, null, "Root或LocalDirectory或DropboxDirectory为空"));
                return;
            }

            // Both counters start at zero for this directory, and per-file progress adds into
            // them.
            this.TotalSize = 0;
            this.CurSize = 0;

            //先计算下全部的大小
            try
            {
                // Sums every file under LocalDirectory recursively. A missing or unreadable folder
                // throws and ends the run with code None.
                this.TotalSize = GetDirectorySize(parameter.LocalDirectory);
            }
            catch (Exception ex)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()));
                return;
            }

            // Calls the private method directly, so no second login check is made. A 401 here has
            // already cleared the session.
            HttpSendResult<AccountInfo> retaccount = this.DBGetAccountInfo();
            if (retaccount.status != ResultType.Succeed)
            {
                this.OnHttpSendComplete(retaccount);
                return;
            }

            AccountInfo actinfo = retaccount.Data;
            // Zero TotalSpace together with empty Email counts as "no account info". Since Email
            // is never filled, any zero quota ends here.
            if (actinfo.TotalSpace == 0 && actinfo.Email == string.Empty)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.GetAccountInfoError, null, "获取帐号信息失败"));
                return;
            }
            // For example, 55 bytes free and a 60-byte local tree gives SpaceNotEnough. Space that
            // the replaced target folder would free up is not taken into account.
            if (actinfo.FreeSpace < this.TotalSize)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.SpaceNotEnough, null, "dropbox空间不够"));
                return;
            }		

            // "/Saves" becomes "/Saves_temp". The old temp folder is deleted first, and a failure
            // to delete it, for example because it does not exist, is ignored.
            string strTempDirectory = parameter.DropboxDirectory + "_temp";
            this.DBDeletePath(parameter.Root, strTempDirectory);

            // A trailing "/" is added because the tree walk appends names directly.
            HttpSendResult result = this.DBUploadDirectoryTree(parameter.Root, strTempDirectory + "/", parameter.LocalDirectory);

            if (result.nErrorCode == HttpSendErrorCode.Success)
            {
                // The target is deleted and the temp folder renamed onto it. The delete result is
                // ignored and the move result becomes the final outcome.
                this.DeletePath(parameter.Root, parameter.DropboxDirectory);
                HttpSendResult moveResult = this.MovePath(parameter.Root, strTempDirectory, parameter.DropboxDirectory);

                this.OnHttpSendComplete(moveResult);
            }
            else
            {
                // The partial temp upload is removed, so the next attempt starts from nothing.
                this.DeletePath(parameter.Root, strTempDirectory);
                this.OnHttpSendComplete(result);
            }
        }

        /// <summary>
        /// Same flow as DBUploadDirectory, except that with isContinue the temp folder survives
        /// both the start and a failure. A later call can then skip files already uploaded and
        /// resume chunked sessions.
        /// </summary>
        private void DBChunkedUploadDirectory(object param, bool isContinue)
        {
            DirectoryThreadParameter parameter = (DirectoryThreadParameter)param;

            if (string.IsNullOrEmpty(parameter.Root) || string.IsNullOrEmpty(parameter.LocalDirectory) || string.IsNullOrEmpty(parameter.DropboxDirectory))
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.FileIllegal, null, "Root或LocalDirectory或DropboxDirectory为空"));
                return;
            }

            this.TotalSize = 0;
            this.CurSize = 0;

            //先计算下全部的大小
            try
            {
                this.TotalSize = GetDirectorySize(parameter.LocalDirectory);
            }
            catch (Exception ex)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString()));
                return;
            }

            HttpSendResult<AccountInfo> retaccount = this.DBGetAccountInfo();
            if (retaccount.status != ResultType.Succeed)
            {
                this.OnHttpSendComplete(retaccount);
                return;
            }

            AccountInfo actinfo = retaccount.Data;
            if (actinfo.TotalSpace == 0 && actinfo.Email == string.Empty)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.GetAccountInfoError, null, "获取帐号信息失败"));
                return;
            }
            if (actinfo.FreeSpace < this.TotalSize)
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.SpaceNotEnough, null, "dropbox空间不够"));
                return;
            }

            // The temp name is derived in the same way as in the plain upload, so a resume finds
            // the folder left by the previous attempt.
            string strTempDirectory = parameter.DropboxDirectory + "_temp";
            if (!isContinue)
            {
                this.DBDeletePath(parameter.Root, strTempDirectory);
            }

            // Files over 4 MiB go through chunked sessions, and smaller files are sent in a single
            // request with retries.
            HttpSendResult result = this.DBChunkedUploadDirectoryTree(parameter.Root, strTempDirectory + "/", parameter.LocalDirectory, isContinue);

            if (result.nErrorCode == HttpSendErrorCode.Success)
            {
                this.DeletePath(parameter.Root, parameter.DropboxDirectory);
                HttpSendResult moveResult = this.MovePath(parameter.Root, strTempDirectory, parameter.DropboxDirectory);

                OnHttpSendComplete(moveResult);
            }
            else
            {
                // A resumable run keeps the temp folder on failure. A fresh run removes it.
                if (!isContinue)
                {
                    this.DBDeletePath(parameter.Root, strTempDirectory);
                }
                this.OnHttpSendComplete(result);
            }
        }

        //递归文件夹上传
        //dropboxbase以"/"结尾
        private HttpSendResult DBUploadDirectoryTree(string root, string dropboxbase, string curdirectory)
        {
            //先扫描本地文件
            DirectoryInfo di = new DirectoryInfo(curdirectory);

            // Depth-first: files in the current folder are uploaded before any subfolder, and the
            // first failure stops the walk. "/Saves_temp/" + "a.dat" forms each target path.
            FileInfo[] Files = di.GetFiles();
            foreach (FileInfo theFile in Files)
            {
                HttpSendResult ret = this.DBUploadDirectoryFile(root, dropboxbase + theFile.Name, theFile.FullName);
                if (ret.nErrorCode != HttpSendErrorCode.Success)
                {
                    return ret;
                }
            }

            //先递归到最后层
            DirectoryInfo[] Dirs = di.GetDirectories();
            // Each subfolder gets its own "/"-terminated Dropbox base for the recursion.
            foreach (DirectoryInfo theDir in Dirs)
            {
                HttpSendResult ret = this.DBUploadDirectoryTree(root, dropboxbase + theDir.Name + "/", theDir.FullName);
                if (ret.nErrorCode != HttpSendErrorCode.Success)
                {
                    return ret;
                }
            }

            return HttpSendResult.Success;
        }

        /// <summary>
        /// One folder level of the resumable directory upload. With isContinue, local files whose
        /// names already exist remotely in this folder are skipped.
        /// </summary>
        private HttpSendResult DBChunkedUploadDirectoryTree(string root, string dropboxbase, string curdirectory, bool isContinue)
        {
            string methodInfo = GetMethodInfo(root, dropboxbase, curdirectory, isContinue);
            SafeWriteInfoLog(methodInfo, "start");

            // When resuming, the remote folder listing decides which local files to skip.
            IEnumerable<string> exclueFileNames = null;
            if (isContinue)
            {
                // Only names are compared, so a remote file with the same name but a different
                // size still counts as done.
                HttpSendResult<IEnumerable<MetaDataInfo>> getMetaDataResult = DBGetMetaData(root, dropboxbase);
                if (getMetaDataResult.status == ResultType.Succeed)
                {
                    // Deferred LINQ query, evaluated again on each Any call. The last path segment
                    // is used, so "/Saves_temp/a.dat" gives "a.dat".
                    exclueFileNames = getMetaDataResult.Data.Where(metaData => !metaData.isDir).Select(metaData => new FileInfo(metaData.FilePath).Name);
                }
                else if(getMetaDataResult.nErrorCode == HttpSendErrorCode.MetadataNotFound)
                {
                    // 404 means the temp subfolder does not exist yet, so nothing is skipped.
                    // Other listing failures end the walk.
                    exclueFileNames = new string[0];
                }
                else
                {
                    return getMetaDataResult;
                }
            }
            else
            {
                exclueFileNames = new string[0];
            }

            //先扫描本地文件
            DirectoryInfo di = new DirectoryInfo(curdirectory);

            FileInfo[] Files = di.GetFiles();
            foreach (FileInfo theFile in Files)
            {
                // A file that is not skipped is uploaded. A skipped file only adds its length to
                // progress.
                if (!exclueFileNames.Any(p => p == theFile.Name))
                {
                    HttpSendResult ret;
                    long preUploadedFileSize = 0;
                    // The threshold is 4 * 1024 * 1024 = 4,194,304 bytes. Larger files use the
                    // chunked session, which resumes by itself.
                    if (theFile.Length > 4 * 1024 * 1024)
                    {
                        ret = InnerChunkedUploadFile(root, dropboxbase + theFile.Name, theFile.FullName, isContinue, (totalFileSize, uploadedFileSize) =>
                        {
                            // The callback reports cumulative bytes for this file, so only the
                            // delta is added. Reports of 1 MiB then 3 MiB add 1 MiB and then 2
                            // MiB.
                            this.CurSize += uploadedFileSize - preUploadedFileSize;
                            preUploadedFileSize = uploadedFileSize;
                            RaiseProgressChanged();
                        });
                    }
                    else
                    {
                        // No retry cap. The loop stops only on success, cancel, or a status that
                        // IsCannotRetryAPIError rejects, and waits 2 seconds between attempts.
                        while (true)
                        {
                            ret = InnerUploadFile(root, dropboxbase + theFile.Name, theFile.FullName, (totalFileSize, uploadedFileSize) =>
                            {
                                // preUploadedFileSize is kept across retries, so bytes sent again
                                // after a failed attempt are not counted twice.
                                if (uploadedFileSize > preUploadedFileSize)
                                {
                                    this.CurSize += uploadedFileSize - preUploadedFileSize;
                                    preUploadedFileSize = uploadedFileSize;
                                    RaiseProgressChanged();
                                }
                            });
                            // Canceled ends the loop, and the caller returns it as a non-success
                            // result.
                            if (ret.status == ResultType.Succeed || ret.status == ResultType.Canceled || IsCannotRetryAPIError(ret.HttpStatusCode))
                            {
                                break;
                            }
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            SafeWriteErrorLog(methodInfo, string.Format("redo by {0}", ret.strDescription));
                        }
                    }
                    
                    if (ret.nErrorCode != HttpSendErrorCode.Success)
                    {
                        SafeWriteErrorLog(methodInfo, string.Format("end by error {0}", ret.strDescription));
                        return ret;
                    }
                }
                else
                {
                    // Skipped files still count towards CurSize so that the percentage can reach
                    // 100.
                    CurSize += theFile.Length;
                    RaiseProgressChanged();
                }
            }

            //先递归到最后层
            DirectoryInfo[] Dirs = di.GetDirectories();
            // Subfolders are processed after this folder's files, and each does its own remote
            // listing when resuming.
            foreach (DirectoryInfo theDir in Dirs)
            {
                HttpSendResult ret = this.DBChunkedUploadDirectoryTree(root, dropboxbase + theDir.Name + "/", theDir.FullName, isContinue);
                if (ret.nErrorCode != HttpSendErrorCode.Success)
                {
                    SafeWriteErrorLog(methodInfo, string.Format("end by error {0}", ret.strDescription));
                    return ret;
                }
            }

            SafeWriteInfoLog(methodInfo, "end successed");
            return HttpSendResult.Success;
        }

        //上传文件
        private HttpSendResult DBUploadDirectoryFile(string root, string filepath, string uploadfile)
        {
            // Shared by UploadFile and the plain directory walk. The cumulative per-file callback
            // becomes a delta on CurSize, and the percentage uses TotalSize, which the caller set
            // beforehand.
            long preUploadedSize = 0;
            HttpSendResult ret = InnerUploadFile(root, filepath, uploadfile, (totalSize, uploadedSize) =>
            {
                this.CurSize += uploadedSize - preUploadedSize;
                preUploadedSize = uploadedSize;
                // For example, CurSize 250 of TotalSize 1000 reports 25.
                double dProgress = ((double)this.CurSize / (double)this.TotalSize) * 100.0;
                this.OnHttpSendProgress(new HttpSendProgressEventArgs(this.CurSize, (int)dProgress, this.TotalSize, ""));
            });
            
            return ret;
        }

        /// <summary>
        /// One PUT to files_put whose body is the whole file, streamed in 30 KiB pieces. Progress
        /// is reported after every piece with the file length as total.
        /// </summary>
        private HttpSendResult InnerUploadFile(string root, string filepath, string uploadfile, Action<long, long> uploading)
        {
            string methodInfo = GetMethodInfo(root, filepath, uploadfile);
            SafeWriteInfoLog(methodInfo, "start");

            try
            {
                string querystring = "root=" + root;
                querystring = querystring + "&path=" + Uri.EscapeDataString(filepath);
                querystring = querystring + "&access_token=" + this.AccessToken;

                UriBuilder Query = new UriBuilder(this.URL_UploadFile) { Query = querystring };
                HttpWebRequest request = WebRequest.Create(Query.Uri) as HttpWebRequest;
                // Both the response wait and each stream read or write are limited to 5 minutes.
                request.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
                request.ReadWriteTimeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;

                request.Method = "PUT";

                long nTotalUpload = 0;
                long nAllUpload = 0;
                // Stored before any bytes are written, so that CancelAnsyFile can abort this
                // request mid-stream.
                _httpWebRequest = request;

                using (FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read))
                {
                    // ContentLength is set to the exact file length before the request stream
                    // opens.
                    request.ContentLength = nTotalUpload = fileStream.Length;

                    using (Stream streamRequest = request.GetRequestStream())
                    {
                        byte[] bytearr = new byte[1024 * 30];
                        int nLen = 0;

                        // The cancel flag is checked before every read. The loop ends after a
                        // zero-byte read, which writes nothing and repeats the last progress
                        // report once.
                        do
                        {
                            if (_CancleAnsyFile)
                            {
                                request.Abort();

                                SafeWriteWarningLog(methodInfo, "end by canceled");

                                _httpWebRequest = null;
                                return GetCanceledResult();
                            }

                            nLen = fileStream.Read(bytearr, 0, bytearr.Length);
                            streamRequest.Write(bytearr, 0, nLen);

                            nAllUpload += nLen;
                            if (uploading != null)
                            {
                                uploading(nTotalUpload, nAllUpload);
                            }
                        } while (nLen > 0);
                    }
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    string strResponse = streamReader.ReadToEnd();

                    try
                    {
                        JObject jo = JObject.Parse(strResponse);
                        string strFilePathServer = (string)jo["path"];
                        // path and bytes are read only to confirm the expected JSON shape. A
                        // missing or unconvertible field gives AnalyzeResultError.
                        int nFileSizeServer = (int)jo["bytes"];

                        _httpWebRequest = null;

                        SafeWriteInfoLog(methodInfo, "end success");
                        return HttpSendResult.Success;
                    }
                    catch (Exception ex)
                    {
                        _httpWebRequest = null;

                        SafeWriteErrorLog(methodInfo, "end by exception", ex);
                        return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // An abort from CancelAnsyFile surfaces here as a WebException and is reported as
                // Canceled while the flag is set.
                _httpWebRequest = null;

                if (_CancleAnsyFile)
                {
                    SafeWriteWarningLog(methodInfo, "end by canceled");
                    return GetCanceledResult();
                }

                SafeWriteErrorLog(methodInfo, "end by exception", ex);
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        //断点续传分片上传文件
        private HttpSendResult DBChunkedUploadFile(string root, string filepath, string uploadfile, bool isContinue)
        {
            // Single-file wrapper around the chunked upload. Progress uses absolute values, and
            // TotalSize is replaced with the file size reported by the callback.
            string methodInfo = GetMethodInfo(root, filepath, uploadfile, isContinue);
            SafeWriteInfoLog(methodInfo, "start");

            try
            {
                HttpSendResult result = InnerChunkedUploadFile(root, filepath, uploadfile, isContinue, (totalSize, uploadedSize) =>
                {
                    if (this.TotalSize != totalSize)
                    {
                        this.TotalSize = totalSize;
                    }
                    // Absolute, not a delta, because this operation covers only one file.
                    this.CurSize = uploadedSize;
                    double dProgress = ((double)this.CurSize / (double)this.TotalSize) * 100.0;
                    this.OnHttpSendProgress(new HttpSendProgressEventArgs(this.CurSize, (int)dProgress, this.TotalSize, ""));
                });

                SafeWriteInfoLog(methodInfo, "end");
                return result;
            }
            catch (Exception ex)
            {
                SafeWriteErrorLog(methodInfo, "end by exception", ex);
                return GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString());
            }
        }

        /// <summary>
        /// Uploads one file through a chunked session. It reuses or creates the record, asks the
        /// server for the current offset when resuming, sends chunks until the confirmed offset
        /// reaches the file length, then commits, retrying retryable failures along the way.
        /// </summary>
        private HttpSendResult InnerChunkedUploadFile(string root, string filepath, string uploadfile, bool isContinue, Action<long, long> uploading)
        {
            string methodInfo = GetMethodInfo(root, filepath, uploadfile, isContinue);
            SafeWriteInfoLog(methodInfo, "start");

            // Root, Dropbox path and local path together identify the session, so the same local
            // file sent to two targets keeps two separate records.
            string recordKey = root + filepath + uploadfile;
            ChunkedUploadRecord record = null;
            if (_chunkedUploadFileRecords.ContainsKey(recordKey))
            {
                record = _chunkedUploadFileRecords[recordKey];
            }
            if (record == null)
            {
                record = new ChunkedUploadRecord("", recordKey);
                _chunkedUploadFileRecords.AddOrUpdate(recordKey, record, (a, b) => record);
            }
            // Without isContinue the stored id is dropped, so the server opens a new session on
            // the first chunk.
            if (!isContinue) { record.UploadID = ""; }

            long totalSize = 0;     //要上传的文件大小
            long uploadedSize = 0;

            long offset = 0; //字节偏移量
            // Chunks are 2 MiB, except the first chunk of a session, which is capped at 1 MiB
            // below.
            long chunkSize = 2 * 1024 * 1024L;    //分块上传大小2MB

            string upload_id = record.UploadID;
            if (!string.IsNullOrWhiteSpace(upload_id))
            {
                // Probe for the resume point. Offset -1 with an empty chunk sends no body. The
                // server answers 400 with the offset it expects, and ChunkedUpload writes that
                // offset back through ref as UploadOffsetIncorrect, which is the expected result
                // here.
                offset = -1;
                HttpSendResult getOffsetResult = ChunkedUpload(ref upload_id, ref offset, new byte[0], null);
                // 404 means the session is gone, so the upload restarts at offset 0 with a new
                // session. Any other probe outcome is returned as is.
                if (getOffsetResult.nErrorCode == HttpSendErrorCode.UploadIDNotExistOrExpired)
                {
                    SafeWriteWarningLog(methodInfo, "断点续传时获取upload_id无效，重新上传！");
                    offset = 0;
                    record.UploadID = upload_id = "";
                }
                else if (getOffsetResult.nErrorCode != HttpSendErrorCode.UploadOffsetIncorrect)
                {
                    getOffsetResult.strDescription = getOffsetResult.strDescription + "get offset failed, " + getOffsetResult.strDescription;
                    SafeWriteWarningLog(methodInfo, "end by get offset failed");
                    return getOffsetResult;
                }
            }

            using (FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read))
            {
                totalSize = fileStream.Length;  //总大小字节数

                // offset is always the next byte the server expects. It changes only through
                // ChunkedUpload's ref updates or a reset to 0, so a failed chunk is sent again
                // from the same position.
                while (offset < totalSize)
                {
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    // For a 5,242,880-byte file the chunks are 1,048,576, then 2,097,152, then
                    // 2,097,152 bytes, at offsets 0, 1,048,576 and 3,145,728.
                    long length = fileStream.Position + chunkSize <= fileStream.Length ? chunkSize : fileStream.Length - fileStream.Position;
                    // Also applies after a reset to 0, so every new session starts with a chunk of
                    // at most 1 MiB.
                    if (offset == 0 && length > 1024 * 1024)
                    {
                        length = 1024 * 1024;
                    }

                    byte[] chunk = new byte[length];
                    fileStream.Read(chunk, 0, chunk.Length);

                    // The callback runs while offset still holds this chunk's start, so offset +
                    // chunk bytes is the file position. It is kept monotonic so that retries do
                    // not move progress backwards.
                    HttpSendResult ret = this.ChunkedUpload(ref upload_id, ref offset, chunk, (chunkTotalSize, chunkUploadedSize) =>
                    {
                        if (uploadedSize < offset + chunkUploadedSize)
                        {
                            uploadedSize = offset + chunkUploadedSize;
                        }

                        if (uploading != null)
                        {
                            uploading(totalSize, uploadedSize);
                        }
                    });
                    if (ret.status == ResultType.Succeed)
                    {
                        // Stored after the first accepted chunk, so a later isContinue call can
                        // find the session.
                        if (string.IsNullOrWhiteSpace(record.UploadID))
                        {
                            record.UploadID = upload_id;
                        }
                    }
                    else if (ret.nErrorCode == HttpSendErrorCode.UploadIDNotExistOrExpired)
                    {
                        // The session expired mid-upload, so the whole file is sent again from
                        // byte 0 under a new id.
                        SafeWriteWarningLog(methodInfo, "断点续传时获取upload_id无效，重新上传！");
                        offset = 0;
                        record.UploadID = upload_id = "";
                    }
                    else if (ret.nErrorCode == HttpSendErrorCode.UploadOffsetIncorrect)
                    {
                        // ChunkedUpload has already replaced offset with the server's value, so
                        // the next pass seeks there.
                        SafeWriteWarningLog(methodInfo, string.Format("上传offset错误，重新定位offset[{0}]", offset));
                    }
                    else
                    {
                        // Order: statuses that cannot be retried end the upload, then a cancel
                        // ends it, then anything else waits 3 seconds and retries the same chunk.
                        if (IsCannotRetryAPIError(ret.HttpStatusCode))
                        {
                            SafeWriteWarningLog(methodInfo, string.Format("end by error {0}", ret.strDescription));
                            return ret;
                        }
                        if (_CancleAnsyFile)
                        {
                            SafeWriteWarningLog(methodInfo, "end by canceled");
                            return GetCanceledResult();
                        }
                        // A Canceled result while the flag is clear retries at once, without the
                        // 3-second wait.
                        if (ret.status != ResultType.Canceled)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(3));
                            SafeWriteWarningLog(methodInfo, string.Format("end by upload error, {0}", ret.strDescription));
                            SafeWriteWarningLog(methodInfo, "redo");
                        }

                    }
                }  //end while
            }

            HttpSendResult commitResult = null;
            // Commit is retried every 3 seconds until it succeeds, a cancel is seen, or a status
            // that cannot be retried appears, such as the 400 for an unknown upload_id.
            while (true)
            {
                commitResult = ChunkUploadCommit(root, filepath, upload_id);
                if (commitResult.status == ResultType.Succeed)
                {
                    break;
                }
                if (_CancleAnsyFile)
                {
                    commitResult = GetCanceledResult();
                    break;
                }
                if (IsCannotRetryAPIError(commitResult.HttpStatusCode))
                {
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(3));
                SafeWriteErrorLog(methodInfo, string.Format("commit redo by {0}", commitResult.strDescription));
            }

            // The record goes away only after a successful commit, so any failure keeps the
            // upload_id available for a resume.
            if (commitResult.status == ResultType.Succeed && _chunkedUploadFileRecords.ContainsKey(recordKey))
            {
                _chunkedUploadFileRecords.TryRemove(recordKey, out record);
            }

            SafeWriteInfoLog(methodInfo, "end successed");
            return commitResult;
        }

        /// <summary>
        /// 结束断点续传上传模块
        /// </summary>
        /// <param name="root"></param>
        /// <param name="filePath"></param>
        /// <param name="uploadID"></param>
        private HttpSendResult ChunkUploadCommit(string root, string filePath, string uploadID)
        {
            // POSTs the session id and the escaped target path to commit_chunked_upload. Any
            // response that parses as JSON counts as success.
            string methodInfo = GetMethodInfo(root, filePath, uploadID);
            SafeWriteInfoLog(methodInfo, "start");

            string queryString = "access_token=" + this.AccessToken + "&root=" + root + "&path=" + Uri.EscapeDataString(filePath) + "&upload_id=" + uploadID;

            UriBuilder Query = new UriBuilder(this.URL_CommitChunkedUpload) { Query = queryString };
            WebRequest request = WebRequest.Create(Query.Uri);
            request.Method = "POST";

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    string responseContent = GetHttpWebResponseContent(response);
                    JObject ob = JObject.Parse(responseContent);
                    var path = ob["path"];
                    SafeWriteInfoLog(methodInfo, "end success");
                    return HttpSendResult.Success;
                }
            }
            catch (Exception ex)
            {
                HttpWebResponse httpResp = null;
                if (ex is System.Net.WebException)
                {
                    httpResp = (ex as System.Net.WebException).Response as HttpWebResponse;
                }
                // 400 means no upload_id was sent or no session matches it. It is reported as
                // HttpError with status 400, which callers treat as final.
                if (httpResp != null && httpResp.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    SafeWriteErrorLog(methodInfo, "end by badrequest", ex);
                    return GetFailedResult(HttpSendErrorCode.HttpError, ex, "The request does not contain an upload_id or if there is no chunked upload matching the given upload_id");
                }
                else
                {
                    SafeWriteErrorLog(methodInfo, "end by exception", ex);
                    return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                }
            }
        }

        /// <summary>
        /// 组装分块上传的请求并返回下一次请求offset
        /// </summary>
        /// <param name="uploadID">上传对应的ID，每次上传，Dropbox都会记录并返回对应的ID，用于标记此次文件上传操作</param>
        /// <param name="offset">以字节为单位的上传偏移量</param>
        /// <param name="chunk">存储每次上传的文件块</param>
        private HttpSendResult ChunkedUpload(ref string uploadID, ref long offset, byte[] chunk, Action<long, long> uploading)
        {
            // Sends one chunk of a session. An empty uploadID starts a new session. After a reply,
            // uploadID and offset are updated through ref with the server's values, both on
            // success and on a 400 offset mismatch.
            string methodInfo = GetMethodInfo(uploadID, offset, string.Format("[{0}]", chunk.Length));
            SafeWriteInfoLog(methodInfo, "start");

            // The first call of a session carries only the token. Later calls add upload_id and
            // the current offset, for example "&upload_id=x&offset=1048576".
            string queryString = "access_token=" + this.AccessToken;

            if (!string.IsNullOrWhiteSpace(uploadID))
            {
                queryString += "&upload_id=" + uploadID + "&offset=" + offset;
            }

            // This is a process-wide setting, so it changes the Expect header behaviour for
            // HttpWebRequests made afterwards anywhere in the process.
            System.Net.ServicePointManager.Expect100Continue = false;

            UriBuilder Query = new UriBuilder(this.URL_ChunkedUpload) { Query = queryString };
            HttpWebRequest request = WebRequest.Create(Query.Uri) as HttpWebRequest;
            // Each chunk uses a fresh connection with no keep-alive.
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;//为了解决超时问题
            request.Timeout = (int)TimeSpan.FromMinutes(20).TotalMilliseconds;
            request.ReadWriteTimeout = (int)TimeSpan.FromMinutes(20).TotalMilliseconds;
            // With buffering off and ContentLength set, bytes stream straight to the connection
            // instead of being held in memory first.
            request.AllowWriteStreamBuffering = false;
            request.ContentType = "application/octet-stream";
            request.Method = "PUT";

            long nTotalUpload = chunk.Length;
            long nAllUpload = 0;   //此次上传总长度
            // Each chunk is written in 200 KiB slices, so cancel is checked at least every 204,800
            // bytes.
            long writeSize = 1024 * 200; //每次写入request流的大小
            TimeSpan ProgressReportInterval = TimeSpan.FromSeconds(1);
            DateTime lastReportOn = DateTime.Now;

            try
            {
                // Offset -1 is the probe mode: no body is written, and the server's reply gives
                // the real offset.
                if (offset != -1)
                {
                    request.ContentLength = chunk.Length;

                    // Registered only while the body is being written here, so that CancelAnsyFile
                    // can abort it.
                    _httpWebRequest = request;
                    using (Stream streamRequest = request.GetRequestStream())
                    {
                        while (nAllUpload < nTotalUpload)
                        {
                            // A 2 MiB chunk takes 11 slices: ten of 204,800 bytes and a last one
                            // of 55,152.
                            long nowWrite = nAllUpload + writeSize <= nTotalUpload ? writeSize : nTotalUpload - nAllUpload;
                            streamRequest.Write(chunk, (int)nAllUpload, (int)nowWrite);
                            nAllUpload += nowWrite;

                            if (_CancleAnsyFile)
                            {
                                request.Abort();

                                SafeWriteWarningLog(methodInfo, "end by canceled");

                                _httpWebRequest = null;
                                return GetCanceledResult();
                            }

                            var now = DateTime.Now;
                            // At most one progress report per second during the write. The final
                            // full-chunk report comes after the reply.
                            if ((now - lastReportOn) >= ProgressReportInterval && uploading!=null)
                            {
                                uploading(nTotalUpload, nAllUpload);
                                lastReportOn = now;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A write failure while the flag is set is reported as Canceled, and any other
                // write failure as HttpError.
                _httpWebRequest = null;
                if (_CancleAnsyFile)
                {
                    SafeWriteWarningLog(methodInfo, "end by canceled");
                    return GetCanceledResult();
                }
                SafeWriteErrorLog(methodInfo, "end by exception", ex);
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }

            //end write chunk
            try
            {
                // A 2xx reply carries the session id and the next expected offset.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    string responseContent = GetHttpWebResponseContent(response);
                    JObject ob = JObject.Parse(responseContent);
                    if (uploading != null)
                    {
                        uploading(nTotalUpload, nTotalUpload);
                    }
                    // After a first 1,048,576-byte chunk at offset 0, the reply gives offset
                    // 1048576 and a new upload_id for later calls.
                    uploadID = (string)ob["upload_id"];
                    offset = (long)ob["offset"];

                    SafeWriteInfoLog(methodInfo, "end success");
                    _httpWebRequest = null;
                    return HttpSendResult.Success;
                }
            }
            catch (Exception ex)
            {
                // The cancel flag takes precedence over the HTTP status when classifying the
                // failure.
                _httpWebRequest = null;

                if (_CancleAnsyFile)
                {
                    SafeWriteWarningLog(methodInfo, "end by canceled");
                    return GetCanceledResult();
                }

                HttpWebResponse httpResp = null;
                if (ex is System.Net.WebException)
                {
                    httpResp = (ex as System.Net.WebException).Response as HttpWebResponse;
                }
                if (httpResp != null)
                {
                    // 404 means the session is unknown or expired, and the caller restarts from
                    // byte 0.
                    if (httpResp.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        SafeWriteErrorLog(methodInfo, "end by exception", ex);
                        return GetFailedResult(HttpSendErrorCode.UploadIDNotExistOrExpired, ex, "The upload_id does not exist or has expired");
                    }
                    else if (httpResp.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // The 400 body carries the session id and the offset the server expects.
                        // Both are written back so that the caller resumes from there.
                        string responseContent = GetHttpWebResponseContent(httpResp);
                        JObject ob = JObject.Parse(responseContent);
                        uploadID = (string)ob["upload_id"];
                        offset = (long)ob["offset"];

                        SafeWriteErrorLog(methodInfo, "end by exception", ex);
                        return GetFailedResult(HttpSendErrorCode.UploadOffsetIncorrect, ex, "The offset parameter does not match up with what the server expects");
                    }
                }

                // Any other failure is reported as AnalyzeResultError, with the status copied when
                // the exception has a response.
                SafeWriteErrorLog(methodInfo, "end by exception", ex);
                return GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
            }
        }

        //按目录下载
        //先下载整个文件夹到临时目录，下载好了再改名
        private void DBDownLoadDirectory(object param)
        {
            // Downloads a Dropbox folder into LocalDirectory. A "<folder name>.xml" file inside it
            // is fetched first and read to size the progress bar, then the tree is downloaded and
            // that local xml copy is deleted.
            DirectoryThreadParameter parameter = (DirectoryThreadParameter)param;

            // Failure here is FileIllegal with an empty description.
            if (string.IsNullOrEmpty(parameter.Root) || string.IsNullOrEmpty(parameter.LocalDirectory) || string.IsNullOrEmpty(parameter.DropboxDirectory))
            {
                this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.FileIllegal, null, ""));
                return;
            }

            // Both counters are reset for this download. TotalSize is set from the xml below.
            this.CurSize = 0;
            this.TotalSize = 0;

            //先下到临时目录
            string tempPath = null;
            // Any failure while fetching or reading the xml is reported as AnalyzeResultError and
            // stops the download.
            try
            {
                //儿子要叫xml
                string file = new DirectoryInfo(parameter.DropboxDirectory).Name + ".xml";
                // For "/Saves/Game1" the remote file is "/Saves/Game1/Game1.xml". Backslashes from
                // Path.Combine become "/" for Dropbox.
                string remotePath = Path.Combine(parameter.DropboxDirectory, file).Replace('\\', '/');
                // The xml lands directly in LocalDirectory, the folder the tree download also
                // writes into.
                tempPath = Path.Combine(parameter.LocalDirectory, file);
                // No progress callback, so fetching the xml does not move CurSize.
                var ret = this.InnerDownLoadFile(parameter.Root, remotePath, parameter.LocalDirectory, null);
                if (ret.nErrorCode != HttpSendErrorCode.Success)
                {
                    this.OnHttpSendComplete(ret);
                    return;
                }

                string val = File.ReadAllText(tempPath);
                var syncInfo = new GameSaveSyncInfo(val);
                // If this is 0, the tree download moves CurSize but raises no progress events.
                this.TotalSize = syncInfo.GameSavesSize;
            }
            catch (Exception ex)
            {
                HttpSendResult resEx = GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString());
                this.OnHttpSendComplete(resEx);
                return;
            }

            // Files go directly into LocalDirectory and its subfolders. The xml is downloaded
            // again as part of the tree.
            HttpSendResult result = this.DBDownLoadDirectoryTree(parameter.Root, parameter.DropboxDirectory, parameter.LocalDirectory);

            //删除临时文件
            if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
            {
                // Deleted whether the tree download succeeded or not.
                File.Delete(tempPath);
            }

            this.OnHttpSendComplete(result);
        }

        //递归文件夹下载
        //dropboxbase以"/"结尾
        private HttpSendResult DBDownLoadDirectoryTree(string root, string dropboxbase, string curdirectory)
        {
            // Depth-first over one folder listing. Local subfolders are created as needed, and the
            // first failure stops the walk.
            var metaRet = this.DBGetMetaData(root, dropboxbase);
            if (metaRet.status != ResultType.Succeed)
            {
                return metaRet;
            }

            IEnumerable<MetaDataInfo> metainfo = metaRet.Data;
            // A null listing is reported as NoFile.
            if (metainfo == null)
            {
                return GetFailedResult(HttpSendErrorCode.NoFile, null, "");
            }

            // Entries are handled in listing order, and a subfolder is finished before the next
            // entry.
            foreach (var dirparam in metainfo)
            {
                if (dirparam.isDir)
                {
                    // Only the last segment of the remote path names the local folder, so
                    // "/Saves/Game1/sub" becomes "<curdirectory>\sub".
                    string newcurdir = Path.Combine(curdirectory, (new DirectoryInfo(dirparam.FilePath)).Name);
                    //先创建本级的文件夹
                    if (!Directory.Exists(newcurdir))
                    {
                        Directory.CreateDirectory(newcurdir);
                    }

                    //递归下载
                    HttpSendResult result = this.DBDownLoadDirectoryTree(root, dirparam.FilePath, newcurdir);
                    if (result.nErrorCode != HttpSendErrorCode.Success)
                    {
                        return result;
                    }
                    continue;
                }

                // Per-file baseline for turning cumulative progress into a delta on CurSize.
                long preDownloadedFileSize = 0;
                HttpSendResult downloadResult = this.InnerDownLoadFile(
                    root, 
                    dirparam.FilePath, 
                    curdirectory,
                    (totalFileSize, downloadedFileSize) =>
                    {
                        this.CurSize += downloadedFileSize - preDownloadedFileSize;
                        preDownloadedFileSize = downloadedFileSize;

                        // Guarded so that an unknown total (0) raises no event.
                        if (this.TotalSize > 0)
                        {
                            var progress = (this.CurSize * 1.0) / (this.TotalSize * 1.0) * 100;
                            this.OnHttpSendProgress(new HttpSendProgressEventArgs(this.CurSize, (int)progress, this.TotalSize, ""));
                        }
                    });
                if (downloadResult.nErrorCode != HttpSendErrorCode.Success)
                {
                    return downloadResult;
                }
            }			

            return HttpSendResult.Success;
        }

        //下载文件
        private HttpSendResult DBDownLoadFile(string root, string filepath, string savefolder)
        {
            // Single-file progress. TotalSize and CurSize take the absolute values for this file,
            // so earlier counter values are discarded.
            var ret = this.InnerDownLoadFile(root, filepath, savefolder, (totalSize, downloadedSize) =>
            {
                if (this.TotalSize != totalSize)
                {
                    this.TotalSize = totalSize;
                }

                this.CurSize = downloadedSize;
                // For example, 1,000 of 4,000 bytes reports 25.
                double dProgress = ((double)downloadedSize / (double)totalSize) * 100.0;
                this.OnHttpSendProgress(new HttpSendProgressEventArgs(downloadedSize, (int)dProgress, totalSize, string.Empty));
            });
            return ret;
        }

        /// <summary>
        /// Reads the size from metadata, then fetches the file in ranged pieces of about 4 MiB,
        /// appending each to a local file that FileMode.Create truncates first. Each piece is
        /// retried at once up to 5 times.
        /// </summary>
        private HttpSendResult InnerDownLoadFile(string root, string filepath, string savefolder, Action<long, long> downloadingProgress)
        {
            string methodInfo = this.GetMethodInfo(root, filepath, savefolder);
            try
            {
                SafeWriteInfoLog(methodInfo, "start");

                // The size from metadata drives the loop, so a metadata failure such as 404 ends
                // the download before any local file is created.
                HttpSendResult<IEnumerable<MetaDataInfo>> metaDataRet = this.DBGetMetaData(root, filepath);
                if (metaDataRet.status != ResultType.Succeed)
                {
                    SafeWriteInfoLog(methodInfo, string.Format("end by {0}", metaDataRet.strDescription));
                    return metaDataRet;
                }
                IEnumerable<MetaDataInfo>   metainfo = metaDataRet.Data;
                // The first entry supplies the size.
                MetaDataInfo metaData = metainfo.First();
                long totalSize = metaData.FileSize;
                long outDownloadedSize = 0;

                long nMaxBytesPerDownload = 1024 * 1024 * 4;
                int tryTimes = 0;
                int maxTryTimes = 5;

                // The local name is the last segment of the Dropbox path, placed in savefolder,
                // which is created if needed.
                string localFilePath = Path.Combine(savefolder, new FileInfo(filepath).Name);
                if (!Directory.Exists(savefolder)) { Directory.CreateDirectory(savefolder); }

                using (FileStream fs = new FileStream(localFilePath, FileMode.Create, FileAccess.Write))
                {
                    do
                    {
                        // HTTP Range ends are inclusive, so each request returns up to byteSize +
                        // 1 bytes. For a 10,000,000-byte file: 0–4,194,304, then
                        // 4,194,305–8,388,609, then 8,388,610 to the end, with the server clipping
                        // the last range to the file length.
                        long byteSize = nMaxBytesPerDownload;
                       if (fs.Position + byteSize > totalSize)
                        {
                            byteSize = totalSize - fs.Position;
                        }

                       // fs.Position is still the start of the piece while the callback runs,
                       // because the bytes are written only after the piece arrives.
                       HttpSendResult<byte[]> ret = this.InnerDownLoadFile(root, filepath, fs.Position, byteSize, (partialTotalSize, partialDownloadedSize) =>
                       {
                           if (outDownloadedSize < fs.Position + partialDownloadedSize)
                               {
                                   outDownloadedSize = fs.Position + partialDownloadedSize;
                               }
                               if (downloadingProgress != null)
                               {
                                   downloadingProgress(totalSize, outDownloadedSize);
                               }
                           });
                       if (ret.status != ResultType.Succeed)
                        {
                            // Stops on the sixth failure in a row for the same piece, on a cancel,
                            // or on a status that cannot be retried. A failed piece is requested
                            // again from the same position.
                            if (tryTimes >= maxTryTimes || ret.status == ResultType.Canceled || IsCannotRetryAPIError(ret.HttpStatusCode))
                            {
                                SafeWriteInfoLog(methodInfo, string.Format("end by {0}", ret.strDescription));
                                return ret;
                            }
                            tryTimes++;
                            SafeWriteInfoLog(methodInfo, string.Format("redo by {0}", ret.strDescription));
                        }
                        else
                        {
                            // The counter resets after every good piece, so the limit applies to
                            // consecutive failures only.
                            tryTimes = 0;
                            fs.Write(ret.Data, 0, ret.Data.Length);
                        }
                    } while (fs.Position < totalSize);

                    SafeWriteInfoLog(methodInfo, "end success");
                    return HttpSendResult.Success;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from metadata, the local file or the network are all reported as
                // HttpError.
                SafeWriteWarningLog(methodInfo, "end by exception");
                return GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString());
            }
        }

        /// <summary>
        /// Fetches one byte range of a file into memory. The total passed to progress is the whole
        /// file size taken from the x-dropbox-metadata header, not the range length.
        /// </summary>
        private HttpSendResult<byte[]> InnerDownLoadFile(string root, string filepath, long offset, long length, Action<long, long> downloadingProgress)
        {
            string methodInfo = this.GetMethodInfo(root, filepath, offset, length);

            try
            {
                SafeWriteInfoLog(methodInfo, "start");

                string querystring = "root=" + root;
                querystring = querystring + "&path=" + Uri.EscapeDataString(filepath);
                querystring = querystring + "&access_token=" + this.AccessToken;

                UriBuilder Query = new UriBuilder(this.URL_DownloadFile) { Query = querystring };
                HttpWebRequest request = WebRequest.Create(Query.Uri) as HttpWebRequest;
                // Only the read/write timeout is raised to 20 minutes. The response wait keeps
                // HttpWebRequest's default.
                request.ReadWriteTimeout = (int)TimeSpan.FromMinutes(20).TotalMilliseconds;
                request.Method = "GET";

                // Inclusive end: offset 0 with length 4 asks for bytes 0–4, five bytes.
                request.AddRange(offset, offset + length);

                long nTotalDownload = 0;
                long nHadDownload = 0;
                // Registered before GetResponse, so that a cancel can abort the wait as well as
                // the body read.
                _httpWebRequest = request;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string strMetadata = response.Headers["x-dropbox-metadata"];

                    try
                    {
                        // A missing header makes parsing throw, which is reported as
                        // AnalyzeResultError.
                        JObject ob = JObject.Parse(strMetadata);
                        nTotalDownload = (long)ob["bytes"];

                        // Only 200 and 206 are accepted. GetResponse already throws for 4xx/5xx,
                        // so this catches other non-error statuses.
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.PartialContent)
                        {
                            _httpWebRequest = null;

                            SafeWriteErrorLog(methodInfo, string.Format("end by http error, code:{0},{1}", (int)response.StatusCode, response.StatusCode));

                            return new HttpSendResult<byte[]>(GetFailedResult(HttpSendErrorCode.HttpError, null, GetHttpWebResponseContent(response)));
                        }

                        using (MemoryStream fileStream = new MemoryStream())
                        {
                            using (Stream streamResponse = response.GetResponseStream())
                            {
                                byte[] bytearr = new Byte[1024 * 30];

                                int count;
                                do
                                {
                                    // Checked before each 30 KiB read. On cancel the request is
                                    // aborted and the partial piece discarded.
                                    if (_CancleAnsyFile)
                                    {
                                        request.Abort();

                                        _httpWebRequest = null;

                                        SafeWriteWarningLog(methodInfo, "end by canceled");
                                        return new HttpSendResult<byte[]>(GetCanceledResult());
                                    }

                                    // Read returns 0 at end of stream, and the loop then ends
                                    // after one empty write.
                                    count = streamResponse.Read(bytearr, 0, bytearr.Length);
                                    fileStream.Write(bytearr, 0, count);

                                    nHadDownload += count;

                                    if (downloadingProgress != null)
                                    {
                                        downloadingProgress(nTotalDownload, nHadDownload);
                                    }
                                } while (count > 0); 
                            }

                            _httpWebRequest = null;

                            SafeWriteInfoLog(methodInfo, "end success");
                            // The whole range is returned as one array, so memory use per call is
                            // about the piece size.
                            return new HttpSendResult<byte[]>(HttpSendResult.Success, fileStream.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        _httpWebRequest = null;

                        // An abort during the read surfaces as an exception here and becomes
                        // Canceled while the flag is set.
                        if (_CancleAnsyFile)
                        {
                            SafeWriteErrorLog(methodInfo, "end by canceled");
                            return new HttpSendResult<byte[]>(GetCanceledResult()); 
                        }

                        SafeWriteErrorLog(methodInfo, "end by exception", ex);
                        return new HttpSendResult<byte[]>(GetFailedResult(HttpSendErrorCode.AnalyzeResultError, ex, ex.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from GetResponse, including WebException for 4xx/5xx, are reported as
                // HttpError with the status copied.
                _httpWebRequest = null;

                SafeWriteErrorLog(methodInfo, "end by exception", ex);
                return new HttpSendResult<byte[]>(GetFailedResult(HttpSendErrorCode.HttpError, ex, ex.ToString()));
            }
        }
        #endregion

        #region - 异步方式 -

        private void RaiseProgressChanged()
        {
            // Uses the shared counters: 3 MiB of 12 MiB reports 25.
            double dProgress = ((double)this.CurSize / (double)this.TotalSize) * 100.0;
            this.OnHttpSendProgress(new HttpSendProgressEventArgs(this.CurSize, (int)dProgress, this.TotalSize, ""));
        }

        /// <summary>
        /// The completion callback is empty because the directory workers raise HttpSendComplete
        /// themselves. Only an escaping exception is turned into a failed completion here.
        /// </summary>
        private void CatchRunAndAutoCompleteAsyncTask(Action action, bool isAbortOld = false)
        {
            // A ThreadAbortException from a newer call aborting this worker goes through
            // GetFailedResult and becomes a Canceled completion.
            CatchRunAsync(
                action,
                () => { },
                ex => this.OnHttpSendComplete(GetFailedResult(HttpSendErrorCode.None, ex, ex.ToString())),
                isAbortOld
            );
        }

        /// <summary>
        /// Wraps the dedicated-thread runner in a Task. A pool thread blocks on the event until the
        /// worker calls back, and the awaited value is either the worker's result or
        /// exResultCreator's result for the exception.
        /// </summary>
        private Task<T> CatchRunAsyncTask<T>(Func<T> func, Func<Exception, T> exResultCreator, bool isAbortOld = false)
        {
            return Task.Factory.StartNew(() =>
            {
                T res = default(T);
                // Set exactly once by whichever callback runs, success or failure.
                ManualResetEvent resetEvent = new ManualResetEvent(false);
                this.CatchRunAsync(
                    func,
                    (T res1) =>
                    {
                        res = res1;
                        resetEvent.Set();
                    },
                    (Exception ex) =>
                    {
                        res = exResultCreator(ex);
                        resetEvent.Set();
                    },
                    isAbortOld
                );
                // If the worker is aborted, the failure callback still runs inside its catch, so
                // this wait ends.
                resetEvent.WaitOne();
                return res;
            });
        }

        /// <summary>
        /// Starts func on a new background thread. Any exception, including an abort, goes to
        /// failed; otherwise the result goes to completed.
        /// </summary>
        private void CatchRunAsync<T>(Func<T> func, Action<T> completed, Action<Exception> failed, bool isAbortOld = false)
        {
            // With isAbortOld, the previous worker of this client is aborted before the new one
            // starts.
            if (isAbortOld)
            {
                this.AbortAsyncThread();
            }

            // The field is overwritten, so only the newest worker can be aborted later.
            _asyncThread = new Thread(() =>
            {
                T result = default(T);
                try
                {
                    result = func();
                }
                catch (Exception ex)
                {
                    failed(ex);
                    return;
                }

                completed(result);
            });
            // Background threads do not keep the process alive when the application exits.
            _asyncThread.IsBackground = true;
            _asyncThread.Start();
        }

        /// <summary>
        /// Same as the generic runner, for work that reports its own outcome and returns nothing.
        /// </summary>
        private void CatchRunAsync(Action action, Action completed, Action<Exception> failed, bool isAbortOld = false)
        {
            if (isAbortOld)
            {
                this.AbortAsyncThread();
            }

            _asyncThread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    failed(ex);
                    return;
                }

                completed();
            });
            _asyncThread.IsBackground = true;
            _asyncThread.Start();
        }

        /// <summary>
        /// Aborts the tracked worker if it is still running and forgets it. The abort raises
        /// ThreadAbortException inside the worker, where the catch blocks and GetFailedResult turn
        /// it into Canceled.
        /// </summary>
        private void AbortAsyncThread()
        {
            this.TryAsyncThread(thread =>
            {
                if (thread.IsAlive)
                {
                    thread.Abort();
                }
            });
            // Cleared even when no thread was running.
            _asyncThread = null;
        }

        /// <summary>
        /// Runs the action only when a worker is tracked.
        /// </summary>
        private void TryAsyncThread(Action<Thread> action)
        {
            if (this._asyncThread != null && action != null)
            {
                action(this._asyncThread);
            }
        }

        #endregion

        #region 辅助方法
        ///计算整个文件夹的大小
        private long GetDirectorySize(string path)
        {
            // Sum of every file under path, recursively. For two files of 100 and 250 bytes in any
            // subfolders the result is 350. A missing or unreadable folder throws.
            DirectoryInfo di = new DirectoryInfo(path);

            var enumer = di.EnumerateFiles("*", SearchOption.AllDirectories);

            long totalsize = 0;
            foreach (FileInfo fi in enumer)
            {
                totalsize += fi.Length;
            }

            return totalsize;
        }

        /// <summary>
        /// Reads an appSettings value from the application configuration. A missing key gives the
        /// built-in default.
        /// </summary>
        private static string GetSetting(string key, string defaultValue)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>
        /// The shared Canceled result, with error code AnsyCanceled. Callers compare on status or
        /// on error code.
        /// </summary>
        private static HttpSendResult GetCanceledResult()
        {
            return new HttpSendResult(ResultType.Canceled, HttpSendErrorCode.AnsyCanceled, "Canceled", "");
        }

        private static HttpSendResult GetTokenUnInitialiseResult()
        {
            return new HttpSendResult(ResultType.Failed, HttpSendErrorCode.UnInitialiseAccessToken, "UnInitialiseAccessToken", "");
        }

        private static HttpSendResult GetUnauthorizedResult()
        {
            return new HttpSendResult(ResultType.Failed, HttpSendErrorCode.UnAuthorize, "Unauthorized", "");
        }

        /// <summary>
        /// Builds a failed result. An abort exception is reported as Canceled instead. When the
        /// exception is a WebException carrying an HttpWebResponse, its status code is copied and
        /// "StatusCode 404, " (for example) is put in front of the description.
        /// </summary>
        private static HttpSendResult GetFailedResult(HttpSendErrorCode errorCode, Exception ex, string message)
        {
            if (ex != null && ex is ThreadAbortException)
            {
                return GetCanceledResult();
            }
            HttpSendResult result = new HttpSendResult(ResultType.Failed, errorCode, message, "");
            // The copied status is what IsCannotRetryAPIError later inspects to stop retry loops.
            TryHttpResponse(ex, httpRes => { result.HttpStatusCode = httpRes.StatusCode; result.strDescription = string.Format("StatusCode {0}, {1}", (int)httpRes.StatusCode, result.strDescription); });
            return result;
        }

        /// <summary>
        /// Reads the whole body as text and disposes the stream. Also used on error responses taken
        /// from WebException.
        /// </summary>
        private static string GetHttpWebResponseContent(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (StreamReader streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns true for statuses after which retrying is pointless: 400, 401, 403, 404, 405,
        /// 503 and 507. Any other status, such as 500 or 502, lets the callers' retry loops
        /// continue.
        /// </summary>
        private static bool IsCannotRetryAPIError(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.MethodNotAllowed:
                    return true;
            }
            // These two are checked by number. 503 is marked busy and 507 out of space in the
            // comments.
            switch ((int)code)
            {
                case 503://过于繁忙
                case 507://空间不够
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls action only for a WebException that carries an HttpWebResponse. Other exceptions
        /// and null leave the result unchanged.
        /// </summary>
        private static void TryHttpResponse(Exception ex, Action<HttpWebResponse> action)
        {
            WebException wex = ex as WebException;
            if (wex != null && wex.Response != null && wex.Response is HttpWebResponse && action != null)
            {
                action(wex.Response as HttpWebResponse);
            }
        }

        /// <summary>
        /// Logging is skipped while a debugger is attached, and any logging exception is swallowed
        /// so that logging never changes an operation's outcome.
        /// </summary>
        private void SafeWriteErrorLog(string methodInfo, string message)
        {
            try
            {
                string logInfo = string.Format("{0} {1}", methodInfo, message);
                if (!Debugger.IsAttached)
                {
                    Singleton<Log4netLogger>.Instance.LogError(logInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// For a WebException with a response, the status name and number are put in front, for
        /// example "ErrorCode:NotFound(404) ...".
        /// </summary>
        private void SafeWriteErrorLog(string methodInfo, string message, Exception ex)
        {
            try
            {
                string logInfo = string.Format("{0} {1} {2}", methodInfo, message, ex);
                if (ex is System.Net.WebException)
                {
                    var web = ex as System.Net.WebException;
                    var res = web.Response as HttpWebResponse;
                    if (res != null)
                    {
                        logInfo = string.Format("ErrorCode:{0}({1}) {2}", res.StatusCode, (int)res.StatusCode, logInfo);
                    }
                }

                if (!Debugger.IsAttached)
                {
                    Singleton<Log4netLogger>.Instance.LogError(logInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same rules as the error logger, at warning level.
        /// </summary>
        private void SafeWriteWarningLog(string methodInfo, string message)
        {
            try
            {
                string logInfo = string.Format("{0} {1}", methodInfo, message);
                if (!Debugger.IsAttached)
                {
                    Singleton<Log4netLogger>.Instance.LogWarning(logInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same rules as the error logger, at info level.
        /// </summary>
        private void SafeWriteInfoLog(string methodInfo, string action)
        {
            try
            {
                string logInfo = string.Format("{0} {1}", methodInfo, action);
                if (!Debugger.IsAttached)
                {
                    Singleton<Log4netLogger>.Instance.LogInfo(logInfo);
                }
            }
            catch { }
        }

        /// <summary>
        /// Frame 1 is the calling method. Values are paired with its parameters by position, so a
        /// call from ChunkUploadCommit gives "ChunkUploadCommit(root:r,filePath:p,uploadID:u)".
        /// Passing more values than the caller has parameters would index past pis.
        /// </summary>
        private string GetMethodInfo(params object[] paramValues)
        {
            StackTrace stackTrace = new StackTrace();
            var method = stackTrace.GetFrame(1).GetMethod();
            var pis = method.GetParameters();
            string paramstring = "";
            int i = 0;
            // A comma goes between pairs, with none after the last, and no values gives "Name()".
            for (; i < paramValues.Length; i++)
            {
                paramstring += string.Format("{0}:{1}", pis[i].Name, paramValues[i]);
                if (i < paramValues.Length - 1)
                {
                    paramstring += ",";
                }
            }
            string methodInfo = string.Format("{0}({1})", method.Name, paramstring);
            return methodInfo;
        }
        #endregion
    }
}
