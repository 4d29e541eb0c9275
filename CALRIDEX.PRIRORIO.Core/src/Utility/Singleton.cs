/*
 * Lazily creates one shared T per closed type, using double-checked locking so that concurrent
 * first calls construct it only once.
 */
namespace CALRIDEX.PRIRORIO.Core.Utility
{
    /// <summary>
    /// 單例模式
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        private static object obj = new object();

        /// <summary>
        /// The private constructor means the class is used only through the static Instance.
        /// </summary>
        private Singleton() { }

        /// <summary>
        /// 實體
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (obj)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited.
                        if (instance == null)
                        {
                            instance = new T();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
