using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixtelin.Dropbox
{
    public enum HttpSendErrorCode
    {
        None,
        Success,                        // 成功
        UnInitialiseAccessToken,        // 没有取得code，或access_token为空
        FileIllegal,                    // 非法文件
        UnAuthorize,                    // 授权失败
        AccessTokenTimeOut,             // tocken 过期
        HttpError,                      // http响应错误
        GetAccountInfoError,            // 取得账号信息失败
        SpaceNotEnough,                 // 云空间不足
        NoFile,                         // 无文件存在
        AnsyCanceled,                   // 异步下载被中断
        AnalyzeResultError,             // 返回结果解析错误
        UploadIDNotExistOrExpired,      // 上传ID不存在或已过期
        UploadOffsetIncorrect,          // 上传偏移错误
        MetadataNotFound
    }
    public interface IDropboxClient
    {
        /// <summary>
        /// “获取Token”返回结果
        /// </summary>
        HttpSendResult AuthenticationUri();

        /// <summary>
        /// 获取账号信息
        /// </summary>
        HttpSendResult<AccountInfo> GetAccountInfo();

        /// <summary>
        /// 获取账号信息 异步
        /// </summary>
        Task<HttpSendResult<AccountInfo>> GetAccountInfoSync();

        /// <summary>
        /// 获取文件元数据
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="path">文件路径 斜杠或反斜杠都可以</param>
        HttpSendResult<IEnumerable<MetaDataInfo>> GetMetaData(string root, string path);

        /// <summary>
        /// 获取文件元数据 异步
        /// </summary>
        Task<HttpSendResult<IEnumerable<MetaDataInfo>>> GetMetaDataSync(string root, string path);

        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="folder">文件夹路径 斜杠或反斜杠都可以</param>
        HttpSendResult CreateFolder(string root, string folder);

        /// <summary>
        /// 新建文件夹 异步
        /// </summary>
        Task<HttpSendResult> CreateFolderSync(string root, string folder);

        /// <summary>
        /// 删除沙箱中的文件
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="path">文件路径 斜杠或反斜杠都可以</param>
        HttpSendResult DeletePath(string root, string path);

        /// <summary>
        /// 删除沙箱中的文件 异步
        /// </summary>
        Task<HttpSendResult> DeletePathSync(string root, string path);

        /// <summary>
        /// 移动沙箱根目录下的文件
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="frompath">源文件全路径</param>
        /// <param name="topath">目标文件全路径</param>
        HttpSendResult MovePath(string root, string frompath, string topath);

        /// <summary>
        /// 移动沙箱根目录下的文件 异步
        /// </summary>
        Task<HttpSendResult> MovePathSync(string root, string frompath, string topath);

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="filepath">dropbox上的文件</param>
        /// <param name="savefolder">要保存到本地的文件夹</param>
        HttpSendResult DownLoadFile(string root, string filepath, string savefolder);

        /// <summary>
        /// 下载文件 异步
        /// </summary>
        Task DownLoadFileSync(string root, string filepath, string savefolder);


        /// <summary>
        /// 上传单个文件 <4M
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="filepath">要保存到dropbox上的文件路径 斜杠或反斜杠都可以</param>
        /// <param name="uploadfile">要上传的本地文件</param>
        HttpSendResult UploadFile(string root, string filepath, string uploadfile);

        /// <summary>
        /// 上传单个文件 <4M 异步
        /// </summary>
        Task UploadFileSync(string root, string filepath, string uploadfile);

        /// <summary>
        /// 上传文件 不限制大小
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="filepath">要保存到dropbox上的文件路径 斜杠或反斜杠都可以</param>
        /// <param name="uploadfile">要上传的本地文件</param>
        HttpSendResult ChunkedUploadFile(string root, string filepath, string uploadfile, bool isContinue);

        /// <summary>
        /// 上传文件 不限制大小 异步
        /// </summary>
        Task ChunkedUploadFileAsync(string root, string filepath, string uploadfile, bool isContinue);

        /// <summary>
        /// 上传文件夹
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="dropboxDirectory">dropbox目标目录</param>
        /// <param name="localDirectory">本地被上传目录</param>
        /// isContinue 是否是先从断开dropbox连接时下载的(如果之前存在文件暂时保存的话)
        void ChunkedUpLoadDirecroryAsync(string root, string dropboxDirectory, string localDirectory, bool isContinue);


        /// <summary>
        /// 下载整个文件夹
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="dropboxDirectory">dropbox目标目录</param>
        /// <param name="localDirectory">本地被上传到的目录</param>
        void DownLoadDirecrorySync(string root, string dropboxDirectory, string localDirectory);


        /// <summary>
        /// 上传文件夹
        /// </summary>
        /// <param name="root">沙箱的名字 dropbox或sandbox</param>
        /// <param name="dropboxDirectory">dropbox目标目录</param>
        /// <param name="localDirectory">本地被上传目录</param>
        void UpLoadDirecrorySync(string root, string dropboxDirectory, string localDirectory);


        /// <summary>
        /// 取消异步传输
        /// </summary>
        void CancelAnsyFile();

        /// <summary>
        /// 是否步骤1：，点击登录
        /// </summary>
        bool IsLogin(string account);
        void ClearSession();

        /// <summary>
        /// 每传输4M发生一次
        /// </summary>
        event EventHandler<HttpSendProgressEventArgs> HttpSendProgress;

        /// <summary>
        /// 交互完成后发生
        /// </summary>
        event EventHandler<HttpSendResult> HttpSendComplete;

        event EventHandler SessionCleared;


        void ResetEvent();
    }

}
