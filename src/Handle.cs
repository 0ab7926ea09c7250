using System.Collections.Generic;

namespace TentacleUprising
{
    /// <summary>
    /// Syntactic sugar
    /// 
    /// Its essentially a wrapper around a string, that ensures duplicates
    /// are never created for them. You'll notice that calling GetHandle
    /// with the same string twice will yield the same Handle object.
    /// 
    /// This will be used all around the framework in place of serial ints.
    /// </summary>
    public class Handle
    {
        public string Name
        {
            get { return m_name; }
        }

        protected Handle()
        {
        }

        protected Handle(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Returns null for null or empty names. Otherwise the same name always yields the same
        /// instance, so Handles compare by reference.
        /// </summary>
        public static Handle GetHandle(string name)
        {
            Handle handle = null;
            if (name != null && name != "")
            {
                try
                {
                    handle = s_handles[name];
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    handle = new Handle(name);
                    s_handles[name] = handle;
                }
            }
            return handle;
        }

        protected string m_name;
        /// <summary>
        /// Shared static cache with no locking.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, Handle> s_handles = new System.Collections.Generic.Dictionary<string, Handle>();
    }
}
