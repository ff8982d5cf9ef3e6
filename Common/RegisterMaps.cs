/*
 * Turns each register map XML file into a FamilyMap, and later matches a device's id registers
 * against these maps. Load reads the root's name and code, then the groups, the enum domains with
 * their dyn ranges, the map conditions in file order and the register sets. Each register gets the
 * family's domains by its type names. Apply picks the first map whose Code equals Reg3000 and
 * resolves a set name through its ParameterMap. Only when both succeed does it write the family,
 * registers and groups into the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// One family's register map file (RegisterMaps/*.xml): its Reg3000 code, groups, enum
    /// domains, the parameter map choosing a register set, and the register sets.
    /// </summary>
    public class FamilyMap
    {
        public DeviceFamily Family;
        public int Code;
        public Dictionary<string, RegisterGroupData> Groups = new Dictionary<string, RegisterGroupData>();
        public Dictionary<string, List<DevRegEnumPair>> Domains = new Dictionary<string, List<DevRegEnumPair>>();
        public ParameterMap Map;
        /// <summary>Register sets by name, each in file order (a group's registers together).</summary>
        public Dictionary<string, List<DeviceRegister>> Sets = new Dictionary<string, List<DeviceRegister>>();

        /// <summary>
        /// Built once for all files, because serializers made with overrides are not cached by the
        /// framework and each new one would generate fresh code.
        /// </summary>
        private static readonly XmlSerializer regSerializer = MakeRegSerializer();

        // The domain lists are filled from the family's domains by parType/extendedParType, not
        // read from the register's XML.
        private static XmlSerializer MakeRegSerializer()
        {
            var ov = new XmlAttributeOverrides();
            ov.Add(typeof(DeviceRegister), "nonStdDomain", new XmlAttributes { XmlIgnore = true });
            ov.Add(typeof(DeviceRegister), "nonStdDomainExt", new XmlAttributes { XmlIgnore = true });
            return new XmlSerializer(typeof(DeviceRegister), ov);
        }

        public static FamilyMap Load(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            // Enum.Parse and int.Parse throw on an unknown family name or on a missing or
            // non-numeric code, so one bad file stops LoadRegisterMaps.
            var fm = new FamilyMap
            {
                Family = (DeviceFamily)Enum.Parse(typeof(DeviceFamily), root.GetAttribute("name")),
                Code = int.Parse(root.GetAttribute("code"))
            };
            fm.Map = new ParameterMap(fm.Family.ToString());

            // A later group with the same key replaces the earlier one; each flag is true only for
            // the exact text "true".
            foreach (XmlElement g in root.SelectNodes("groups/group"))
                fm.Groups[g.GetAttribute("key")] = new RegisterGroupData(g.GetAttribute("name"),
                    g.GetAttribute("autorefresh") == "true", g.GetAttribute("grouping") == "true",
                    g.GetAttribute("protecting") == "true");

            foreach (XmlElement d in root.SelectNodes("domains/domain"))
            {
                var pairs = new List<DevRegEnumPair>();
                foreach (XmlElement it in d.SelectNodes("item"))
                {
                    var dme = new List<DynMapEntry>();
                    foreach (XmlElement dyn in it.SelectNodes("dyn"))
                        dme.Add(new DynMapEntry(dyn.GetAttribute("domain"), Num(dyn, "min"), Num(dyn, "max")));
                    pairs.Add(new DevRegEnumPair(int.Parse(it.GetAttribute("val")), it.GetAttribute("name"), dme));
                }
                fm.Domains[d.GetAttribute("name")] = pairs;
            }

            foreach (XmlElement c in root.SelectNodes("map/condition"))
            {
                var cond = new ParameterMapCondition { result = c.GetAttribute("result") };
                // Commas split the and attribute and empty parts are dropped, e.g. "a,,b" gives a
                // and b; a missing attribute gives no parts.
                cond.AndCondtions.AddRange(c.GetAttribute("and").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                fm.Map.AppendConditionLine(cond);
            }

            foreach (XmlElement s in root.SelectNodes("set"))
            {
                var regs = new List<DeviceRegister>();
                foreach (XmlElement r in s.SelectNodes("DeviceRegister"))
                {
                    var dr = (DeviceRegister)regSerializer.Deserialize(new XmlNodeReader(r));
                    // A missing description becomes empty text instead of null.
                    dr.parDescription = dr.parDescription ?? "";
                    // Registers of type std get no domain; a type with no matching domain leaves
                    // the list as deserialized.
                    if (dr.parType != "std" && fm.Domains.TryGetValue(dr.parType, out var dom))
                        dr.nonStdDomain = dom;
                    if (!string.IsNullOrEmpty(dr.extendedParType) && fm.Domains.TryGetValue(dr.extendedParType, out var ext))
                        dr.nonStdDomainExt = ext;
                    regs.Add(dr);
                }
                // A later set with the same name replaces the earlier one.
                fm.Sets[s.GetAttribute("name")] = regs;
            }
            return fm;
        }

        private static int Num(XmlElement e, string attr)
        {
            // An absent attribute gives 0; a present non-numeric one throws FormatException.
            return e.HasAttribute(attr) ? int.Parse(e.GetAttribute(attr)) : 0;
        }

        /// <summary>
        /// Fills the device's family, registers and groups from its id registers; false when no
        /// map has its Reg3000 code or the map names no known register set.
        /// </summary>
        public static bool Apply(IEnumerable<FamilyMap> maps, DeviceData dev, DeviceIdRegs idRegs)
        {
            // The first match wins, so when two files share a code, the one whose path sorts first
            // in LoadRegisterMaps is used.
            FamilyMap fm = maps.FirstOrDefault(m => m.Code == idRegs.Reg3000);
            if (fm == null || !fm.Sets.TryGetValue(fm.Map.Resolve(idRegs), out var set))
                return false;
            // The device changes only after both the map and the set are found, so a false result
            // leaves it untouched.
            dev.IdRegsVals = idRegs;
            dev.DevFamily = fm.Family;
            // ToDictionary throws ArgumentException when a set holds two registers with the same
            // id.
            dev.RegistersInfo = set.ToDictionary(r => r.id);
            // A new dictionary, so adding or removing keys on one device leaves the map's own
            // Groups unchanged.
            dev.groupsInfo = new Dictionary<string, RegisterGroupData>(fm.Groups);
            return true;
        }
    }
}
