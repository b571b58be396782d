/*
 * Builds four dotted names from one given name, each "SERVICE." + that name + a fixed suffix, and
 * exposes them read-only. EgSDBIndVal is a separate holder whose fields match those suffixes by
 * name.
 */
using System;
using egapiWrap;

namespace EgSDB
{
    public class EgSDBIndName
    {
        public string Status { get { return m_srStatus; } }
        public string Run { get { return m_srRun; } }
        public string Error { get { return m_srError; } }
        public string Live { get { return m_srLive; } }

        private String m_srStatus = "";
        private String m_srRun = "";
        private String m_srError = "";
        private String m_srLive = "";

        public EgSDBIndName(string srMyName)
        {
            m_srStatus = "SERVICE." + srMyName + ".Status";
            m_srRun = "SERVICE." + srMyName + ".Run";
            m_srError = "SERVICE." + srMyName + ".Error";
            m_srLive = "SERVICE." + srMyName + ".Live";
        }

        /// <summary>
        /// Rebuilds all four names in place for a new name, using the constructor's pattern;
        /// changing one pattern alone would make the two disagree.
        /// </summary>
        public void ReSetEgSDBIndName(string srMyName)
        {
            m_srStatus = "SERVICE." + srMyName + ".Status";
            m_srRun = "SERVICE." + srMyName + ".Run";
            m_srError = "SERVICE." + srMyName + ".Error";
            m_srLive = "SERVICE." + srMyName + ".Live";
        }
    }

    public class EgSDBIndVal {
        public byte m_byStatus;
        public bool m_boRun;
        public bool m_boError;
        public uint m_dwLive;

        public EgSDBIndVal() { }
    }
}
