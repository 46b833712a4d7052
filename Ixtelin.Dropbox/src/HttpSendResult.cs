/*
 * Describes the outcome of an HTTP send as a result type, an error code, an HTTP status, a
 * description and a key string. A generic subclass adds a typed Data payload. Its copying
 * constructors carry all five fields over from an untyped result, so a plain result can be
 * rewrapped with data attached.
 */
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;


namespace Ixtelin.Dropbox
{
    public class HttpSendResult
    {
        /// <summary>
        /// A new instance is built on every read. Changing the properties of one returned object
        /// never alters a later Success.
        /// </summary>
        public static HttpSendResult Success
        {
            get
            {
                return new HttpSendResult(ResultType.Succeed, HttpSendErrorCode.Success, "", "");
            }
        }

        public ResultType status { get; set; }

        public HttpSendErrorCode nErrorCode { get; set; }

        public string strDescription { get; set; }

        public string OnlyKey { get; set; }

        public HttpStatusCode HttpStatusCode { get; set; }

        /// <summary>
        /// Sets the HTTP status to OK and both strings to empty. The status and nErrorCode
        /// properties keep their enum defaults.
        /// </summary>
        public HttpSendResult()
        {
            HttpStatusCode = HttpStatusCode.OK;
            strDescription = "";
            OnlyKey = "";
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so HttpStatusCode stays OK unless the
        /// five-argument overload is used.
        /// </summary>
        public HttpSendResult(ResultType type, HttpSendErrorCode nCode, string strDes, string onlykey)
            : this()
        {
            status = type;
            nErrorCode = nCode;
            strDescription = strDes;
            OnlyKey = onlykey;
        }

        public HttpSendResult(ResultType type, HttpSendErrorCode nCode, HttpStatusCode httpStateCode, string strDes, string onlykey)
            : this()
        {
            status = type;
            nErrorCode = nCode;
            strDescription = strDes;
            OnlyKey = onlykey;
            HttpStatusCode = httpStateCode;
        }
    }

    public class HttpSendResult<T> : HttpSendResult
    {
        public T Data { get; set; }

        public HttpSendResult() : base() { }

        /// <summary>
        /// Data alone marks success: the type is Succeed, the code is Success and both strings are
        /// empty.
        /// </summary>
        public HttpSendResult(T data)
            : base(ResultType.Succeed, HttpSendErrorCode.Success, "", "")
        {
            Data = data;
        }

        /// <summary>
        /// Copies every field except Data, which is left at default(T).
        /// </summary>
        public HttpSendResult(HttpSendResult baseResult)
            : base(baseResult.status, baseResult.nErrorCode, baseResult.HttpStatusCode, baseResult.strDescription, baseResult.OnlyKey) { }

        public HttpSendResult(HttpSendResult baseResult, T data)
            : base(baseResult.status, baseResult.nErrorCode, baseResult.HttpStatusCode, baseResult.strDescription, baseResult.OnlyKey) { Data = data; }

        public HttpSendResult(ResultType type, HttpSendErrorCode nCode, string strDes, string onlykey)
            : base(type, nCode, strDes, onlykey) { }

        public HttpSendResult(ResultType type, HttpSendErrorCode nCode, string strDes, string onlykey, T data)
            : base(type, nCode, strDes, onlykey) { Data = data; }
    }
}
