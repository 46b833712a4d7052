using System;

namespace Ixtelin.WPF.Library
{
    /// <summary>
    /// One shared instance of T, created on first use
    /// </summary>
    public static class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
