/*
 * Drives the electronic-menu HTTP interface end to end. A shared Host fixture rebuilds the
 * database and starts one Service, and each test reloads terminal data and clears the printer
 * spool. Requests go out through WebClient, either as GET paths or as msgId/data JSON posted to
 * api/post/hub. Replies are parsed into a JObject and split by Ok (code 0, yields data) or Error
 * (code 1, yields msg), and Rows flattens arrays into short strings for comparison. Side effects
 * are checked in the database through Db.Scalar, on the spool through Printed and Spool, and in
 * the DX.txt command file through TerminalData.NextDx.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Fendanor.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 电子菜单：服务员的平板经 HTTP 调用 AlraVan 服务承载的接口（GET api/get/…，POST api/post/hub），
    /// 数据为终端测试的资料（TerminalData），小票打到打印机替身“前台”（config.xml 的各打印位都指向 1 号打印机）
    /// </summary>
    public class EMenuTests : IClassFixture<EMenuTests.Host>, IDisposable
    {
        /// <summary>
        /// 全部测试共用一个服务：自承载的待收请求各占住一个线程池线程，服务停止后也不放开；
        /// 线程池要一两分钟才补足这些线程，此前每个请求要等一两秒，所以先等到服务即时应答
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>
            /// Disposed only in Host.Dispose, which xunit calls once after all facts of the class
            /// have run.
            /// </summary>
            public readonly Service Service;

            public Host()
            {
                Db.Reset();
                Service = new Service();
                Stopwatch watch = new Stopwatch();
                // Probing continues while the last request took more than 200 ms, up to 300 tries;
                // i == 0 forces the first try because the stopwatch has not run yet. Example:
                // replies taking 1500, 900 and 50 ms end the loop after the third request.
                for (int i = 0; i < 300 && (i == 0 || watch.ElapsedMilliseconds > 200); i++)
                {
                    watch.Restart();
                    // The reply body is discarded; only the elapsed time decides whether to probe
                    // again.
                    new WebClient().DownloadString(Service.Url("api/get/nofound"));
                }
            }

            public void Dispose()
            {
                Service.Dispose();
            }
        }

        /// <summary>
        /// 1×1 的 PNG 图片
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private readonly Service service;

        public EMenuTests(Host host)
        {
            // xunit builds a new instance per fact, so this runs before every test. Clearing *.prn
            // and re-adding the printer lets Printed count only the current test's receipts.
            TerminalData.Setup();
            Spool.Clear("*.prn");
            Spool.AddPrinter("前台", 2);
            service = host.Service;
        }

        public void Dispose()
        {
            // IsWorkUser is static; resetting it keeps the check-out test's true value from
            // leaking into later tests.
            ConfigService.IsWorkUser = false;
        }

        #region GET
        [Fact]
        public void TabletLoadsRoomsTypesUsersAndRemarks()
        {
            // Rows joins fields with spaces and elements with '|', so the two rooms read as "id
            // name type|id name type".
            Assert.Equal("8 A8 1|9 A9 1", Rows(Ok(Get("api/get/house")), "houseId", "houseName", "houseType"));
            Assert.Equal("1 大厅", Rows(Ok(Get("api/get/housetype")), "typeId", "typeName"));
            Assert.Equal("1 酒水", Rows(Ok(Get("api/get/producttype")), "typeId", "typeName"));
            Assert.Equal("admin 7c4a8d09ca3762af61e59520943dc26494f8941b|0001 7110eda4d09e062aa5e4a390b0a572ac0d2c0220", Rows(Ok(Get("api/get/users")), "userId", "pwd"));
            Assert.Equal("001 少冰 SB", Rows(Ok(Get("api/get/remark")), "id", "remark", "pinyin"));
        }

        [Fact]
        public void RoomStatesShowTheImageThatFits()
        {
            // Type 2 is inserted after the update, so it lacks the vip folder; room 10 of that
            // type serves as the idle case.
            Db.Exec("update housetype set imageFolder='vip'; insert into housetype(typeId,typeName) values(2,'包间'); insert into houseinfo(houseId,houseName,houseType,state) values(10,'B10',2,0)");
            Db.Exec("insert into reserve(`name`,houseId,isExpire) values('李四',10,1),('王五',10,0)"); // 过期的预定仍在表中
            RoomData.Open(8);
            new HouseService().StartCalTime(RoomData.Open(9), 9, DateTime.Now, 0, 1);
            // Each image follows state and calState: open but not timing gives house_open, open
            // and timing gives house_open2, and idle room 10 falls back to default/house_close.
            Assert.Equal("8 1 0 /api/get/houseImage/vip/house_open.png|9 1 1 /api/get/houseImage/vip/house_open2.png|10 0 0 /api/get/houseImage/default/house_close.png",
                Rows(Ok(Get("api/get/housestate?typeId=0")), "houseId", "state", "calState", "img"));
            // typeId=1 keeps only the hall rooms; room 10 belongs to type 2 and drops out, while
            // typeId=0 above lists all three.
            Assert.Equal("8|9", Rows(Ok(Get("api/get/housestate?typeId=1")), "houseId"));
        }

        [Fact]
        public void ProductsComeWithTheirImages()
        {
            Picture("product", "10001", "a.png");
            // Product 10002 has no picture, so its imgs field is empty and the row ends in a
            // trailing space.
            Assert.Equal("10001 可乐 酒水 5 /api/get/image/10001/a.png|10002 花生 酒水 8 ", Rows(Ok(Get("api/get/product")), "productId", "prodName", "typename", "outPrice", "imgs"));
            JToken cola = Ok(Get("api/get/product/10001"));
            Assert.Equal("可乐", (string)cola["prodName"]);
            Assert.Equal(10, (int)cola["stor"]);
            Assert.Equal("此商品不存在", Error(Get("api/get/product/99999")));
        }

        [Fact]
        public void ImagesComeAsPngBytes()
        {
            Picture("product", "10001", "a.png");
            Picture("houseType", "vip", "house_open.png");
            // The listing returns URL paths built from the product folder and the file name.
            Assert.Equal(new[] { "/api/get/image/10001/a.png" }, Ok(Get("api/get/image/10001")).Values<string>());
            using (WebClient wc = new WebClient())
            {
                Assert.Equal(Png, wc.DownloadData(service.Url("api/get/image/10001/a.png")));
                Assert.Equal("image/png", wc.ResponseHeaders["Content-Type"]);
                Assert.Equal(Png, wc.DownloadData(service.Url("api/get/houseImage/vip/house_open.png")));
            }
            // 另一请求正读着同一图片时也能读出
            using (File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", "product", "10001", "a.png")))
            using (File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", "houseType", "vip", "house_open.png")))
            using (WebClient wc = new WebClient())
            {
                Assert.Equal(Png, wc.DownloadData(service.Url("api/get/image/10001/a.png")));
                Assert.Equal(Png, wc.DownloadData(service.Url("api/get/houseImage/vip/house_open.png")));
            }
            // Missing files still come back as code 1 with a message for each image kind, not as
            // an HTTP error.
            Assert.Equal("商品图片不存在", Error(Get("api/get/image/10001/b.png")));
            Assert.Equal("包厢图片不存在", Error(Get("api/get/houseImage/vip/house_close.png")));
        }

        [Fact]
        public void NoFoundAndUnknownErrorAnswerTheirErrors()
        {
            Assert.Equal("找不到此接口", Error(Get("api/get/nofound")));
            Assert.Equal("未知错误", Error(Get("api/get/unknownerror")));
        }
        #endregion

        #region 登录、包厢
        [Fact]
        public void WaiterLogsInAndChangesThePassword()
        {
            // Login (msgId 1) succeeds with the digest in uppercase here and in lowercase below,
            // so the comparison ignores case.
            Assert.Equal("管理员", (string)Ok(Hub(1, new { userId = "admin", userPwd = "7C4A8D09CA3762AF61E59520943DC26494F8941B" })));
            // 改密码要有原密码（同登录，为其 SHA1）：拿别人的密码改不了
            Error(Hub(2, new { userId = "admin", userOldPwd = "7110eda4d09e062aa5e4a390b0a572ac0d2c0220", userPwd = "654321" }));
            Assert.Equal("管理员", (string)Ok(Hub(1, new { userId = "admin", userPwd = "7c4a8d09ca3762af61e59520943dc26494f8941b" })));
            Ok(Hub(2, new { userId = "admin", userOldPwd = "7c4a8d09ca3762af61e59520943dc26494f8941b", userPwd = "654321" }));
            // After the change the old digest fails. The new one is computed by MariaDB's sha1
            // rather than written into the test.
            Assert.Equal("用户名或密码有误", Error(Hub(1, new { userId = "admin", userPwd = "7c4a8d09ca3762af61e59520943dc26494f8941b" })));
            string sha1 = Db.Scalar("select sha1('654321')");
            Assert.Equal("管理员", (string)Ok(Hub(1, new { userId = "admin", userPwd = sha1 })));
            // state=0 disables the account; a correct password then gets the disabled message
            // instead of a login.
            Db.Exec("update users set state=0 where userId='admin'");
            Assert.Equal("账号已被停用", Error(Hub(1, new { userId = "admin", userPwd = sha1 })));
        }

        [Fact]
        public void RoomsOpenChangeStartAndReceiveTheReservedGuest()
        {
            // Room 8's selectProduct is expected to be ordered on opening, which the single
            // orderdetail row for 10001 below confirms.
            Db.Exec("update houseinfo set selectProduct='10001,1' where houseId=8");
            // Opening (msgId 3) triggers the machine unlock sequence, so it is sent through
            // Unlocking.
            Ok(Unlocking(() => Hub(3, new { houseId = "8", userId = "admin", customNum = "4" })));
            Assert.Equal("1 4 1", Db.Scalar("select concat(state,' ',peopleNum,' ',userId) from houserecord where houseId=8"));
            Assert.Equal("10001 1", Db.Scalar("select concat(productId,' ',`count`) from orderdetail"));

            // Changing rooms (msgId 4) moves the open record from 8 to 9, so houseinfo states then
            // read 0 for room 8 and 1 for room 9.
            Ok(Hub(4, new { houseId = "8", newHouseId = "9" }));
            Assert.Equal("0 1", Db.Scalar("select group_concat(state order by houseId separator ' ') from houseinfo"));
            // Starting (msgId 5) sets calState to 1 and opens one timeslice with isEnd 0 for room
            // 9.
            Ok(Hub(5, new { houseId = "9" }));
            Assert.Equal("9 1", Db.Scalar("select concat(houseId,' ',calState) from houserecord where state=1"));
            Assert.Equal("1", Db.Scalar("select count(*) from timeslice where houseId=9 and isEnd=0"));

            // Room 8 is set to state 2 with a reservation for now. Opening it through msgId 8
            // greets the guest, deletes the reservation and copies card number, name and mobile
            // onto the new record.
            Db.Exec("update houseinfo set state=2 where houseId=8; insert into reserve(cardNo,`name`,mobile,useTime,houseId,modifyTime) values('100000000001','赵六','13800000000',now(),8,now())");
            Assert.Equal("8台预定客户赵六已抵达！\r\n8台已开台！", (string)Ok(Unlocking(() => Hub(8, new { houseId = "8", userId = "admin" }))));
            Assert.Equal("0", Db.Scalar("select count(*) from reserve"));
            Assert.Equal("1 100000000001 赵六 13800000000", Db.Scalar("select concat(state,' ',cardId,' ',membName,' ',mobile) from houserecord where houseId=8"));
        }

        /// <summary>
        /// 在另一线程发出请求：开台先给麻将机 M08 解锁，1 秒后清除主机，两条指令先后写入 DX.txt
        /// </summary>
        private static JObject Unlocking(Func<JObject> request)
        {
            JObject answer = null;
            Thread thread = new Thread(() => answer = request());
            // thread.Start is handed to NextDx instead of being called here, so NextDx decides
            // when the request begins.
            Assert.Equal("001 M08 AA06", TerminalData.NextDx(thread.Start));
            Assert.Equal("001 M08 AA18", TerminalData.NextDx());
            // Join waits for the request thread, so answer holds its reply before it is returned.
            thread.Join();
            return answer;
        }

        [Fact]
        public void RoomStatesRefuseOpenChangeAndStart()
        {
            // Room 10 (state 2, with an occupying reservation) and room 11 (state 3) cover the
            // reserved and maintenance refusals; room 99 does not exist.
            Db.Exec("insert into houseinfo(houseId,houseName,houseType,state) values(10,'A10',1,2),(11,'A11',1,3); insert into reserve(`name`,houseId,isOccupy) values('钱七',10,1)");
            RoomData.Open(8);
            Assert.Equal("包厢不存在", Error(Hub(3, new { houseId = "99", userId = "admin", customNum = "" })));
            Assert.Equal("包厢正在使用中", Error(Hub(3, new { houseId = "8", userId = "admin", customNum = "" })));
            Assert.Equal("包厢已被预订", Error(Hub(3, new { houseId = "10", userId = "admin", customNum = "" })));
            Assert.Equal("包厢处于维修状态", Error(Hub(3, new { houseId = "11", userId = "admin", customNum = "" })));
            Assert.Equal("包厢9未开台", Error(Hub(4, new { houseId = "9", newHouseId = "8" })));
            Assert.Equal("包厢11暂不能使用", Error(Hub(4, new { houseId = "8", newHouseId = "11" })));
            Assert.Equal("包厢9未开台", Error(Hub(5, new { houseId = "9" })));
            // The first start on room 8 succeeds, so the second one hits the already-timing
            // refusal.
            Ok(Hub(5, new { houseId = "8" }));
            Assert.Equal("包厢8正在计时", Error(Hub(5, new { houseId = "8" })));
            // msgId 8's refusal ends in an exclamation mark, unlike the msgId 4 and 5 messages for
            // the same condition.
            Assert.Equal("包厢9未开台！", Error(Hub(8, new { houseId = "9", userId = "admin" })));
        }
        #endregion

        #region 点菜、划菜、退菜、催菜
        [Fact]
        public void WaitersOrderHookReturnAndHurry()
        {
            // The spool counts asserted below (3 cuts, then 7) depend on both flags being on for
            // every product type.
            Db.Exec("update productype set isPrintOnBuy=1,isPrintInChu=1");
            RoomData.Open(8);
            RoomData.Open(9);
            // Ordering 2 of 10001 drops its stock from 10 to 8. Remark code 001 resolves to its
            // text, which is stored as kitchenRemark and printed.
            Assert.Equal("A8 点菜成功！\r\n共计：1个菜品！\r\n成功：1个菜品！\r\n", (string)Ok(Hub(6, new { houseId = "8", userId = "admin", products = new[] { new { productId = "10001", num = "2", remark = "001" } } })));
            Assert.Equal("8", Db.Scalar("select stor from productinfo where productId='10001'"));
            Assert.Equal("2 5.00 少冰 admin", Db.Scalar("select concat(`count`,' ',salePrice,' ',kitchenRemark,' ',userId) from orderdetail"));
            // Printing happens on another thread, so Printed polls until the third cut arrives.
            Assert.Contains("备注：少冰", Printed("前台", 3));

            // The batch order (msgId 18) adds one 10001 to each of rooms 8 and 9; each room
            // reports resultCode 0, and stock falls by 2 to 6.
            JToken batch = Ok(Hub(18, new { userId = "admin", infos = new[] { new { houseId = "8", products = new[] { new { productId = "10001", num = "1", remark = "" } } }, new { houseId = "9", products = new[] { new { productId = "10001", num = "1", remark = "" } } } } }));
            Assert.Equal("8 0|9 0", Rows(batch, "houseId", "resultCode"));
            Assert.Equal("6", Db.Scalar("select stor from productinfo where productId='10001'"));
            // The count reaches 7 because the spool was not cleared after the first order.
            Printed("前台", 7);

            // Once room 8's line is hooked (msgId 9), a return there is refused. Room 9's unhooked
            // line is returned, so stock goes from 6 to 7 and one returnorder row is written.
            Assert.Equal("8台可乐划菜成功！", (string)Ok(Hub(9, new { houseId = "8", productId = "10001" })));
            Assert.Equal("无点菜记录！", Error(Hub(10, new { houseId = "8", userId = "admin", productId = "10001", num = "1" })));
            Assert.Equal("可乐1瓶已退！", (string)Ok(Hub(10, new { houseId = "9", userId = "admin", productId = "10001", num = "1" })));
            Assert.Equal("7 1", Db.Scalar("select concat(stor,' ',(select count(*) from returnorder)) from productinfo where productId='10001'"));

            // Clearing the spool first leaves only the hurry slip in the receipt.
            Spool.Clear("*.prn");
            Assert.Equal("8台催菜成功！", (string)Ok(Hub(12, new { houseId = "8" })));
            Assert.Contains("8台催菜！", Spool.Receipt("前台"));
        }

        [Fact]
        public void OrderOfSoldOutGoodsIsRefused()
        {
            RoomData.Open(8);
            // 10002 has no stock left, so the whole order fails with the per-product message; the
            // count below shows neither call wrote an orderdetail row.
            Assert.Equal("A8 点菜失败！\r\n花生已沽清，余0份！\r\n", Error(Hub(6, new { houseId = "8", userId = "admin", products = new[] { new { productId = "10002", num = "1", remark = "" } } })));
            // An empty product list for an unopened room still fails on the room check.
            Assert.Equal("包厢A9未开台！", Error(Hub(6, new { houseId = "9", userId = "admin", products = new object[0] })));
            Assert.Equal("0", Db.Scalar("select count(*) from orderdetail"));
        }
        #endregion

        #region 账单、结账
        [Fact]
        public void BillAsTextAndOrderLines()
        {
            Bill();
            // Two hours at 30 per hour give the 60.00 room fee and two colas at 5 give 10.00, for
            // a total of 70.00.
            Assert.Equal("商品清单：\r\n--------------------\r\n可乐x2=10.00\r\n--------------------\r\n包厢费：60.00元\r\n商品费：10.00元\r\n消费差额：0.00元\r\n--------------------\r\n合计：70.00元",
                (string)Ok(Hub(11, new { houseId = "8" })));
            Assert.Equal("10001 可乐 2 5 10 少冰", Rows(Ok(Hub(17, new { houseId = "8" })), "prodId", "prodName", "count", "price", "result", "kitchenRemark"));
            Assert.Equal("9台无账单！", Error(Hub(11, new { houseId = "9" })));
            Assert.Equal("9台无账单！", Error(Hub(17, new { houseId = "9" })));
        }

        [Fact]
        public void CheckOutNeedsTheCashierThenSettlesTheMemberBillAndPrintsIt()
        {
            int recordId = Bill();
            // With the member fields and priceMember1 set, the settled total is expected to be
            // 58.00, not the 70.00 of the plain bill.
            Db.Exec("update houserecord set cardId='100000000001',membName='赵六',mobile='13800000000'; update chargmode set priceMember1=25");
            // Check-out (msgId 7) is refused while IsWorkUser is false, which is the state Dispose
            // restores.
            Assert.Equal("收银员不在线！", Error(Hub(7, new { houseId = "8", userId = "admin" })));

            ConfigService.IsWorkUser = true;
            JObject answer = null;
            // NextDx returns the DX line, so the hub reply is captured in the lambda and checked
            // afterwards.
            Assert.Equal("001 M08 AA01", TerminalData.NextDx(() => answer = Hub(7, new { houseId = "8", userId = "admin" })));
            Assert.Equal("8台结账成功，账单已打印！", (string)Ok(answer));
            // After settling, the record has state 0 and calState 3 and keeps the member fields.
            // Room 8 goes back to 0, and the member's consumeMoney equals the total.
            Assert.Equal("0 3 58.00 100000000001 赵六 13800000000", Db.Scalar("select concat(state,' ',calState,' ',totalMoney,' ',cardId,' ',membName,' ',mobile) from houserecord where id=" + recordId));
            Assert.Equal("0 58.00", Db.Scalar("select concat((select state from houseinfo where houseId=8),' ',consumeMoney) from member"));
            string bill = Spool.Receipt("前台");
            Assert.Contains("会员卡号：100000000001", bill);
            Assert.Contains("可乐", bill);
        }

        /// <summary>
        /// 八号台开台两小时（30 元/小时），点了 2 瓶可乐（备注少冰），返回开台记录 ID
        /// </summary>
        private static int Bill()
        {
            int recordId = RoomData.Open(8);
            new HouseService().StartCalTime(recordId, 8, DateTime.Now.AddHours(-2), 0, 1);
            // f_nextbh supplies the order code, and last_insert_id links the open record to the
            // new order.
            Db.Exec("insert into `order`(orderCode,recordId,modifyTime) values(f_nextbh()," + recordId + ",now()); update houserecord set orderId=last_insert_id()");
            // Selecting from the order table copies each orderId; with the one order this inserts
            // a single line of 2 colas at 5.
            Db.Exec("insert into orderdetail(orderId,productId,price,salePrice,`count`,kitchenRemark,modifyTime) select orderId,'10001',5,5,2,'少冰',now() from `order`");
            return recordId;
        }
        #endregion

        #region 空台、预订
        [Fact]
        public void FreeRoomsRoomStateAndReservations()
        {
            // With room 8 opened, the free rooms are 9 and 10; room 11 is state 2 and carries
            // today's reservation.
            Db.Exec("insert into housetype(typeId,typeName) values(2,'包间'); insert into houseinfo(houseId,houseName,houseType,state) values(10,'B10',2,0),(11,'A11',1,2)");
            Db.Exec("insert into reserve(`name`,mobile,useTime,houseId) values('钱七','13900000000',concat(curdate(),' 15:04'),11)");
            RoomData.Open(8);
            // Each free-room line is the room name padded to ten characters, followed by the room
            // number.
            Assert.Equal("A9        台号9\r\nB10       台号10\r\n", (string)Ok(Hub(13, new { })));
            Assert.Equal("B10       台号10\r\n", (string)Ok(Hub(14, new { typeId = "2" })));
            Assert.Equal("8台正在使用中！", (string)Ok(Hub(15, new { houseId = "8" })));
            // The arrival time shows only hours and minutes, taken from today's date joined with
            // 15:04.
            Assert.Equal("11台已被预订！\r\n姓名：钱七\r\n手机：13900000000\r\n抵达时间：15:04\r\n", (string)Ok(Hub(15, new { houseId = "11" })));
            Assert.Equal("输入的台号有误！", (string)Ok(Hub(15, new { houseId = "99" })));
            Assert.Equal("11  钱七     15:04\r\n", (string)Ok(Hub(16, new { })));
            Db.Exec("update houseinfo set state=1");
            // With every room at state 1 the reply is a message, still under code 0, since Ok
            // accepts it.
            Assert.Equal("无空闲餐台！", (string)Ok(Hub(13, new { })));
        }
        #endregion

        #region 客户端的错误
        [Fact]
        public void MalformedMessagesAnswerErrors()
        {
            // msgId 0 and a non-JSON body both give the format error, msgId 99 is unrecognized,
            // and an open without userId or customNum fails inside the handler.
            Assert.Equal("数据格式有误", Error(Hub(0, new { })));
            Assert.Equal("数据格式有误", Error(Post("not json")));
            Assert.Equal("未识别的命令", Error(Hub(99, new { })));
            Assert.Equal("服务器内部错误", Error(Hub(3, new { houseId = "8" })));
        }
        #endregion

        #region HTTP
        private JObject Get(string path)
        {
            // UTF-8 is set so that Chinese text in the replies decodes correctly.
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JObject.Parse(wc.DownloadString(service.Url(path)));
            }
        }

        private JObject Hub(int msgId, object data)
        {
            // The anonymous object serializes as an object with msgId and data members, the
            // envelope the hub reads.
            return Post(JsonConvert.SerializeObject(new { msgId, data }));
        }

        private JObject Post(string body)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JObject.Parse(wc.UploadString(service.Url("api/post/hub"), body));
            }
        }

        /// <summary>
        /// 成功的应答（code 0）的 data
        /// </summary>
        private static JToken Ok(JObject answer)
        {
            // Passing the whole reply as the message shows it in the failure output.
            Assert.True((int)answer["code"] == 0, answer.ToString());
            return answer["data"];
        }

        /// <summary>
        /// 失败的应答（code 1）的 msg
        /// </summary>
        private static string Error(JObject answer)
        {
            Assert.True((int)answer["code"] == 1, answer.ToString());
            return (string)answer["msg"];
        }

        /// <summary>
        /// 数组各行的字段，以空格、竖线连接
        /// </summary>
        private static string Rows(JToken rows, params string[] fields)
        {
            // A missing field casts to null and joins as empty, as with product 10002's imgs.
            return string.Join("|", rows.Select(r => string.Join(" ", fields.Select(f => (string)r[f]))));
        }

        /// <summary>
        /// 程序目录下 images\{kind}\{folder}\{name} 的图片
        /// </summary>
        private static void Picture(string kind, string folder, string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", kind, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), Png);
        }

        /// <summary>
        /// 等打印线程打出 cuts 张小票，返回打印机收到的内容
        /// </summary>
        private static string Printed(string pname, int cuts)
        {
            // Polls every 100 ms for at most 60 rounds, about 6 seconds, then asserts the exact
            // count, so extra cuts fail just as missing ones do.
            for (int i = 0; i < 60 && Spool.Cuts(Spool.Receipt(pname)) < cuts; i++)
            {
                Thread.Sleep(100);
            }
            string receipt = Spool.Receipt(pname);
            Assert.Equal(cuts, Spool.Cuts(receipt));
            return receipt;
        }
        #endregion
    }
}
