/*
 * Tests shop registration and cloud member sync against a fresh CloudServer for each test, which
 * xUnit disposes afterwards. NewMember builds members, SyncMembers switches sync on, and Share
 * posts records the way the service does. The MobileService queries are then checked against what
 * was posted. One test swaps in an HttpListener that fails after its first reply, to check that
 * member download stops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fendanor.Data;
using Fendanor.Model;
using Fendanor.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 店铺注册状态与会员云同步（RegisterService、MobileService），对着云端服务器的替身
    /// </summary>
    public class CloudTests : IDisposable
    {
        private readonly CloudServer cloud;
        private readonly MemberService memberService = new MemberService();
        private readonly MobileService mobile = new MobileService();

        public CloudTests()
        {
            Db.Reset();
            cloud = new CloudServer();
        }

        public void Dispose()
        {
            cloud.Dispose();
        }

        private static Member NewMember(string cardNo, string name, decimal money)
        {
            return new Member { cardNo = cardNo, pwd = "123456", name = name, gender = 1, birthday = new DateTime(1990, 5, 1), mobile = "1390000" + cardNo, regTime = DateTime.Today, state = 1, money = money, remark = "" };
        }

        /// <summary>
        /// Member sync stays off unless this runs, and the new value is read only after Init.
        /// </summary>
        private static void SyncMembers()
        {
            ConfigService.SetValue("memberSyncEnabled", "1");
            ConfigService.Init();
        }

        /// <summary>
        /// 像服务 AlraVan 那样把一条记录交给会员共享服务器
        /// </summary>
        private void Share(string action, params string[] fields)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                dict.Add(fields[i], fields[i + 1]);
            }
            ApiConfig.ApiHost = cloud.Url;
            Assert.Equal("1", JObject.Parse(ApiUtil.BuildPostRequest(dict, action))["Result"].ToString());
        }

        [Fact]
        public void RegStateIsRefusedByTheLicenceServer()
        {
            int days;
            string tip;
            // The cloud script refuses the shop's number: state 0, no days left, and the
            // unregistered tip.
            Assert.Equal(0, new RegisterService().GetRegState(ConfigService.ShopNum, out days, out tip));
            Assert.Equal(0, days);
            Assert.Equal("该店铺未注册，请联系软件供应商", tip);
        }

        [Fact]
        public void MembersSyncWithTheCloud()
        {
            SyncMembers();
            memberService.InsertMember(NewMember("0001", "张三", 100));
            // UploadAllMember marks local rows with isUpload 1. Member 0002 is uploaded without a
            // local row. The money change to 80 is read back from the cloud, and
            // GetAndUpdateMember writes it into the local table as 80.00; the same call also
            // creates 0002 locally.
            Assert.True(mobile.UploadAllMember());
            Assert.Equal("1", Db.Scalar("select isUpload from member where cardNo='0001'"));
            Assert.True(mobile.UploadMember(NewMember("0002", "李四", 50)));
            Member changed = memberService.GetMember("0001");
            changed.money = 80;
            Assert.True(mobile.UploadMember(changed));
            Assert.Equal(80m, mobile.GetMember("0001").money);
            Assert.Equal(80m, mobile.GetAndUpdateMember("0001", true).money);
            Assert.Equal("80.00", Db.Scalar("select money from member where cardNo='0001'"));
            Assert.True(mobile.GetAndUpdateMember("0002", true).id > 0);
            Assert.True(mobile.UpdateAllMember());
            Assert.Equal("李四", memberService.GetMember("0002").name);
            // After deletion, the cloud lookup gives a member with no card number rather than
            // null. GetAndUpdateMember gives null, and the local row is gone.
            Assert.True(mobile.DeleteMember("0002"));
            Assert.Null(mobile.GetMember("0002").cardNo);
            Assert.Null(mobile.GetAndUpdateMember("0002", true));
            Assert.Null(memberService.GetMember("0002"));
        }

        [Fact]
        public void MemberDownloadStopsWhenTheCloudFailsAfterABatch()
        {
            SyncMembers();
            int port = Service.FreePort(), requests = 0;
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx = server.GetContext();
                    // Only the first reply succeeds, with Total 2 but no rows; every later request
                    // gets Result 2.
                    byte[] body = Encoding.UTF8.GetBytes(++requests == 1 ? "{\"Result\":1,\"Total\":2,\"Data\":[]}" : "{\"Result\":\"2\"}");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                ConfigService.MemberSyncServer = "http://127.0.0.1:" + port + "/";
                // The 20-second Wait fails the test if UpdateAllMember keeps going, and exactly
                // four requests must reach the listener.
                Assert.True(Task.Run(() => mobile.UpdateAllMember()).Wait(20000));
                Assert.Equal(4, requests);
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void MemberSyncOffLeavesTheCloudAlone()
        {
            // Without SyncMembers the upload still reports true, yet nothing reaches the cloud:
            // GetMember gives null and the script holds no members.
            Assert.True(mobile.UploadMember(NewMember("0001", "张三", 100)));
            Assert.Null(mobile.GetMember("0001"));
            Assert.Null(cloud.Data["members"]);
        }

        [Fact]
        public void SharedRecordsComeBackFilteredAndPaged()
        {
            Share("member/addConsume.php", "id", "1", "shopNum", "0001", "cardNo", "0001", "name", "张三", "consumeTime", "2026/12/1 20:00:00", "userName", "admin", "pay0", "30.00", "pay1", "", "pay2", "", "pay3", "", "pay4", "", "pay5", "");
            Share("member/addConsume.php", "id", "2", "shopNum", "0001", "cardNo", "0003", "name", "王五", "consumeTime", "2026/12/5 20:00:00", "userName", "admin", "pay0", "45.50", "pay1", "", "pay2", "", "pay3", "", "pay4", "", "pay5", "");
            Share("member/addConsume.php", "id", "1", "shopNum", "0002", "cardNo", "0002", "name", "李四", "consumeTime", "2026/12/6 20:00:00", "userName", "admin", "pay0", "10.00", "pay1", "", "pay2", "", "pay3", "", "pay4", "", "pay5", "");
            int total;
            // Of the three consumes, only 王五's counts: 张三's is before the start bound and 李四's
            // comes from shop 0002. The recharge query below, with false in the same place, counts
            // rows from both shops.
            List<HouseRecord> consumes = mobile.GetHouseRecord("", new DateTime(2026, 12, 2), null, true, 1, 10, out total);
            Assert.Equal(1, total);
            Assert.Equal("王五", consumes[0].membName);
            Assert.Equal(new DateTime(2026, 12, 5, 20, 0, 0), consumes[0].checkoutTime);
            Assert.Equal(45.50m, consumes[0].pay0);

            Share("member/addRecharge.php", "id", "1", "shopNum", "0001", "cardNo", "0001", "name", "张三", "rechargeTime", "2026/12/1 10:00:00", "rechargeMoney", "120.00", "rechargeReturn", "20.00", "userName", "admin", "money", "220.00");
            Share("member/addRecharge.php", "id", "1", "shopNum", "0002", "cardNo", "0001", "name", "张三", "rechargeTime", "2026/12/3 10:00:00", "rechargeMoney", "50.00", "rechargeReturn", "0.00", "userName", "admin", "money", "270.00");
            // There are two matches in total, and the single row returned is the first recharge:
            // 120.00, with 20.00 returned.
            List<RechargeRecord> recharges = mobile.GetRechargeRecord("张三", null, null, false, 2, 1, out total);
            Assert.Equal(2, total);
            Assert.Equal(120m, recharges[0].rechMoney);
            Assert.Equal(20m, recharges[0].returnMoney);
        }

        [Fact]
        public void UpdateHousePostsTheRoomStateForThePhoneView()
        {
            Db.Exec("insert into housetype(typeId,typeName,imageFolder) values(1,'大厅','hall'); insert into houseinfo(houseId,houseName,houseType,state) values(101,'一号',1,0)");
            mobile.UpdateHouse(new HouseService().GetHouseInfoById(101));
            JToken posted = null;
            // The post may arrive after UpdateHouse returns, so the test polls the script's data
            // for up to about 5 seconds. The key joins 0001 and the room id 101.
            for (int i = 0; i < 100 && posted == null; i++)
            {
                Thread.Sleep(50);
                posted = cloud.Data["houses"]?["0001/101"];
            }
            Assert.Equal("一号", posted["houseName"].ToString());
            // houseImage carries the room type's imageFolder, and houseState carries the room's
            // state, 0.
            Assert.Equal("hall", posted["houseImage"].ToString());
            Assert.Equal("0", posted["houseState"].ToString());
        }
    }
}
