/*
 * Plain data types for register enumerations: a value with a name and a list of dynamic map
 * entries, each naming a domain with an optional min and max, plus the settings for a register
 * group.
 */
using System.Collections.Generic;

namespace Common
{
    public class DynMapEntry
    {
        public DynMapEntry(string domainName, int stdDomainMin = 0, int stdDomainMax = 0)
        {
            this.domainName = domainName;
            this.stdDomainMin = stdDomainMin;
            this.stdDomainMax = stdDomainMax;
        }

        /// <summary>
        /// Lets an entry be used wherever a string is expected, yielding its domainName; converting
        /// a null entry throws NullReferenceException.
        /// </summary>
        public static implicit operator string(DynMapEntry de)
        {
            return de.domainName;
        }

        public string domainName;
        public int stdDomainMin;
        public int stdDomainMax;
    }

    public class DevRegEnumPair
    {
        public DevRegEnumPair()
        {
            val = 0;
            name = "unknown";
            dynmapEntries = new List<DynMapEntry>();
        }

        /// <summary>
        /// Rejects a null name but stores dme as given, so dynmapEntries can be null here, unlike
        /// after the parameterless constructor.
        /// </summary>
        public DevRegEnumPair(int val, string name, List<DynMapEntry> dme)
        {
            this.val = val;
            this.name = name ?? throw new System.ArgumentNullException(nameof(name));
            dynmapEntries = dme;
        }

        public int val;
        public string name;
        public List<DynMapEntry> dynmapEntries;
    }

    public class RegisterGroupData
    {
        /// <summary>
        /// protecting is left at its default of false.
        /// </summary>
        public RegisterGroupData()
        {
            name = "unknown";
            autorefresh = false;
            grouping = false;
        }

        public RegisterGroupData(string name, bool autorefresh, bool grouping, bool protecting)
        {
            this.name = name;
            this.autorefresh = autorefresh;
            this.grouping = grouping;
            this.protecting = protecting;
        }

        public string name;
        public bool autorefresh;
        public bool grouping;
        public bool protecting;
    }
}
