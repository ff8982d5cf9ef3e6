/*
 * Picks a map name from device register values. Each condition line holds a list of "TYPE:number"
 * tests that must all pass, and Resolve returns the result of the first line that matches, in the
 * order the lines were appended. The tests compare Reg3015 or Reg3016 of a DeviceIdRegs against
 * the number. Malformed tests throw, with mapName in the message.
 */
using System;
using System.Collections.Generic;

namespace Common
{ 
    public class ParameterMap
    {
        private List<ParameterMapCondition> conditions;
        public string mapName;

        public ParameterMap(string mapName)
        {
            this.conditions = new List<ParameterMapCondition>();
            this.mapName = mapName;
        }

        /// <summary>
        /// Testing within a line stops at the first failing test, so a malformed test later in that
        /// line never throws. A line with no tests matches at once, and when no line matches the
        /// result is an empty string.
        /// </summary>
        public string Resolve(DeviceIdRegs regs)
        {
            string resultMap = "";

            foreach(ParameterMapCondition cs in conditions)
            {
                bool andMatch = true;
                foreach(string s in cs.AndCondtions)
                {
                    if(!EvaluateSingleCondition(s,regs))
                    {
                        andMatch = false;
                        break;
                    }
                }
                if(andMatch)
                {
                    return cs.result;
                }
            }
            return resultMap;
        }
        
        /// <summary>
        /// Splits on ':' and needs exactly two parts, so "POW_LT:500" is true when Reg3015 is below
        /// 500. The type name is matched case-sensitively, and a non-integer number makes
        /// Int32.Parse throw.
        /// </summary>
        private bool EvaluateSingleCondition(string item, DeviceIdRegs regs)
        {
            string[] tokens = item.Split(':');
            if (tokens.Length != 2)
            {
                throw new Exception("XML map expressions in map["+mapName+"] - invalid numebr of : separators");
            }
            string type = tokens[0];
            int condVal = Int32.Parse(tokens[1]);
            switch (type)
            {
                case "POW_LT":
                    {
                        if (regs.Reg3015 < condVal)
                            return true;
                        return false;
                    }
                case "POW_GTE":
                    {
                        if (regs.Reg3015 >= condVal)
                            return true;
                        return false;
                    }

                case "VOL_LT":
                    {
                        if (regs.Reg3016 < condVal)
                            return true;
                        return false;
                    }
                case "VOL_GTE":
                    {
                        if (regs.Reg3016 >= condVal)
                            return true;
                        return false;
                    }

                default:
                    throw new Exception("XML map expressions in map["+mapName+"] - unknown condition variable:"+type);
            }

        }

        public void AppendConditionLine(ParameterMapCondition cl)
        {
            conditions.Add(cl);
        }
 
    }

    public class ParameterMapCondition
    {
        public List<string> AndCondtions;
        public string result;

        public ParameterMapCondition()
        {
            AndCondtions = new List<string>();
        }

    }




}
