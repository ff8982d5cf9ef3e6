/*
 * Describes one device register for XML serialization: id, group, par and accType are written as
 * attributes and the other public fields as elements. Every property is marked XmlIgnore, so the
 * serializer reads and writes the fields directly. Code that sets values through the properties
 * gets the DotPlace scaling in the DefaultVal, MinVal and MaxVal setters, which loading from XML
 * bypasses. GroupPar joins group and par into one key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common
{
    public class DeviceRegister
    {
        [XmlAttribute()]
        public int id;
        [XmlAttribute()]
        public string group;
        [XmlAttribute()]
        public string par;
        public string parName;
        public string parDescription;
        /// <summary>
        /// Holds the value after DotPlace scaling when set through MinVal or MaxVal, but the value
        /// exactly as written in the XML when filled by the serializer.
        /// </summary>
        public float minVal;
        public float maxVal;
        /// <summary>
        /// This second range is stored as given, with no DotPlace scaling, unlike minVal and
        /// maxVal.
        /// </summary>
        public float minVal46;
        public float maxVal46;
        [XmlAttribute()]
        public AccessType accType;
        public string parType;
        public string extendedParType;
        public string defaultVal;
        /// <summary>
        /// Number of decimal places used to scale the values handed to the DefaultVal, MinVal and
        /// MaxVal setters; zero means no scaling.
        /// </summary>
        public int dotPlace;
        public string unitsSI;
        public bool isSigned;
        public bool inRunningMod;
        public bool has46Range;
        /// <summary>
        /// The properties hand out this same list instance, so changes made through them affect
        /// this register.
        /// </summary>
        public List<DevRegEnumPair> nonStdDomain;
        public List<DevRegEnumPair> nonStdDomainExt;
        public bool isDynamic;
        public int dynSubMap;
        public string subGroupName;

        [XmlIgnore()]
        public int DynSubMap
        {
            get
            {
                return dynSubMap;
            }
            set
            {
                dynSubMap = value;
            }
        }

        [XmlIgnore()]
        public bool IsDynamic
        {
            get
            {
                return isDynamic;
            }
            set
            {
                isDynamic = value;
            }
        }

        [XmlIgnore()]
        public List<DevRegEnumPair> NonStdDomain
        {
            get
            {
                return nonStdDomain;
            }
            set
            {
                nonStdDomain = value;
            }
        }

        [XmlIgnore()]
        public bool Has46Range
        {
            get
            {
                return has46Range;
            }
            set
            {
                has46Range = value;
            }
        }

        [XmlIgnore()]
        public bool InRunningMod
        {
            get
            {
                return inRunningMod;
            }
            set
            {
                inRunningMod = value;
            }
        }

        [XmlIgnore()]
        public bool IsSigned
        {
            get
            {
                return isSigned;
            }
            set
            {
                isSigned = value;
            }
        }

        [XmlIgnore()]
        public string UnitsSI
        {
            get
            {
                return unitsSI;
            }
            set
            {
                unitsSI = value;
            }
        }

        [XmlIgnore()]
        public int DotPlace
        {
            get
            {
                return dotPlace;
            }
            set
            {
                dotPlace = value;
            }
        }

        [XmlIgnore()]
        public string DefaultVal
        {
            get
            {
                return defaultVal;
            }
            set
            {
                // DotPlace must be set before this setter runs, since the setter reads its current
                // value; with the default of zero the text is stored unchanged. Otherwise the text
                // is parsed as a float, rounded to a whole number (midpoint to even), shifted
                // DotPlace places right and rounded to DotPlace decimals. So DotPlace 2 with
                // "1234" gives "12.34", and DotPlace 1 with "12.5" rounds to 12 and gives "1.2".
                // Text that float.Parse rejects throws, and a DotPlace below zero or above 15
                // makes Math.Round throw.
                if (DotPlace == 0)
                    defaultVal = value;
                else
                    defaultVal = System.Math.Round(System.Math.Round(float.Parse(value)) * (float)System.Math.Pow(10,-DotPlace),DotPlace).ToString();
            }
        }

        [XmlIgnore()]
        public string ParType
        {
            get
            {
                return parType;
            }
            set
            {
                parType = value;
            }
        }

        [XmlIgnore()]
        public AccessType AccType
        {
            get
            {
                return accType;
            }
            set
            {
                accType = value;
            }
        }

        [XmlIgnore()]
        public float MaxVal46
        {
            get
            {
                return maxVal46;
            }
            set
            {
                maxVal46 = value;
            }
        }

        [XmlIgnore()]
        public float MinVal46
        {
            get
            {
                return minVal46;
            }
            set
            {
                minVal46 = value;
            }
        }

        [XmlIgnore()]
        public float MaxVal
        {
            get
            {
                return maxVal;
            }
            set
            {
                // Uses the same scaling as DefaultVal but on a float: with DotPlace 3, a value of
                // 1500 becomes 1.5. The getter returns the scaled value, so reading MaxVal and
                // assigning it back scales it a second time.
                if (DotPlace == 0)
                    maxVal = value;
                else
                    maxVal = (float)System.Math.Round(System.Math.Round(value) * (float)System.Math.Pow(10, -DotPlace), DotPlace);
            }
        }

        [XmlIgnore()]
        public float MinVal
        {
            get
            {
                return minVal;
            }
            set
            {
                // Scaled the same way as MaxVal, so DotPlace must likewise be set first.
                if (DotPlace == 0)
                    minVal = value;
                else
                    minVal = (float)System.Math.Round(System.Math.Round(value) * (float)System.Math.Pow(10, -DotPlace), DotPlace);
            }
        }

        [XmlIgnore()]
        public string ParDescription
        {
            get
            {
                return parDescription;
            }
            set
            {
                parDescription = value;
            }
        }

        [XmlIgnore()]
        public string ParName
        {
            get
            {
                return parName;
            }
            set
            {
                parName = value;
            }
        }

        [XmlIgnore()]
        public string Par
        {
            get
            {
                return par;
            }
            set
            {
                par = value;
            }
        }

        [XmlIgnore()]
        public string Group
        {
            get
            {
                return group;
            }
            set
            {
                group = value;
            }
        }

        [XmlIgnore()]
        public string GroupPar
        {
            get
            {
                // The parts are joined with a dot, so group "A" and par "7" give "A.7"; a null
                // part is concatenated as empty text.
                return group + "." + par;
            }
        }

        [XmlIgnore()]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        [XmlIgnore()]
        public string ExtendedParType
        {
            get
            {
                return extendedParType;
            }

            set
            {
                extendedParType = value;
            }
        }
        [XmlIgnore()]
        public List<DevRegEnumPair> NonStdDomainExt
        {
            get
            {
                return nonStdDomainExt;
            }

            set
            {
                nonStdDomainExt = value;
            }
        }

        [XmlIgnore]
        public string SubGroupName
        {
            get
            {
                return subGroupName;
            }

            set
            {
                subGroupName = value;
            }
        }
    }
}
