/*
 * Tests rule and value handling that needs no port: ParameterMap conditions over id registers,
 * DotPlace scaling in DeviceRegister, DeviceIdRegs built from read answers, and when MsgData keeps
 * a value. Map builds a ParameterMap from (result, clauses) pairs, appending each pair in order as
 * one line of ANDed clauses.
 */
using System;
using Common;
using Xunit;

namespace Common.Tests
{
    public class RulesTests
    {
        private static ParameterMap Map(params (string result, string[] clauses)[] lines)
        {
            var map = new ParameterMap("test");
            foreach (var (result, clauses) in lines)
            {
                // A line with no clauses has nothing that can fail, so it matches any device, as
                // withDefault shows.
                var c = new ParameterMapCondition { result = result };
                c.AndCondtions.AddRange(clauses);
                map.AppendConditionLine(c);
            }
            return map;
        }

        [Fact]
        public void ResolveTakesFirstMatchingConditionAndFallsBackToEmpty()
        {
            var map = Map(("small", new[] { "POW_LT:75", "VOL_LT:400" }),
                          ("big", new[] { "POW_GTE:75" }));
            // 40 with 230 meets both clauses of the first line. 110 fails POW_LT:75 but meets
            // POW_GTE:75. 40 with 400 fails VOL_LT:400, since 400 is not below 400, and also fails
            // the second line, so the result is empty.
            Assert.Equal("small", map.Resolve(new DeviceIdRegs(0, 0, 0, 40, 230, 0)));
            Assert.Equal("big", map.Resolve(new DeviceIdRegs(0, 0, 0, 110, 230, 0)));
            Assert.Equal("", map.Resolve(new DeviceIdRegs(0, 0, 0, 40, 400, 0)));

            var withDefault = Map(("big", new[] { "POW_GTE:75" }), ("any", new string[0]));
            Assert.Equal("any", withDefault.Resolve(new DeviceIdRegs(0, 0, 0, 40, 400, 0)));
        }

        [Theory]
        [InlineData("POW_LT")]
        [InlineData("XYZ:5")]
        [InlineData("POW_LT:abc")]
        public void ResolveThrowsOnBadClause(string clause)
        {
            var map = Map(("x", new[] { clause }));
            // A clause with no value, an unknown key or a value that is not a number throws on
            // Resolve rather than when the map is built; any exception type passes.
            Assert.ThrowsAny<Exception>(() => map.Resolve(new DeviceIdRegs()));
        }

        [Fact]
        public void DotPlaceScalesLimitsAndDefault()
        {
            var r = new DeviceRegister { DotPlace = 1 };
            // With DotPlace 1, raw values are scaled to one decimal: 505 becomes 50.5, -12.4
            // becomes -1.24 kept as -1.2, and "123" becomes 12.3.
            r.MaxVal = 505;
            r.MinVal = -12.4f;
            r.DefaultVal = "123";
            Assert.Equal(50.5f, r.MaxVal);
            Assert.Equal(-1.2f, r.MinVal);
            // Compared through ToString() under the current culture, so the decimal separator
            // matches the locale that runs the test.
            Assert.Equal((12.3).ToString(), r.DefaultVal);

            var plain = new DeviceRegister { DotPlace = 0 };
            // With DotPlace 0 nothing is scaled, and a default that is not a number is kept as
            // given.
            plain.DefaultVal = "abc";
            plain.MaxVal = 7.6f;
            Assert.Equal("abc", plain.DefaultVal);
            Assert.Equal(7.6f, plain.MaxVal);
        }

        [Fact]
        public void IdRegsTakeFirstWordOfEachReadInOrder()
        {
            var reads = new MsgData[6];
            ushort[] values = { 11, 12, 13, 90, 400, 7 };
            for (int i = 0; i < 6; i++)
                reads[i] = new MsgData("dev", "test", CommOperType.READ, i, 3000, 1) { val = new ushort[] { values[i], 99 } };
            // The six reads fill Reg3000, 3004, 3006, 3015, 3016 and 3017 by their position in the
            // array, not by their address field, which is 3000 in every read.
            var regs = new DeviceIdRegs(reads);
            Assert.Equal(new[] { 11, 12, 13, 90, 400, 7 },
                new[] { regs.Reg3000, regs.Reg3004, regs.Reg3006, regs.Reg3015, regs.Reg3016, regs.Reg3017 });
        }

        [Fact]
        public void WriteOrderCarriesItsValueAndReadDoesNot()
        {
            foreach (var op in new[] { CommOperType.WRITE, CommOperType.Write, CommOperType.ExternalControl })
                Assert.Equal("42", new MsgData("dev", "test", op, 1, 100, 1, 0, false, 42).Value);
            foreach (var op in new[] { CommOperType.READ, CommOperType.Read, CommOperType.RegularPolling })
            {
                var msg = new MsgData("dev", "test", op, 1, 100, 1, 0, false, 42);
                // Read kinds drop the value, so val stays null and Value is empty.
                Assert.Null(msg.val);
                Assert.Equal("", msg.Value);
            }
        }
    }
}
