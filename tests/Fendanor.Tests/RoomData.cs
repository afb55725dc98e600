/*
 * Builds room and billing test data through the program's own services: charge modes, house types,
 * houses, open stays, timed slices and orders. Times are hours counted from the start of D, and
 * hours past 24 reach into the following days. Charge ties the pieces together. It stores a type
 * for one charge mode, adds a finished slice from start to end to record 1, and asks
 * CalMoneyService for the room fee of an in-memory stay.
 */
using System;
using System.Linq;
using Fendanor.Data;
using Fendanor.Model;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 包厢与计费的测试数据：经程序自己的服务建收费方案、包厢类型、包厢、开台记录与计时段
    /// </summary>
    public static class RoomData
    {
        /// <summary>
        /// 今年的 5 月 4 日（节假日按当年比较）
        /// </summary>
        public static readonly DateTime D = new DateTime(DateTime.Now.Year, 5, 4);

        /// <summary>
        /// D 当天的钟点，小时可超过 24
        /// </summary>
        public static DateTime At(int hour, int minute = 0)
        {
            // Counted from midnight of D, so At(29) is 05:00 the next day.
            return D.AddHours(hour).AddMinutes(minute);
        }

        /// <summary>
        /// 新增收费方案，返回 modeId
        /// </summary>
        public static int Mode(ChargMode cm)
        {
            cm.ModeName = cm.ModeName ?? "方案";
            cm.Modes = cm.Modes ?? "0,0,0,0";
            ChargModeService cms = new ChargModeService();
            Assert.True(cms.AddChargMode(cm));
            // AddChargMode reports only success, so the new id is read back as the largest modeId
            // in the list.
            return cms.GetChargList().Max(m => m.ModeId);
        }

        /// <summary>
        /// 新增包厢类型，收费方案 1..5 依次为 modes（null 为不设），返回 typeId
        /// </summary>
        public static int Type(params ChargMode[] modes)
        {
            // Pads with five zeros and keeps the first five, so missing or null modes become 0.
            // For example, Type(a, null, b) gives ids [a, 0, b, 0, 0].
            int[] ids = modes.Select(m => m == null ? 0 : Mode(m)).Concat(new int[5]).ToArray();
            return new HouseService().InsertHouseType(new HouseType { TypeName = "类型", ChargMode1 = ids[0], ChargMode2 = ids[1], ChargMode3 = ids[2], ChargMode4 = ids[3], ChargMode5 = ids[4] });
        }

        /// <summary>
        /// 全天 30/小时的包厢类型
        /// </summary>
        public static int DayType()
        {
            return Type(new ChargMode { Price1 = 30, HoursMode = 1 });
        }

        /// <summary>
        /// 商品：P1 啤酒 12.5（酒水：可退、管库存，库存 10，计入保底），P2 花生 5（小吃：厨房打印）
        /// </summary>
        public static void Goods()
        {
            Db.Exec("insert into productype(typeId,typeName,isReturn,isStor,isPrintInChu) values(1,'酒水',1,1,0),(2,'小吃',0,0,1)");
            Db.Exec("insert into productinfo(productId,prodName,prodType,outPrice,stor,isminimum) values('P1','啤酒',1,12.5,10,1),('P2','花生',2,5,0,0)");
        }

        /// <summary>
        /// 给记录点单
        /// </summary>
        public static Order Buy(int recordId, string productId, int count, bool isGive = false)
        {
            Product p = new ProductService().GetProductById(productId);
            Order order = new OrderService().GetOrder(recordId);
            order.recordId = recordId;
            // Drops the details loaded from the database, so the order passed to AddOrder carries
            // just this line.
            order.DetailList.Clear();
            order.DetailList.Add(new OrderDetail { productId = productId, price = p.outPrice, salePrice = p.outPrice, count = count, isGive = isGive, userId = "admin", Product = p, isPrintInChu = p.prodType.isPrintInChu });
            // Passed by ref; callers then read orderId from the returned order.
            Assert.True(new OrderService().AddOrder(ref order, false));
            return order;
        }

        /// <summary>
        /// 新增包厢 A{houseId}
        /// </summary>
        public static void House(int houseId, int typeId, string selectProduct = null)
        {
            Assert.True(new HouseService().InsertHouseInfo(new HouseInfo { houseId = houseId, houseName = "A" + houseId, houseType = typeId, selectProduct = selectProduct }));
        }

        /// <summary>
        /// 开台，返回记录 ID
        /// </summary>
        public static int Open(int houseId)
        {
            Assert.True(new HouseService().OpenHouse(new HouseRecord { houseId = houseId, state = 1, userId = "1", insertedTime = DateTime.Now }, false));
            // Reads back the stay just opened on this house to get its record id.
            return new HouseRecordService().GetHouseRecordByHouseId(houseId.ToString()).id;
        }

        /// <summary>
        /// 给记录加一段已结束的计时
        /// </summary>
        public static void Slice(int recordId, int typeId, DateTime begin, DateTime end)
        {
            // houseId is always 8, whatever record the slice belongs to.
            Assert.True(new TimeSliceService().AddTimeSlice(new TimeSlice { recordId = recordId, houseId = 8, beginTime = begin, endTime = end, isEnd = true, typeId = typeId }));
        }

        /// <summary>
        /// 内存中的包厢：记录 ID 与开始时间
        /// </summary>
        public static HouseInfo Stay(int recordId, DateTime start, bool isGroup = false)
        {
            return new HouseInfo { HouseRecord = new HouseRecord { id = recordId, startDate = start, isGroup = isGroup } };
        }

        /// <summary>
        /// 按 cm 计 start..end 一段的房费
        /// </summary>
        public static decimal Charge(ChargMode cm, DateTime start, DateTime end, MemberRule memberRule = null)
        {
            // Always record 1, so calling Charge several times in one test adds slices to the same
            // record.
            Slice(1, Type(cm), start, end);
            // When no rule is given, an empty MemberRule is passed, so the calculation never
            // receives null.
            return new CalMoneyService().CalMoney(Stay(1, start), memberRule ?? new MemberRule());
        }
    }
}
