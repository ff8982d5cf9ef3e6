/*
 * Holds six integer register values, each behind a plain get/set property, filled either from six
 * separate integers or from an array of message data read in a fixed order. ParameterMap.Resolve
 * reads Reg3015 and Reg3016 from an instance to pick a map name.
 */
namespace Common
{
    public class DeviceIdRegs
    {
        private int reg3000;
        private int reg3004;
        private int reg3006;
        private int reg3015;
        private int reg3016;
        private int reg3017;


        public int Reg3000
        {
            get
            {
                return reg3000;
            }

            set
            {
                reg3000 = value;
            }
        }

        public int Reg3004
        {
            get
            {
                return reg3004;
            }

            set
            {
                reg3004 = value;
            }
        }

        public int Reg3006
        {
            get
            {
                return reg3006;
            }

            set
            {
                reg3006 = value;
            }
        }

        public int Reg3015
        {
            get
            {
                return reg3015;
            }

            set
            {
                reg3015 = value;
            }
        }

        public int Reg3016
        {
            get
            {
                return reg3016;
            }

            set
            {
                reg3016 = value;
            }
        }

        public int Reg3017
        {
            get
            {
                return reg3017;
            }

            set
            {
                reg3017 = value;
            }
        }

        public DeviceIdRegs()
        {

        }

        /// <summary>
        /// Maps array positions 0 to 5 onto Reg3000, Reg3004, Reg3006, Reg3015, Reg3016 and Reg3017
        /// in that order, taking only the first entry of each element's val. The array must hold at
        /// least six non-null elements, each with a non-empty val, or the indexing throws. Any
        /// elements past index 5 are ignored.
        /// </summary>
        public DeviceIdRegs(MsgData[] regsVals)
        {
            this.reg3000 = regsVals[0].val[0];
            this.reg3004 = regsVals[1].val[0];
            this.reg3006 = regsVals[2].val[0];
            this.reg3015 = regsVals[3].val[0];
            this.reg3016 = regsVals[4].val[0];
            this.reg3017 = regsVals[5].val[0];
        }

        public DeviceIdRegs(int reg3000, int reg3004, int reg3006, int reg3015, int reg3016, int reg3017)
        {
            this.reg3000 = reg3000;
            this.reg3004 = reg3004;
            this.reg3006 = reg3006;
            this.reg3015 = reg3015;
            this.reg3016 = reg3016;
            this.reg3017 = reg3017;
        }
    }
}
