namespace Util
{
    /// <summary>
    /// The last instance created is the one Inst() returns; the tables and their manager are made
    /// with new and then reached through Inst().
    /// </summary>
    public abstract class CSingleton<T> where T : CSingleton<T>
    {
        private static T s_instance;

        public CSingleton()
        {
            s_instance = (T)this;
        }

        public static T Inst()
        {
            return s_instance;
        }
    }
}
