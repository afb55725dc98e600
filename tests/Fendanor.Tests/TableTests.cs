/*
 * Checks the mahjong-table side of TerminalHelper and TerminalCommands. Outgoing commands are read
 * back as the single line each one writes to DX.txt. Incoming replies are written as a request
 * file for terminal 3 with the header "MJ   M08", fetched with GetRequest and passed to
 * ExecTableInfo. The tests then assert the isLock flag and other rows of housebind, the events
 * raised through TerminalCommands' static delegates and the instance OnTableFeedback event, and
 * any acknowledgement written back to DX.txt.
 */
using System;
using System.Collections.Generic;
using Fendanor.Data;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 麻将机：TerminalCommands 的指令写成 DX.txt 的一行，麻将机的回复经 ExecTableInfo 交给 MessageHandle
    /// </summary>
    public class TableTests
    {
        private readonly TerminalHelper th;
        /// <summary>
        /// Commands need no setup of their own; they write to the TXT directory that
        /// TerminalData.Setup prepared.
        /// </summary>
        private readonly TerminalCommands tc = new TerminalCommands();

        public TableTests()
        {
            // The database and the TXT directory are rebuilt before the helper is created, so
            // every test starts with table 8 bound to machine M08.
            TerminalData.Setup();
            th = new TerminalHelper();
        }

        /// <summary>
        /// 发出一条指令，返回 DX.txt 的内容
        /// </summary>
        private static string Send(Action command)
        {
            command();
            // TrimEnd drops the line ending that follows the written frame.
            return TerminalData.Read("DX.txt").TrimEnd();
        }

        /// <summary>
        /// X 客户端把麻将机 M08 的回复写成请求文件，程序交给 ExecTableInfo
        /// </summary>
        private void Reply(string frame)
        {
            // Request file 3 holds the header line naming machine M08 and then the raw frame;
            // ExecTableInfo receives the parsed lines and the same file number.
            th.ExecTableInfo(TerminalData.Request(th, 3, "MJ   M08", frame), 3);
        }

        private static string IsLock()
        {
            return Db.Scalar("select isLock from housebind where tmCode='M08'");
        }

        [Fact]
        public void TableCommandsGoOutAsOneDxLine()
        {
            // Each frame is the sender "001", the machine code and the hex command, with no line
            // ending once trimmed.
            Assert.Equal("001 M08 AA01", Send(() => tc.Lock("M08")));
            Assert.Equal("001 M08 AA06", Send(() => tc.UnLock("M08")));
            Assert.Equal("001 M08 AA01", Send(() => tc.DelayLock("M08")));
            // 130 comes out as 01 and 1E, that is 1 and 30 in two hex bytes, and 45 as 00 and 2D
            // (0 and 45).
            Assert.Equal("001 M08 AA02011E", Send(() => tc.AdminSetTime("M08", 130)));
            Assert.Equal("001 M08 AA03002D", Send(() => tc.WaiterSetTime("M08", 45)));
            Assert.Equal("001 M08 AA08", Send(() => tc.QueryState("M08")));
            Assert.Equal("001 M08 AA0F", Send(() => tc.QueryFault("M08")));
            Assert.Equal("001 M08 AA0D", Send(() => tc.QueryHistory("M08")));
            Assert.Equal("001 M08 AA0E", Send(() => tc.ClearHistory("M08")));
            Assert.Equal("001 M08 AA18", Send(() => tc.ClearHost("M08")));
            // The seal number travels as its ASCII bytes in hex (41 42 31 32 for "AB12"), padded
            // with 34 zeros.
            Assert.Equal("001 M08 AA0B41423132" + "".PadRight(34, '0'), Send(() => tc.SetSealNO("M08", "AB12")));
            Assert.Equal("001 M08 AA09000004D2", Send(() => tc.SetPassword("M08", "1234")));
            // A two-digit password is expected to produce the same frame as "1234".
            Assert.Equal("001 M08 AA09000004D2", Send(() => tc.SetPassword("M08", "12")));
            Assert.Equal("001 M08 AA0C", Send(() => tc.AntiCheating("M08")));
            Assert.Equal("001 M08 AA10", Send(() => tc.Call("M08")));
            // With LockDelayTime 5, DelayLock becomes a timed AA02 frame carrying 00 05 instead of
            // a plain lock.
            ConfigService.LockDelayTime = 5;
            Assert.Equal("001 M08 AA020005", Send(() => tc.DelayLock("M08")));

            // With the table marked intelligent, lock, delayed lock and unlock switch to AA04 and
            // AA05; timing and state queries keep their codes.
            Db.Exec("update housebind set isIntelligent=1");
            Assert.Equal("001 M08 AA04", Send(() => tc.Lock("M08")));
            Assert.Equal("001 M08 AA04", Send(() => tc.DelayLock("M08")));
            Assert.Equal("001 M08 AA05", Send(() => tc.UnLock("M08")));
            Assert.Equal("001 M08 AA02011E", Send(() => tc.AdminSetTime("M08", 130)));
            Assert.Equal("001 M08 AA08", Send(() => tc.QueryState("M08")));
        }

        [Fact]
        public void TableRepliesUpdateTheBindingAndRaiseEvents()
        {
            List<string> feedback = new List<string>();
            List<string> success = new List<string>();
            List<string> tips = new List<string>();
            List<string> rooms = new List<string>();
            string seal = null;
            string call = null;
            // These handlers are static and shared by every TerminalCommands user, so they are
            // cleared in the finally block to keep them out of later tests.
            TerminalCommands.OnTableFeedback = e => feedback.Add(e.msg);
            TerminalCommands.OnTableCommandSuccess = e => success.Add(e.msg);
            TerminalCommands.OnTableTipMessage = e => tips.Add(e.msg);
            TerminalCommands.OnTableAnti = e => seal = e.msg;
            TerminalCommands.OnTableCallService = e => call = e.msg;
            th.OnTableFeedback += (s, e) => rooms.Add(e.Data);
            // A limit of 3 makes the third consecutive host reported by AA17 raise the tip message
            // checked below.
            ConfigService.PlayHostLimit = 3;
            try
            {
                // AA01 and AA02 leave the table locked and AA06 unlocks it; the AA08 state replies
                // set isLock from the state they report.
                Reply("AA01");
                Assert.Equal("1", IsLock());
                Reply("AA06");
                Assert.Equal("0", IsLock());
                Reply("AA02");
                Assert.Equal("1", IsLock());
                Reply("AA0802");
                Assert.Equal("0", IsLock());
                Reply("AA08010105");
                Assert.Equal("1", IsLock());
                Reply("AA18");
                // One feedback text per reply so far, and the success codes 0 to 4 track lock,
                // unlock, timing, the two state replies and clearing.
                Assert.Equal(new[] { "包厢8上锁成功", "包厢8解锁成功", "包厢8授时成功", "包厢处于解锁状态", "包厢处于授时状态，剩余时间：15分钟", "包厢8清除成功" }, feedback);
                Assert.Equal(new[] { "0", "1", "2", "3", "3", "4" }, success);

                // AA14, AA15 and AA16 change the lock flag or raise a call and are echoed back
                // unchanged to DX.txt as acknowledgements.
                Reply("AA14");
                Assert.Equal("0", IsLock());
                Assert.Equal("001 M08 AA14", TerminalData.Read("DX.txt").TrimEnd());
                Reply("AA15");
                Assert.Equal("1", IsLock());
                Assert.Equal("001 M08 AA15", TerminalData.Read("DX.txt").TrimEnd());
                Reply("AA16");
                Assert.Equal("8 号呼叫服务", call);
                Assert.Equal("001 M08 AA16", TerminalData.Read("DX.txt").TrimEnd());

                // Fault type 02 is stored in housefault and puts room 8 into state 3; the fault is
                // acknowledged with a bare AA0A.
                Reply("AA0A020304050607");
                Assert.Equal("001 M08 AA0A", TerminalData.Read("DX.txt").TrimEnd());
                Assert.Equal("8,2,3", Db.Scalar("select concat(f.houseId,',',f.faultType,',',i.state) from housefault f join houseinfo i on i.houseId=f.houseId"));
                Reply("AA0C" + "41423132" + "".PadRight(34, '0'));
                Assert.Equal("AB12", seal);
                Reply("AA0D01020304");
                Reply("AA170203");
                Reply("AA170103");
                Assert.Equal("001 M08 AA17", TerminalData.Read("DX.txt").TrimEnd());
                // After the two AA17 reports the playhost row holds host 1, count 2, east 3 and
                // west 0.
                Assert.Equal("1,2,3,0", Db.Scalar("select concat(host,',',num,',',east,',',west) from playhost where houseId='8'"));
                Reply("AA99");
                // Index 6 is the AA0D text; the five replies from AA14 to AA0C added no feedback,
                // and an unknown code such as AA99 is reported as unparsed data.
                Assert.Equal(new[] { "包厢号：8\r\n理牌时间：12\r\n理牌次数：34", "未解析数据：AA99" }, feedback.GetRange(6, 2));
                Assert.Equal(new[] { "麻将机：8发生故障！\r\n故障类型：第一方推升", "包厢：8 已3连庄！", "包厢：8 已3连庄！" }, tips);
                // 15 replies were sent, and each raised OnTableFeedback once with room "8".
                Assert.Equal(15, rooms.Count);
                Assert.All(rooms, r => Assert.Equal("8", r));
            }
            finally
            {
                TerminalCommands.OnTableFeedback = null;
                TerminalCommands.OnTableCommandSuccess = null;
                TerminalCommands.OnTableTipMessage = null;
                TerminalCommands.OnTableAnti = null;
                TerminalCommands.OnTableCallService = null;
            }
        }

        [Fact]
        public void SortingTimeoutFaultIsOnlyAcknowledged()
        {
            // Fault type 01 is acknowledged without recording a fault or changing room 8's state.
            Reply("AA0A010000000000");
            Assert.Equal("001 M08 AA0A", TerminalData.Read("DX.txt").TrimEnd());
            Assert.Equal("0", Db.Scalar("select count(*) from housefault"));
            Assert.Equal("0", Db.Scalar("select state from houseinfo where houseId=8"));
        }
    }
}
