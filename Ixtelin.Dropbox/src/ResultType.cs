using System.Security.Permissions;

namespace Ixtelin.Dropbox
{
    public enum ResultType
    {
        None,
        Failed,
        Succeed,
        Canceled,
    }

    public enum AuthResult
    {
        None,

        /// <summary>
        /// 授权失败
        /// </summary>
        Failed,

        /// <summary>
        /// 授权成功
        /// </summary>
        Succeed,

        /// <summary>
        /// 授权被中断
        /// </summary>
        Canceled,
    }
}
