using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtelin.Dropbox
{
    class IECookie
    {
        /// <summary>
        /// 使用Api函数，包括这几个： 
        /// FindFirstUrlCacheGroup, FindNextUrlCacheGroup, 
        /// DeleteUrlCacheGroup, FindFirstUrlCacheEntryA
        /// FindNextUrlCacheEntryA, DeleteUrlCacheEntryA
        /// </summary>
        /// <description>
        /// 1。dwFlags表示类型，用枚举类型的方法来表列出来，有CACHEGROUP_FLAG_FLUSHURL_ONDELETE,
        /// 2。dwFilter表示用来删除的类型，有CACHE_ENTRY. 指示内容类型,在字段 lpszSearchCondition中会有说明.   
        /// 3. lpSearchCondition:指示要搜索的类型. 缺省情况下为NULL, 不过可以搜索如"*.jpg"等等.   
        /// 4. dwSearchCondition:保留, 暂时必须置为0.
        /// 5.lpReserved:保留字段，必须设为IntPtr.Zero.
        /// 6.lpGroupId:一个64位数值用来表示组ID.
        /// 7 .lpszUrlSearchPattern:是字符串类型
        /// 8.lpFirstCacheEntryInfo:一个数据结构.
        /// 9. lpNextCacheEntryInfo    : 缓冲存储区. 
        /// 10. lpdwNextCacheEntryInfoBufferSize: 指定lpNextCacheEntryInfo的大小. 
        /// 11.GroupId:组ID.
        /// </description>
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "FindFirstUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheGroup(
            int dwFlags,
            int dwFilter,
            IntPtr lpSearchCondition,
            int dwSearchCondition,
            ref long lpGroupId,
            IntPtr lpReserved);
        
        //查找下一个或删除下一个Cache组条目
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "FindNextUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheGroup(
            IntPtr hFind,
            ref long lpGroupId,
            IntPtr lpReserved);
        //删除组
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "DeleteUrlCacheGroup",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheGroup(
            long GroupId,
            int dwFlags,
            IntPtr lpReserved);
        //检索第一个URl缓存条目
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "FindFirstUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheEntry(
            [MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            ref int lpdwFirstCacheEntryInfoBufferSize);
        //锁定下一个URL缓存条目
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "FindNextUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheEntry(
            IntPtr hFind,
            IntPtr lpNextCacheEntryInfo,
            ref int lpdwNextCacheEntryInfoBufferSize);
        //删除缓冲条目
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "DeleteUrlCacheEntryA",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheEntry(
            IntPtr lpszUrlName);
        //关闭缓存条目枚举
        [DllImport(@"wininet",
            SetLastError = true,
            EntryPoint = "FindCloseUrlCache",
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindCloseUrlCache(
            IntPtr hEnumHandle);
        //
        [DllImport(@"wininet",
        SetLastError = true,
        EntryPoint = "InternetSetOption")]
        public static extern bool InternetSetOption(
            IntPtr hInternet,
            int dwOption,
            IntPtr lpBuffer,
            int lpdwBufferLength);
        [STAThread]
        public static void ClearCookies(string strName)
        {
            int nEntrySize = 0;
            int ExpectdBufferSize = 0;
            IntPtr pNewCacheEntry = IntPtr.Zero;
            INTERNET_CACHE_ENTRY_INFOA ICEI;
            IntPtr hh = IntPtr.Zero;
            bool Next = false;
            //找第一个URL缓冲条目
            hh = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref nEntrySize);
            if ((hh == IntPtr.Zero) &&
                (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 259))
            {
                return;
            }
            //检测返回的bufferSize大小是否够
            ExpectdBufferSize = nEntrySize;
            pNewCacheEntry = System.Runtime.InteropServices.Marshal.AllocHGlobal(ExpectdBufferSize);
            hh = FindFirstUrlCacheEntry(null, pNewCacheEntry, ref nEntrySize);
            do
            {
                ICEI = (INTERNET_CACHE_ENTRY_INFOA)System.Runtime.InteropServices.Marshal.PtrToStructure(pNewCacheEntry, typeof(INTERNET_CACHE_ENTRY_INFOA));
                string name = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ICEI.lpszSourceUrlName);
                nEntrySize = ExpectdBufferSize;
                if (name.IndexOf(strName) >= 0)
                {
                    Next = DeleteUrlCacheEntry(ICEI.lpszSourceUrlName);
                }
                else
                {
                    Next = false;
                }
                if (!Next)
                {
                    Next = FindNextUrlCacheEntry(hh, pNewCacheEntry, ref nEntrySize);
                }
                if (!Next && (259 == System.Runtime.InteropServices.Marshal.GetLastWin32Error()))
                {
                    break;
                }
                else if (!Next)
                {
                    if (nEntrySize > ExpectdBufferSize)
                    {
                        ExpectdBufferSize = nEntrySize;
                        //pNewCacheEntry重新分配空间
                        pNewCacheEntry = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(
                            pNewCacheEntry, (System.IntPtr)ExpectdBufferSize);
                        Next = FindNextUrlCacheEntry(hh, pNewCacheEntry, ref nEntrySize);
                    }
                }
            } while (true);
            FindCloseUrlCache(hh);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pNewCacheEntry);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }


        public static void ShowCookies(string strName)
        {
            int nEntrySize = 0,
                ExpectdBufferSize = 0;
            IntPtr pNewCacheEntry = System.IntPtr.Zero;
            INTERNET_CACHE_ENTRY_INFOA ICEI;
            IntPtr hh = IntPtr.Zero;
            bool Next = false;
            //找第一个URL缓冲条目
            hh = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref nEntrySize);
            if ((hh == IntPtr.Zero) &&
                (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 259))
            { return; }
            //检测返回的bufferSize大小是否够
            ExpectdBufferSize = nEntrySize;
            pNewCacheEntry = System.Runtime.InteropServices.Marshal.AllocHGlobal(ExpectdBufferSize);
            hh = FindFirstUrlCacheEntry(null, pNewCacheEntry, ref nEntrySize);
            do
            {
                ICEI = (INTERNET_CACHE_ENTRY_INFOA)System.Runtime.InteropServices.Marshal.PtrToStructure(pNewCacheEntry, typeof(INTERNET_CACHE_ENTRY_INFOA));
                string name = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ICEI.lpszSourceUrlName);

                name.IndexOf(strName);
                nEntrySize = ExpectdBufferSize;
                Next = FindNextUrlCacheEntry(hh, pNewCacheEntry, ref nEntrySize);
                if (!Next && (259 == System.Runtime.InteropServices.Marshal.GetLastWin32Error()))
                { break; }
                else if (!Next)
                {
                    if (nEntrySize > ExpectdBufferSize)
                    {
                        ExpectdBufferSize = nEntrySize;
                        //pNewCacheEntry重新分配空间
                        pNewCacheEntry = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(
                            pNewCacheEntry, (System.IntPtr)ExpectdBufferSize);
                        Next = FindNextUrlCacheEntry(hh, pNewCacheEntry, ref nEntrySize);
                    }
                }
            }
            while (true);
            FindCloseUrlCache(hh);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pNewCacheEntry);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        

        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        //声明Url缓存条目结构
        //结构大小：32位进程80个字节，64位进程104个字节
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            public uint dwStructSize;   //The size of the INTERNET_CACHE_ENTRY_INFO structure, in bytes.
            public System.IntPtr lpszSourceUrlName; //A pointer to a null-terminated string that contains the name of the cache entry. This character string can be used as a URL for the InternetOpenUrl function.
            public System.IntPtr lpszLocalFileName; //A pointer to a null-terminated string that contains the full local path and file name of the cache entry. The full path can be used for file operations.
            public uint CacheEntryType;  //A DWORD that conatins the following flags that provide additional information about the entry.
            public uint dwUseCount;   //Not implemented. This member is reserved for future use.
            public uint dwHitRate;    //Not implemented. This member is reserved for future use.
            public uint dwSizeLow;    //The DWORD-type low part of the file size.
            public uint dwSizeHigh;   //The DWORD-type high part of the file size.
            public System.Runtime.InteropServices.FILETIME LastModifiedTime;   //A FILETIME structure that contains the time of the last modification, in Greenwich mean time (GMT) format. When the file is placed in the cache, this member is set to the value of the Last-Modified header sent from the remote host. If the header is not sent, the time is set to midnight January 1, 1970 (GMT)
            public System.Runtime.InteropServices.FILETIME ExpireTime;    //A FILETIME structure that contains the expiration time of the entry, in Greenwich mean time. Pre-fetched URLs will still have a valid expiration date to indicate how long they are valid in the cache. This member can be zero.
            public System.Runtime.InteropServices.FILETIME LastAccessTime; //A FILETIME structure that contains the time of the last access, in Greenwich mean time.
            public System.Runtime.InteropServices.FILETIME LastSyncTime;   //A FILETIME structure that contains the time of the last synchronization, in Greenwich mean time.在格林威治的时间里最后一次同步。 
            public System.IntPtr lpHeaderInfo;    //Not implemented. This member is reserved for future use.
            public uint dwHeaderInfoSize; //Not implemented. This member is reserved for future use.
            public System.IntPtr lpszFileExtension;   //A pointer to a null-terminated string that contains the file name extension used to retrieve the urlcache entry as a file. To retrieve a urlcach entry as a file, see GetUrlCacheEntryInfoEx.指向终止字符串的指针包含urlcach被检索为文本文件使用的文件名后缀。获取一个 urlcach 条目作为一个删除的文件，请参阅 GetUrlCacheEntryInfoEx
            public uint dwReserved;   //Not implemented. This member is reserved for future use.
            //Indicates how long the cached entry stays in the cache.显示多久缓存在缓存中 (shares dwReserved's place)
            public uint dwExemptDelta { get { return dwReserved; } }
        }


    }
}
