/*
 * Derives twelve dotted names of the form "SERVICE.<name>.<suffix>" from one name, and offers
 * EgSDBTagVal as a holder for four of their values. The constructor sets the names, and
 * ReSetEgSDBTagName can rebuild them later. The getters only return the stored strings, so the
 * names change only through those two paths. Nothing in these types links a name to its value.
 */
using System;
using egapiWrap;

namespace EgSDB
{
    public class EgSDBTagName
    {
        public String LastErr { get { return m_srLastErr; } }
        public String AutoRun { get { return m_srAutoRun; } }
        public String FragmentSize { get { return m_srFragmentSize; } }
        public String FileFreeSize { get { return m_srFileFreeSize; } }
        public String FormatNumber { get { return m_srFormatNumber; } }
        public String AddPointer { get { return m_srAddPointer; } }
        public String FileCount { get { return m_srFileCount; } }
        public String CapacitySize { get { return m_srCapacitySize; } }
        public String CapacityFreeSize { get { return m_srCapacityFreeSize; } }
        public String StorePath { get { return m_srStorePath; } }
        public String MeasureCount { get { return m_srMeasureCount; } }
        public String TotalRecTime { get { return m_srTotalRecTime; } }

        /// <summary>
        /// Only this field has an initializer; the others stay null until the constructor runs,
        /// though the constructor sets every one.
        /// </summary>
        private String m_srLastErr = "";
        private String m_srAutoRun;
        private String m_srFragmentSize;
        private String m_srFileFreeSize;
        private String m_srFormatNumber;
        private String m_srAddPointer;
        private String m_srFileCount;
        private String m_srCapacitySize;
        private String m_srCapacityFreeSize;
        private String m_srStorePath;
        private String m_srMeasureCount;
        private String m_srTotalRecTime;

        /// <summary>
        /// For srMyName "A", LastErr becomes "SERVICE.A.LastErr" and TotalRecTime becomes
        /// "SERVICE.A.TotalRecTime".
        /// </summary>
        public EgSDBTagName(String srMyName)
        {
            m_srLastErr = "SERVICE." + srMyName + ".LastErr";
            m_srAutoRun = "SERVICE." + srMyName + ".AutoRun";
            m_srFragmentSize = "SERVICE." + srMyName + ".FragmentSize";
            m_srFileFreeSize = "SERVICE." + srMyName + ".FileFreeSize";
            m_srFormatNumber = "SERVICE." + srMyName + ".FormatNumber";
            m_srAddPointer = "SERVICE." + srMyName + ".AddPointer";
            m_srFileCount = "SERVICE." + srMyName + ".FileCount";
            m_srCapacitySize = "SERVICE." + srMyName + ".CapacitySize";
            m_srCapacityFreeSize = "SERVICE." + srMyName + ".CapacityFreeSize";
            m_srStorePath = "SERVICE." + srMyName + ".StorePath";
            m_srMeasureCount = "SERVICE." + srMyName + ".MeasureCount";
            m_srTotalRecTime = "SERVICE." + srMyName + ".TotalRecTime";
        }

        /// <summary>
        /// Repeats the constructor's twelve assignments so the same object can be pointed at
        /// another name; the patterns here and in the constructor must stay identical.
        /// </summary>
        public void ReSetEgSDBTagName(String srMyName)
        {
            m_srLastErr = "SERVICE." + srMyName + ".LastErr";
            m_srAutoRun = "SERVICE." + srMyName + ".AutoRun";
            m_srFragmentSize = "SERVICE." + srMyName + ".FragmentSize";
            m_srFileFreeSize = "SERVICE." + srMyName + ".FileFreeSize";
            m_srFormatNumber = "SERVICE." + srMyName + ".FormatNumber";
            m_srAddPointer = "SERVICE." + srMyName + ".AddPointer";
            m_srFileCount = "SERVICE." + srMyName + ".FileCount";
            m_srCapacitySize = "SERVICE." + srMyName + ".CapacitySize";
            m_srCapacityFreeSize = "SERVICE." + srMyName + ".CapacityFreeSize";
            m_srStorePath = "SERVICE." + srMyName + ".StorePath";
            m_srMeasureCount = "SERVICE." + srMyName + ".MeasureCount";
            m_srTotalRecTime = "SERVICE." + srMyName + ".TotalRecTime";
        }
    }

    /// <summary>
    /// Holds values for four of the twelve names: LastErr, AutoRun, MeasureCount and TotalRecTime.
    /// </summary>
    public class EgSDBTagVal
    {
        public int m_inLastErr;
        /// <summary>
        /// AutoRun starts true, unlike the other fields, which start at zero.
        /// </summary>
        public bool m_boAutoRun = true;
        public int m_inMeasureCount;
        public double m_doTotalRecTime;

        public EgSDBTagVal() { }
    }
}
