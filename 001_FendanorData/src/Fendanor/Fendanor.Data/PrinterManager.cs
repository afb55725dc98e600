/*
 * Builds receipt-printer byte streams for front-desk orders, bar and kitchen tickets, returns,
 * checkouts, deposits, recharges, point exchanges and shift handovers, and sends them to the
 * printers chosen by configuration. The public wrappers take the static lock and pick printers,
 * either a numbered slot of ConfigService.PrintSetting through GetPrinter or category printers
 * through GetPrinterList. They then call a private layout method once per printer. Each layout
 * sets printerUtility.PrinterName and appends commands and text to byteList through the small
 * command helpers, and CUT sends and empties the buffer after every copy. A failing layout clears
 * the buffer and returns false, and the wrappers combine these results into one boolean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using Fendanor.Model;
using Newtonsoft.Json;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// One instance holds a single pending byte buffer and a single target printer name, so a
    /// layout has to run from start to CUT before another layout touches the same instance. The
    /// public wrappers make this hold by locking lockObj. Paper width comes from Printer.width: 0
    /// gives a 32-column layout, 1 gives 42, and any other value keeps the full 48-character rules.
    /// </summary>
    public class PrinterManager
    {
        /// <summary>
        /// This receives every byte array that goes out. Its PrinterName is overwritten by each
        /// layout before sending, and OpenMoneyBox reuses whatever name the last job left in it.
        /// </summary>
        private Fendanor.Utility.PrinterUtility printerUtility = null;
        /// <summary>
        /// Only UniteOrder is called on this, just before the front-order and checkout layouts, so
        /// those layouts print the merged order lines.
        /// </summary>
        private OrderService orderService = null;
        /// <summary>
        /// Supplies a printer record by id for the configured slots in GetPrinter, and the full
        /// printer list that GetPrinterList matches against product categories.
        /// </summary>
        private PrinterService printerService = null;
        /// <summary>
        /// Queried once per printed line whose product category has isPrintMater set. The returned
        /// materials are printed as indented sub-lines, with quantities scaled by the ordered
        /// count.
        /// </summary>
        private MaterialService materialService = null;

        /// <summary>
        /// The pending command buffer. INIT, LF, PJ, the Set* helpers and FillData all append to
        /// it, and only CUT, PrintData and ClearData empty it. Bytes left behind by a failed layout
        /// would be sent as the start of the next job, which is why every catch block calls
        /// ClearData.
        /// </summary>
        List<byte> byteList = null;

        /// <summary>
        /// Each bar, kitchen or reminder wrapper overwrites this with the result of GetPrinterList
        /// before looping over it. It carries nothing from one call to the next and is only read
        /// inside the lock.
        /// </summary>
        private List<Printer> printerList = new List<Printer>();

        /// <summary>
        /// Creates the services and an empty buffer. Nothing reaches a printer until a layout or a
        /// direct send runs, and printerUtility starts with no PrinterName, so OpenMoneyBox does
        /// nothing at first.
        /// </summary>
        public PrinterManager()
        {
            printerUtility = new PrinterUtility();
            orderService = new OrderService();
            printerService = new PrinterService();
            materialService = new MaterialService();
            byteList = new List<byte>();
        }

        /// <summary>
        /// 清空缓冲区
        /// </summary>
        private void ClearData()
        {
            // Throws away buffered bytes without sending them. The catch blocks use this so that a
            // half-built ticket is not sent in front of the next job.
            byteList.Clear();
        }

        /// <summary>
        /// 向打印机发送命令
        /// </summary>
        private void PrintData()
        {
            // Sends the buffer as one array and then empties it. This is the same flush that CUT
            // performs, but without appending a cut command first.
            byte[] data = byteList.ToArray();
            printerUtility.SendBytesToPrinter(data);
            byteList.Clear();
        }

        /// <summary>
        /// 向打印机发送内容
        /// </summary>
        /// <param name="str"></param>
        private void FillData(string str)
        {
            // Text is encoded with the process default code page, and the layouts measure widths
            // with Encoding.Default.GetByteCount, so the measured widths match the bytes actually
            // sent. On a code page that stores each Chinese character in two bytes, "包厢：" adds six
            // bytes and takes six columns.
            byteList.AddRange(Encoding.Default.GetBytes(str));
        }

        /// <summary>
        /// 复位打印机 ESC @
        /// </summary>
        public void INIT()
        {
            // Only appends the reset command. Like every helper except CUT and OpenMoneyBox, it
            // has no effect on paper until the next flush sends the buffer.
            byte[] data = {
                              0x1b, 0x40
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 走纸换行(打印并回车)
        /// </summary>
        public void LF()
        {
            // Ends the current printed line. The layouts keep the byte count of the text between
            // two LF calls within the line width by measuring it with GetByteCount.
            byte[] data = { 0x0A };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 进纸n*(1/180) inch
        /// </summary>
        /// <param name="n">进纸量</param>
        public void PJ(byte n)
        {
            // A single byte caps one feed at 255 units. The layouts call PJ(250), which in the
            // stated unit is 250/180, or about 1.39 inch. The front-order and front-return layouts
            // use PJ(255), or about 1.42 inch, so there is a blank margin before the cut.
            byte[] data = {
                              0x1b, 0x4a, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 切刀 GS V m调用的方法V0或0-全切, V48或者49-部分切
        /// </summary>
        public void CUT()
        {
            // Unlike the other command helpers, this flushes. It sends the whole buffer together
            // with the cut command and then clears it. Each copy in the layout loops is therefore
            // its own send, and a later failure cannot undo copies that have already printed.
            byte[] data = {
                              0x1D, 0x56, 0x01
                          };
            byteList.AddRange(data);
            printerUtility.SendBytesToPrinter(byteList.ToArray());
            byteList.Clear();
        }

        /// <summary>
        /// 向打印机发送钱箱打开的指令
        /// </summary>
        public void OpenMoneyBox()
        {
            // Sends its bytes directly and does not touch byteList, so anything already buffered
            // stays buffered. It is skipped until some job on this instance has set PrinterName,
            // and after that it targets whichever printer was used last.
            byte[] data = {
                              0x1b,0x70,0x00,0x64,0x64
                          };
            if (!string.IsNullOrEmpty(printerUtility.PrinterName))
            {
                printerUtility.SendBytesToPrinter(data);
            }
        }

        /// <summary>
        /// 设置条码高度 GS h n
        /// </summary>
        /// <param name="n"></param>
        public void SetCodebarHeight(byte n)
        {
            // Appends the height command. It only affects barcodes that come after it in the same
            // stream.
            byte[] data = {
                              0x1D, 0x68, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 打印条码(ID<128) GS k m
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public byte[] GetCodeBar(byte n)
        {
            // Returns the command bytes without buffering them. The caller must place them, and
            // the barcode data itself, into a stream before sending.
            byte[] data = {
                              0x1D, 0x6B, n
                          };
            return data;
        }

        /// <summary>
        /// 设置对齐方式 ESC a n(m) n=1居中对齐
        /// </summary>
        /// <param name="n"></param>
        public void SetAlign(byte n)
        {
            // The layouts pass 1 to center the shop name and footer and 0 to return to left
            // alignment for body lines. The printer keeps the alignment after the command, which
            // is why layouts set 0 again before CUT.
            byte[] data = {
                              0x1B, 0x61, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 设置字体显示方式是否加粗 ESC E n
        /// </summary>
        /// <param name="n"></param>
        public void SetBold(byte n)
        {
            // Appends the bold command as given. Nothing here resets it, so a caller that turns
            // bold on must turn it off again in the same job.
            byte[] data = {
                              0x1B, 0x45, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// Set font(large,small) ESC M n
        /// </summary>
        /// <param name="n"></param>
        public void SetFont(byte n)
        {
            byte[] data = {
                              0x1B, 0x4D, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// Select default line spacing ESC 2 
        /// </summary>
        public void SetDefaultVSpacing()
        {
            // Layouts that widen the spacing of a header with SetVSpacing call this afterwards, so
            // the lines that follow go back to the printer's normal spacing.
            byte[] data = {
                              0x1B, 0x32
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 设置行间距 ESC 3 n
        /// </summary>
        /// <param name="n"></param>
        public void SetVSpacing(byte n)
        {
            // The kitchen and bar headers use 64, and the deposit, recharge and exchange slips use
            // 32. The setting stays in force until SetDefaultVSpacing runs.
            byte[] data = {
                              0x1B, 0x33, n
                          };
            byteList.AddRange(data);
        }

        /// <summary>
        /// 设置文字大小
        /// </summary>
        /// <param name="n"></param>
        public void SetFontSize(byte n)
        {
            // The value is passed through unchanged. Layouts switch between 1 for emphasized lines
            // and 0 for normal text, and because the size persists they set 0 again before feeding
            // and cutting.
            byte[] data = {
                              0x1D, 0x21, n
                          };     
            byteList.AddRange(data);
        }       

        /// <summary>
        /// 获取单个打印机实体
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Printer GetPrinter(int index)
        {
            // Returns a new, blank Printer in four cases: PrintSetting is empty, the slot is
            // disabled, the stored printer's state is not 1, or the printer is bound to another
            // machine's MAC. Callers tell a usable result apart by id > 0.
            Printer _printer = new Printer();
            //1,打印机id，打印份数|1,打印机id打印份数|1,打印机id打印份数|1,打印机id打印份数|1,打印机id打印份数|1,打印机id打印份数|1,打印机id打印份数
            if (string.IsNullOrEmpty(ConfigService.PrintSetting))
                return _printer;
            // Slots used by callers are: 0 front order, 1 front returns (also the gate and copy
            // count for bar and kitchen returns), 2 bar, 3 kitchen, 4 deposit, 5 recharge, 6
            // exchange, 7 checkout and 8 shift. An index past the last entry throws
            // IndexOutOfRangeException, and the public callers call this outside any try.
            string[] arr = ConfigService.PrintSetting.Split('|');
            string str = arr[index];
            // Each slot reads as enabled flag, printer id, copies. For example, "1,12,2" means
            // enabled, printer 12, two copies, while "0,12,2" returns the blank printer without
            // querying printerService. Non-numeric id or copy text makes Convert.ToInt32 throw.
            bool isEnabled = str.Split(',')[0] == "1";
            string localMac = AppUtility.GetMACAddress();
            if (isEnabled)
            {
                Printer tempPrinter = printerService.GetPrinter(Convert.ToInt32(str.Split(',')[1]));
                // The copy count always comes from the setting and replaces the value on the
                // stored record. The layouts loop num times, so 0 copies prints nothing but still
                // counts as success.
                tempPrinter.num = Convert.ToInt32(str.Split(',')[2]);
                // A printer with an empty mac is available from every station. A printer with a
                // mac only prints from the machine whose MAC address matches exactly.
                if (tempPrinter.state == 1 && (string.IsNullOrEmpty(tempPrinter.mac) || tempPrinter.mac == localMac))
                    _printer = tempPrinter;                
            }
            return _printer;
        }

        /// <summary>
        /// 获取打印机实体
        /// </summary>
        /// <param name="odList"></param>
        /// <param name="proType"></param>
        /// <returns></returns>
        private List<Printer> GetPrinterList(List<OrderDetail> odList, int proType)
        {
            // Routes order lines to printers by product category. For each qualifying line, the
            // category's printers text is converted to an id and the matching printer from the
            // full list is collected once, with a fallback to the bar or kitchen slot when nothing
            // matched.
            List<Printer> allPrinter = printerService.GetPrinterList();
            List<Printer> pList = new List<Printer>();
            bool hasPrintingPrint = false;
            bool hasPrintingKitchen = false;
            // For Bar only lines with isPrintInBar count, and for Kitchen only lines with
            // isPrintInChu. Any other proType lets every line through and sets neither flag.
            foreach(OrderDetail od in odList)
            {
                if(proType == (int)AppEnum.ProductType.Bar)
                {
                    if(!od.isPrintInBar)
                        continue;
                    hasPrintingPrint = true;
                }                    
                else if(proType == (int)AppEnum.ProductType.Kitchen)
                {
                    if (!od.isPrintInChu)
                        continue;
                    hasPrintingKitchen = true;
                }                    
                // Categories with an empty printers value add nothing here and rely on the
                // fallback below. Text that is not a whole number makes Convert.ToInt32 throw, and
                // nothing in this method catches it.
                string peintersStr = od.Product.prodType.printers;
                if (!string.IsNullOrEmpty(peintersStr)) {
                    for (int s = 0; s < allPrinter.Count; s++)
                    {
                        if (allPrinter[s].id == Convert.ToInt32(peintersStr))
                        {
                            // Contains compares objects taken from the same allPrinter list, so a
                            // category printer shared by several lines is added only once. The
                            // break ends the scan after the first addition.
                            if(!pList.Contains(allPrinter[s]))
                            {
                                pList.Add(allPrinter[s]);
                                break;
                            }                            
                        }
                    }
                }
            }
            // The fallback runs only when no category printer matched. Since proType selects one
            // branch, at most one flag is set. GetPrinter never returns null, so whenever a flag
            // is set an object is added, possibly the blank one, and the callers' state and MAC
            // checks decide whether it prints. With no qualifying lines the list stays empty.
            if (pList.Count==0) {
                Printer tempPrinter = null;
                if(hasPrintingKitchen)
                    tempPrinter = GetPrinter(3);
                if (hasPrintingPrint)
                    tempPrinter = GetPrinter(2);
                if(!(null == tempPrinter))
                    pList.Add(tempPrinter);
            }
            return pList;
        }

        #region 通用
        /// <summary>
        /// 前台打印点单
        /// </summary>
        public bool PrintFrontOrder(Order order, HouseInfo house)
        {
            // lockObj is static, so all PrinterManager instances wait on the same lock while a
            // print job runs. This keeps the buffer and printer name of one job from mixing with
            // another wrapper call.
            lock (lockObj)
            {
                bool isSucceed = true;
                Printer pmFront = GetPrinter(0);
                if (pmFront.id > 0)
                {
                    bool isExistOnBuy = false;                   
                    // The ticket goes out only when at least one line is marked isPrintOnBuy.
                    // Otherwise the method returns true without touching the printer, and "nothing
                    // to print" counts as success.
                    for (int i = 0; i < order.DetailList.Count; i++)
                    {
                        if (order.DetailList[i].isPrintOnBuy)
                        {
                            isExistOnBuy = true;
                            break;
                        }
                    }
                    if (isExistOnBuy)
                        isSucceed = PrintFrontOrder(order, house, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// Uses slot 1. GetPrinter already returns only state-1 printers for a non-blank result, so
        /// in practice id &gt; 0 decides whether the return slip prints.
        /// </summary>
        public bool PrintFrontReturnOrder(List<OrderDetail> orderList, string houseId, string userName)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                Printer pmFront = GetPrinter(1);
                if (pmFront.id > 0 && pmFront.state == 1)//前台退单打印机是否开启 
                    isSucceed = PrintFrontReturnOrder(orderList, houseId, userName, pmFront);             
                return isSucceed;
            }
        }
        #endregion

        #region com1001主机
        /// <summary>
        ///打印吧台点单
        /// </summary>
        public bool PrintBarOrder(Order order, HouseInfo house)
        {
            lock (lockObj)
            {
                // Printers come from category routing and are then checked for state and MAC the
                // same way GetPrinter checks slots, so a category printer bound to another station
                // is skipped here.
                printerList = GetPrinterList(order.DetailList,(int)AppEnum.ProductType.Bar);
                string macAddr = AppUtility.GetMACAddress();
                bool isSucceed = true;
                // The copy count of slot 2 is applied to every bar printer, whichever category
                // routed it. When slot 2 is disabled, the blank printer's default num is what gets
                // copied.
                Printer tempPrinter = GetPrinter(2);
                foreach (Printer pm in printerList)
                {
                    if (pm.state == 1)
                    {
                        if (string.IsNullOrEmpty(pm.mac) || pm.mac == macAddr)
                        {
                            pm.num = tempPrinter.num;
                            // The layout call comes first in the expression, so every printer is
                            // still tried after one has failed. With the operands swapped, &&
                            // would stop calling PrintBarOrder after the first false. The overall
                            // result is false if any printer failed.
                            isSucceed = PrintBarOrder(order, house, pm) && isSucceed;
                        }
                    }
                }
                return isSucceed;
            }
        }

        /// <summary>
        ///打印厨房点单
        /// </summary>
        public bool PrintKitchenOrder(Order order, HouseInfo house)
        {
            lock (lockObj)
            {
                printerList = GetPrinterList(order.DetailList,(int)AppEnum.ProductType.Kitchen);
                string macAddr = Fendanor.Utility.AppUtility.GetMACAddress();
                bool isSucceed = true;
                // Kitchen tickets take their copy count from slot 3, which is applied to every
                // kitchen printer found by category routing, just as slot 2 is for the bar.
                Printer tempPrinter = GetPrinter(3);
                foreach (Printer pm in printerList)
                {
                    if (pm.state == 1)
                    {
                        if (string.IsNullOrEmpty(pm.mac) || pm.mac == macAddr)
                        {
                            pm.num = tempPrinter.num;
                            // Like the bar loop, this keeps trying the remaining kitchen printers
                            // after a failure and reports false if any of them failed.
                            isSucceed = PrintKitchenOrder(order, house, pm) && isSucceed;
                        }
                    }
                }
                return isSucceed;
            }
        }

        public bool PrintBarReturnOrder(List<OrderDetail> orderList, string houseId, string userName)
        {
            lock (lockObj)
            {
                printerList = GetPrinterList(orderList, (int)AppEnum.ProductType.Bar);
                string macAddr = AppUtility.GetMACAddress();
                bool isSucceed = true;
                // Bar return slips are gated by the front-return slot. When slot 1 has no usable
                // printer, nothing prints and the method reports success. When it does, its copy
                // count is used for every bar printer.
                Printer pmFront = GetPrinter(1);
                if (pmFront.id == 0 || pmFront.state == 0)
                    return isSucceed;
                foreach (Printer csPrinter in printerList)
                {
                    if (csPrinter.state == 1)
                    {
                        if (string.IsNullOrEmpty(csPrinter.mac) || csPrinter.mac == macAddr)
                        {
                            // The bar-return layout takes a PrinterModel, so the routed printer's
                            // fields are copied into one. enabled is always true here because only
                            // state-1 printers reach this point.
                            PrinterModel printerModel = new PrinterModel();
                            printerModel.enabled = csPrinter.state == 1;
                            printerModel.name = csPrinter.pname;
                            printerModel.num = pmFront.num;
                            printerModel.width = csPrinter.width;
                            printerModel.id = csPrinter.id;
                            isSucceed = PrintBarReturnOrder(orderList, houseId, userName, printerModel) && isSucceed;
                        }
                    }
                }
                return isSucceed;
            }
        }

        public bool PrintKitchenReturnOrder(List<OrderDetail> orderList, string houseId, string userName)
        {
            lock (lockObj)
            {
                printerList = GetPrinterList(orderList, (int)AppEnum.ProductType.Kitchen);
                string macAddr = AppUtility.GetMACAddress();
                bool isSucceed = true;
                // Kitchen return slips follow the same slot-1 gate as bar returns, so turning off
                // the front-return slot stops return slips everywhere.
                Printer pmFront = GetPrinter(1);
                if (pmFront.id == 0 || pmFront.state == 0)
                    return isSucceed;
                foreach (Printer csPrinter in printerList)
                {
                    if (csPrinter.state == 1)
                    {
                        if (string.IsNullOrEmpty(csPrinter.mac) || csPrinter.mac == macAddr)
                        {
                            // The copy count is written onto the routed Printer object itself
                            // before it is passed to the layout.
                            csPrinter.num = pmFront.num;
                            isSucceed = PrintKitchenReturnOrder(orderList, houseId, userName, csPrinter) && isSucceed;
                        }
                    }
                }
                return isSucceed;
            }
        }
        #endregion      
        #region com1002前台pos机
        /// <summary>
        /// 打印押金单
        /// </summary>
        public bool PrintYaJin(HouseRecord record, HouseInfo houseInfo)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                // The deposit slip uses slot 4. When it yields no printer the method returns true,
                // so an unconfigured slip is not treated as an error.
                Printer pmFront = GetPrinter(4);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintYaJin(record, houseInfo, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// 打印充值单
        /// </summary>
        public bool PrintRecharge(Member member, RechargeRecord rr)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                // Recharge slips use slot 5, with the same rule that a missing printer means
                // nothing to do and the result is success.
                Printer pmFront = GetPrinter(5);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintRecharge(member, rr, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// 打印兑换单
        /// </summary>
        public bool PrintExchange(Member member, ExchangeRecord er)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                // Exchange slips use slot 6, and a missing printer again returns true without
                // printing.
                Printer pmFront = GetPrinter(6);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintExchange(member, er, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// 打印交班单
        /// </summary>
        public bool PrintShift(ShiftModel sm)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                // Shift handover slips use slot 8 and go to PrintShiftWork. When the slot is
                // unusable the method returns true.
                Printer pmFront = GetPrinter(8);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintShiftWork(sm, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        ///打印催点单
        /// </summary>
        public bool PrintStringInKitchen(Order order, string houseId)
        {
            lock (lockObj)
            {
                // Reminder slips use the same category routing as kitchen tickets, with copies
                // taken from slot 3 for each routed printer.
                printerList = GetPrinterList(order.DetailList,(int)AppEnum.ProductType.Kitchen);
                string macAddr = AppUtility.GetMACAddress();
                bool isSucceed = true;
                Printer tempPrinter = GetPrinter(3);
                foreach (Printer pm in printerList)
                {
                    if (pm.state == 1)
                    {
                        if (string.IsNullOrEmpty(pm.mac) || pm.mac == macAddr)
                        {
                            pm.num = tempPrinter.num;
                            isSucceed = PrintStringInKitchen(order, houseId, pm) && isSucceed;
                        }
                    }
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// Prints a list of free text lines on the slot-3 kitchen printer only, with no category
        /// routing and no MAC check beyond GetPrinter's.
        /// </summary>
        public bool PrintStringInKitchen(List<string> list)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                Printer pmKitchen = GetPrinter(3);
                if (pmKitchen.id > 0)
                    isSucceed = PrintStringInKitchen(list, pmKitchen);
                return isSucceed;
            }
        }

        /// <summary>
        /// 打印结账单
        /// </summary>
        public bool PrintCheckOrder(Order order, HouseRecord record, HouseInfo house)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                // Checkout receipts use slot 7. This overload lets GetChargMode work out the
                // charging mode from the record alone.
                Printer pmFront = GetPrinter(7);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintCheck(order, record, house, pmFront);
                }
                return isSucceed;
            }
        }

        /// <summary>
        /// Same as the overload above, except that endDateTime is passed to GetChargMode so the
        /// charging mode is worked out for the given end time.
        /// </summary>
        public bool PrintCheckOrder(Order order, HouseRecord record, HouseInfo house, DateTime? endDateTime)
        {
            lock (lockObj)
            {
                bool isSucceed = true;
                Printer pmFront = GetPrinter(7);
                if (pmFront.id > 0)
                {
                    isSucceed = PrintCheck(order, record, house, pmFront, endDateTime);
                }
                return isSucceed;
            }
        }
        #endregion

       

        #region 打印方法
        /// <summary>
        /// Lays out the front-desk order ticket: shop name, room and time, a four-column table of
        /// the isPrintOnBuy lines with their materials and remarks, and a total that leaves out
        /// gifts. This is repeated for each copy.
        /// </summary>
        private bool PrintFrontOrder(Order order, HouseInfo house, Printer pmFront)
        {
            // An empty order returns before anything is buffered. This check matters because the
            // table header and total would otherwise print with no lines.
            if(order.DetailList.Count == 0)
            {
                return true;
            }
            //合并打印，增加对菜品的限制如果配置的菜品是重复的以第一个配置的为准
            try
            {
                // Lines are merged before layout. The order parameter is passed by value, so if
                // UniteOrder replaces the reference, only this method's local variable sees the
                // new object.
                orderService.UniteOrder(ref order);

                printerUtility.PrinterName = pmFront.pname;
                string dLine = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                // Column widths add up to the line width. The default is 20+8+8+12 = 48, width 0
                // gives 16+4+6+6 = 32, and width 1 gives 20+6+6+10 = 42, so the header and each
                // row fill one printed line exactly.
                int tProductWidth = 20;
                int tCountwidth = 8;
                int tPriceWidth = 8;
                int tSumWidth = 12;
                if (pmFront.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                    dLine1 = dLine1.Substring(0, 32);

                    tProductWidth = 16; tCountwidth = 4; tPriceWidth = 6; tSumWidth = 6;
                }
                else if (pmFront.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                    dLine1 = dLine1.Substring(0, 42);

                    tProductWidth = 20; tCountwidth = 6; tPriceWidth = 6; tSumWidth = 10;
                }
                // The header row is built once, outside the copy loop, because it is the same on
                // every copy.
                StringBuilder resultTitle = new StringBuilder();
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("名称", tProductWidth, 0, ' '));
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("数量", tCountwidth, 1, ' '));
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("单价", tPriceWidth, 1, ' '));
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("小计", tSumWidth, 1, ' '));

                #region
                // Each pass builds and cuts a complete ticket, so num = 2 sends two separate jobs.
                // If the second copy fails, the first has already printed.
                for (int num = 0; num < pmFront.num; num++)//打印份数
                {
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(0x00);
                    LF();

                    string houseName = string.IsNullOrEmpty(house.houseName) ? house.houseId.ToString() : house.houseName;
                    string hName = "包厢：" + houseName;
                    // The time text is right-aligned into the bytes left after the room label. For
                    // example, on a 32-column printer a label measuring 10 bytes leaves 22 bytes
                    // for the time.
                    string _tt = Fendanor.Utility.AppUtility.Align("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), dLine.Length - Encoding.Default.GetByteCount(hName), 1, ' ');
                    FillData(hName + _tt);

                    LF();
                    FillData(dLine);
                    LF();

                    FillData(resultTitle.ToString());
                    LF();

                    decimal aSum = 0;
                    foreach (OrderDetail od in order.DetailList)
                    {
                        if (!od.isPrintOnBuy)
                            continue;
                        string rTemplate = string.Empty;
                        // The gift, temporary and timed-price markers are added to the name before
                        // alignment, so they take space out of the product column.
                        if (od.isGive)
                            rTemplate += "[赠]";
                        if (od.Product.isTemp)
                            rTemplate += "[临]";
                        if (od.Product.isTempPrice)
                            rTemplate += "[时]";

                        string resultCon = "";
                        resultCon = Fendanor.Utility.AppUtility.Align(od.Product.prodName + rTemplate, tProductWidth, 0, ' ');
                        resultCon += Fendanor.Utility.AppUtility.Align(od.count.ToString(), tCountwidth, 1, ' ');
                        resultCon += Fendanor.Utility.AppUtility.Align(od.salePrice.ToString(), tPriceWidth, 1, ' ');
                        // Gifts show 0. Other lines show count × salePrice, for example 3 × 12.5 =
                        // 37.5, printed right-aligned in the subtotal column.
                        resultCon += Fendanor.Utility.AppUtility.Align(od.isGive == false ? ((decimal)od.count * od.salePrice).ToString() : "0", tSumWidth, 1, ' ');
                        FillData(resultCon);
                        LF();
                        if(od.Product.prodType.isPrintMater)
                        {
                            // Material quantities are scaled by the ordered count, for example 2
                            // per unit × 3 ordered = 6. The lookup runs again for every copy.
                            List<ProductMaterial> lpm = materialService.GetProductMaterial(od.productId);
                            foreach (ProductMaterial pm in lpm)
                            {
                                resultCon = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, tProductWidth, 0, ' ')
                                    + Fendanor.Utility.AppUtility.Align((pm.matNum * od.count).ToString(), tCountwidth, 1, ' ');
                                FillData(resultCon);
                                LF();
                            }
                        }
                        if (!string.IsNullOrEmpty(od.kitchenRemark))
                        {
                            FillData("备注：" + od.kitchenRemark);
                            LF();
                        }
                        // The running total leaves out gifts in the same way the subtotal column
                        // does, so the printed total equals the sum of the printed subtotals.
                        if (od.isGive == false)
                            aSum += ((decimal)od.count * od.salePrice);
                    }

                    FillData(dLine1);
                    LF();
                    FillData("共计：" + aSum + "元");
                    LF();
                    LF();
                    PJ(255);
                    CUT();
                }
                #endregion
                
                return true;
            }
            catch (Exception ex)
            {
                // Logs against the printer name and drops the unsent part of the current copy.
                // Copies already cut stay printed.
                AppUtility.LogError(pmFront.pname,ex);
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Lays out kitchen tickets for one printer. They are split into one ticket per line when
        /// IsPrintSplit is on, and otherwise there is one ticket per copy listing every qualifying
        /// line. A log entry is written after all copies succeed.
        /// </summary>
        private bool PrintKitchenOrder(Order order, HouseInfo house, Printer pmKitchen)
        {
            try
            {
                printerUtility.PrinterName = pmKitchen.pname;
                //类别未指定打印机时用的默认打印机（GetPrinterList）印全部商品
                bool isDefault = !order.DetailList.Exists(o => o.isPrintInChu && o.Product.prodType.printers == pmKitchen.id.ToString());
                string dLine = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                if (pmKitchen.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                }
                else if (pmKitchen.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                }
                // In split mode each qualifying line gets its own cut ticket per copy. For
                // example, three lines at two copies make six tickets, each with its own GetBillNo
                // call.
                if(ConfigService.IsPrintSplit)
                {
                    for (int num = 0; num < pmKitchen.num; num++)//打印份数
                    {
                        foreach (OrderDetail od in order.DetailList)
                        {
                            if ((!isDefault && od.Product.prodType.printers != pmKitchen.id.ToString()) || !od.isPrintInChu)
                                continue;
                            string order_id = "NO."+ConfigService.GetBillNo().ToString().PadLeft(5, '0');
                            string houseName = string.IsNullOrEmpty(house.houseName) ? house.houseId.ToString() : house.houseName;
                            string hName = "包厢名：" + houseName;
                            // The total is reset for every line in split mode, so each ticket's
                            // total equals that single line's amount.
                            decimal aSum = 0;
                            #region
                            SetVSpacing(64);
                            SetFontSize(1);
                            FillData(order_id);
                            LF();
                            SetFontSize(1);
                            // The header reads the first detail's user and time. The routing only
                            // yields a printer when at least one qualifying line exists, so
                            // DetailList is not empty here.
                            FillData(hName + Fendanor.Utility.AppUtility.Align("    点单：" + order.DetailList[0].userName, dLine.Length - Encoding.Default.GetByteCount(hName), 1, ' '));                       
                            LF();
                            
                            SetDefaultVSpacing();
                            FillData("时  间：" + order.DetailList[0].modifyTime.ToString("yyyy-MM-dd HH:mm:ss"));
                            LF();

                            SetFontSize(0);
                            FillData(dLine);
                            LF();

                            string rTemplate = string.Empty;
                            if (od.isGive)
                                rTemplate += "[赠]";
                            if (od.Product.isTemp)
                                rTemplate += "[临]";
                            if (od.Product.isTempPrice)
                                rTemplate += "[时]";

                            // The name and count columns are fixed at 20 and 4 whatever the paper
                            // width. The amount is right-aligned into the rest, for example 32 −
                            // 24 = 8 bytes on a 32-column printer when name and count fill their
                            // columns.
                            string pName = Fendanor.Utility.AppUtility.Align(od.Product.prodName + rTemplate, 20, 0, ' ');
                            string pCount = Fendanor.Utility.AppUtility.Align(od.count.ToString(), 4, 0, ' ');
                            decimal sumPrice = od.isGive == false ? ((decimal)od.count * od.salePrice) : 0;
                            string sumCount = Fendanor.Utility.AppUtility.Align(sumPrice.ToString() + "元", dLine.Length - Encoding.Default.GetByteCount(pName + pCount), 1, ' ');
                            SetFontSize(1);
                            FillData(pName + pCount + sumCount);
                            LF();
                            if (od.Product.prodType.isPrintMater)
                            {
                                List<ProductMaterial> lpm = materialService.GetProductMaterial(od.productId);
                                foreach (ProductMaterial pm in lpm)
                                {
                                    pName = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, 20, 0, ' ');
                                    pCount = Fendanor.Utility.AppUtility.Align((pm.matNum * od.count).ToString(), 4, 0, ' ');
                                    FillData(pName + pCount);
                                    LF();
                                }
                            }
                            if (!string.IsNullOrEmpty(od.kitchenRemark))
                            {
                                FillData("备注：" + od.kitchenRemark);
                                LF();
                            }
                            if (od.isGive == false)
                                aSum += sumPrice;
                            SetFontSize(0);
                            FillData(dLine);
                            LF();

                            if (!string.IsNullOrEmpty(order.remark))
                            {
                                SetFontSize(1);
                                FillData("备注：" + order.remark);
                                LF();
                            }
                            SetFontSize(1);
                            FillData("合计：" + aSum);
                            LF();

                            SetFontSize(0);
                            PJ(250);
                            CUT();
                            #endregion
                        }
                    }
                    
                }
                else
                {
                    // Without split, one bill number is fetched before the copy loop, so every
                    // copy of the ticket carries the same number.
                    string order_id = "NO." + ConfigService.GetBillNo().ToString().PadLeft(5, '0');
                    for (int num = 0; num < pmKitchen.num; num++)//打印份数
                    {
                        string houseName = string.IsNullOrEmpty(house.houseName) ? house.houseId.ToString() : house.houseName;
                        string hName = "包厢名：" + houseName;
                        decimal aSum = 0;

                        #region
                        SetVSpacing(64);
                        SetFontSize(1);
                        FillData(order_id);
                        LF();
                        SetFontSize(1);
                        FillData(hName + Fendanor.Utility.AppUtility.Align("    点单：" + order.DetailList[0].userName, dLine.Length - Encoding.Default.GetByteCount(hName), 1, ' '));
                        LF();
                        SetDefaultVSpacing();
                        FillData("时  间：" + order.DetailList[0].modifyTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        LF();

                        // Each qualifying line is preceded by a rule. The total, order remark and
                        // cut come once after all lines.
                        foreach (OrderDetail od in order.DetailList)
                        {
                            if ((!isDefault && od.Product.prodType.printers != pmKitchen.id.ToString()) || !od.isPrintInChu)
                                continue;
                            
                            SetFontSize(0);
                            FillData(dLine);
                            LF();

                            string rTemplate = string.Empty;
                            if (od.isGive)
                                rTemplate += "[赠]";
                            if (od.Product.isTemp)
                                rTemplate += "[临]";
                            if (od.Product.isTempPrice)
                                rTemplate += "[时]";

                            string pName = Fendanor.Utility.AppUtility.Align(od.Product.prodName + rTemplate, 20, 0, ' ');
                            string pCount = Fendanor.Utility.AppUtility.Align(od.count.ToString(), 4, 0, ' ');
                            decimal sumPrice = od.isGive == false ? ((decimal)od.count * od.salePrice) : 0;
                            string sumCount = Fendanor.Utility.AppUtility.Align(sumPrice.ToString() + "元", dLine.Length - Encoding.Default.GetByteCount(pName + pCount), 1, ' ');
                            SetFontSize(1);
                            FillData(pName + pCount + sumCount);
                            LF();
                            if (od.Product.prodType.isPrintMater)
                            {
                                List<ProductMaterial> lpm = materialService.GetProductMaterial(od.productId);
                                foreach (ProductMaterial pm in lpm)
                                {
                                    pName = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, 20, 0, ' ');
                                    pCount = Fendanor.Utility.AppUtility.Align((pm.matNum * od.count).ToString(), 4, 0, ' ');
                                    FillData(pName + pCount);
                                    LF();
                                }
                            }
                            if (!string.IsNullOrEmpty(od.kitchenRemark))
                            {
                                FillData("备注：" + od.kitchenRemark);
                                LF();
                            }
                            if (od.isGive == false)
                                aSum += sumPrice;
                        }
                        SetFontSize(0);
                        FillData(dLine);
                        LF();

                        if (!string.IsNullOrEmpty(order.remark))
                        {
                            SetFontSize(1);
                            FillData("备注：" + order.remark);
                            LF();
                        }
                        SetFontSize(1);
                        FillData("合计：" + aSum);
                        LF();

                        SetFontSize(0);
                        PJ(250);
                        CUT();
                        #endregion

                    }
                }
                // Logging runs only after every copy was sent without an exception. A failure
                // takes the catch path instead.
                LogPrint("厨房", order, house.houseId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(pmKitchen.pname, ex);
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Bar ticket layout. It matches the non-split kitchen ticket except that there is no bill
        /// number and no order remark, and the isPrintInBar flag selects the lines.
        /// </summary>
        private bool PrintBarOrder(Order order, HouseInfo house, Printer pmBar)
        {
            try
            {
                printerUtility.PrinterName = pmBar.pname;
                //类别未指定打印机时用的默认打印机（GetPrinterList）印全部商品
                bool isDefault = !order.DetailList.Exists(o => o.isPrintInBar && o.Product.prodType.printers == pmBar.id.ToString());
                string dLine = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                if (pmBar.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                }
                else if (pmBar.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                }
                for (int num = 0; num < pmBar.num; num++)//打印份数
                {
                    
                    string houseName = string.IsNullOrEmpty(house.houseName) ? house.houseId.ToString() : house.houseName;
                    string hName = "包厢名：" + houseName;
                    SetFontSize(1);
                    SetVSpacing(64);
                    // The header line is sent at size 1 with wide spacing. The spacing is reset
                    // before the time line.
                    FillData( hName + Fendanor.Utility.AppUtility.Align("    点单：" + order.DetailList[0].userName, dLine.Length - Encoding.Default.GetByteCount(hName), 1, ' '));
                    LF();
                    SetDefaultVSpacing();
                    FillData("时  间：" + order.DetailList[0].modifyTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    decimal aSum = 0;
                    foreach (OrderDetail od in order.DetailList)
                    {
                        if ((!isDefault && od.Product.prodType.printers != pmBar.id.ToString()) || !od.isPrintInBar)
                            continue;

                        SetFontSize(0);
                        FillData(dLine);
                        LF();

                        string rTemplate = string.Empty;
                        if (od.isGive)
                            rTemplate += "[赠]";
                        if (od.Product.isTemp)
                            rTemplate += "[临]";
                        if (od.Product.isTempPrice)
                            rTemplate += "[时]";

                        string pName = Fendanor.Utility.AppUtility.Align(od.Product.prodName + rTemplate, 20, 0, ' ');
                        string pCount = Fendanor.Utility.AppUtility.Align(od.count.ToString(), 4, 0, ' ');
                        decimal sumPrice = od.isGive == false ? ((decimal)od.count * od.salePrice) : 0;
                        string sumCount = Fendanor.Utility.AppUtility.Align(sumPrice.ToString() +"元", dLine.Length - Encoding.Default.GetByteCount(pName + pCount), 1, ' ');
                        SetFontSize(1);
                        FillData(pName + pCount + sumCount);
                        LF();
                        if (od.Product.prodType.isPrintMater)
                        {
                            List<ProductMaterial> lpm = materialService.GetProductMaterial(od.productId);
                            foreach (ProductMaterial pm in lpm)
                            {
                                pName = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, 20, 0, ' ');
                                pCount = Fendanor.Utility.AppUtility.Align((pm.matNum * od.count).ToString(), 4, 0, ' ');
                                FillData(pName + pCount);
                                LF();
                            }
                        }
                        if (!string.IsNullOrEmpty(od.kitchenRemark))
                        {
                            FillData("备注：" + od.kitchenRemark);
                            LF();
                        }
                        if (od.isGive == false)
                            aSum += sumPrice;
                    }
                    SetFontSize(0);
                    FillData(dLine);
                    LF();
                    SetFontSize(1);
                    FillData("合计：" +aSum);
                    LF();

                    SetFontSize(0);
                    PJ(250);
                    CUT();
                }
                LogPrint("吧台", order, house.houseId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(pmBar.pname, ex);
                ClearData();
                return false;
            }
        }             

        /// <summary>
        /// Checkout receipt with an explicit end time. It prints the header, member details, room
        /// and time span, room and overtime charges with per-segment detail under a minimum charge,
        /// line items, amount due, discounts, payment split and footer, once per copy.
        /// </summary>
        private bool PrintCheck(Order order, HouseRecord record, HouseInfo houseInfo,Printer pmFront, DateTime? endDateTime)
        {
            try
            {
                printerUtility.PrinterName = pmFront.pname;
                string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                if (pmFront.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                    dLine1 = dLine1.Substring(0, 32);
                }
                else if (pmFront.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                    dLine1 = dLine1.Substring(0, 42);
                }
                // Every rule character is single-byte, so this equals the column count (32, 42 or
                // 48). Each right-aligned amount below gets this value minus the byte count of its
                // label.
                int dTotalLength = Encoding.Default.GetByteCount(dLine);

                CalMoneyService csm = new CalMoneyService();
                // GetChargMode works out the record's charging mode for the given end time, and
                // SetChargMode unpacks it into out values. Only isChao and isLow are read by this
                // layout.
                ChargMode cm = csm.GetChargMode(record, endDateTime);
                int MinuteLen = 0;
                bool isMin = false;
                bool isChao = false;
                bool isLow = false;
                csm.SetChargMode(cm.Modes, out MinuteLen, out isMin, out isChao, out isLow);                
                //合并打印，增加对菜品的限制如果配置的菜品是重复的以第一个配置的为准
                orderService.UniteOrder(ref order);
                string roomMoneyStr = "包 厢 费：";
                string chaoMoneyStr = "超 时 费：";
                
                for (int num = 0; num < pmFront.num; num++)//打印份数
                {
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(0x00);
                    SetDefaultVSpacing();
                    FillData(dLine);
                    LF();
                    FillData("账 单 号：" + record.sno);
                    LF();
                    FillData("结账时间：" + record.checkoutTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();

                    #region

                    // The card number and member type print whenever the record has a card.
                    // Balance, debt, validity and points print only when GetMember finds the
                    // member.
                    if (!string.IsNullOrEmpty(record.cardId))
                    {
                        FillData("会员卡号：" + record.cardId);
                        LF();
                        MemberService ms = new MemberService();
                        Member m = ms.GetMember(record.cardId);
                        FillData("会员类型：" + ms.GetMemberTypeName(record.cardId));
                        LF();
                        if (m != null)
                        {
                            FillData("卡内余额：" + ms.GetMemberMoney(record.cardId));
                            LF();
                            if (m.isDebt)
                            {
                                DebtRecordService drs = new DebtRecordService();
                                decimal totalMoney = drs.GetDebtMoney(m.id);
                                DebtClearRecord dcr = drs.GetDebtClearMoney(m.id);
                                // Outstanding debt is total debt minus the six clearance payment
                                // fields. For example, 500 − (100 + 50) = 350.00.
                                totalMoney -= (dcr.pay0 + dcr.pay1 + dcr.pay2 + dcr.pay3 + dcr.pay4 + dcr.pay5);
                                FillData("挂账总额：" + totalMoney.ToString("f2"));
                                LF();
                            }
                            // Cards with an expiry time show it. Otherwise count-based cards show
                            // their remaining uses, and the two never appear together.
                            if (m.overTime != null)
                            {
                                FillData("卡有效期：" + ((DateTime)m.overTime).ToString("yyyy-MM-dd HH:mm:ss"));
                                LF();
                            }
                            else if (m.isNum)
                            {
                                FillData("剩余次数：" + m.num);
                                LF();
                            }
                            FillData("本次积分：" + record.getScore);
                            LF();
                            FillData("总 积 分：" + m.score);
                            LF();
                        }
                    }

                    FillData("收 银 员：" + record.userName);
                    LF();

                    if (!string.IsNullOrEmpty(record.remark))
                    {
                        FillData("备注：" + record.remark);
                        LF();
                    }
                    FillData(dLine1);
                    LF();
                    FillData("包 厢 名：" + (string.IsNullOrEmpty(houseInfo.houseName) ? houseInfo.houseId.ToString() : houseInfo.houseName));
                    LF();
                    FillData("包厢类型：" + houseInfo.HouseType.TypeName);
                    LF();
                    // startDate and endDate are read with .Value. A null date throws
                    // InvalidOperationException, which the catch turns into a false result with a
                    // cleared buffer.
                    FillData("开始时间：" + record.startDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    if (record.exchangeList != null)
                    {
                        for (int i = 0; i < record.exchangeList.Count; i++)
                        {
                            FillData("转台时间：" + record.exchangeList[i].ToString("yyyy-MM-dd HH:mm:ss"));
                            LF();
                        }
                    }
                    FillData("结束时间：" + record.endDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    string str = CalMoneyService.GetUseInfo(record.useTime);
                    if (!string.IsNullOrEmpty(str))
                    {
                        FillData("使用时长：" + str);
                        LF();
                    }
                    FillData(dLine1);
                    LF();
                    // Under a minimum charge, the room fee line shows minimumMoney and the
                    // per-segment breakdown follows. Otherwise a single fee line shows
                    // originalHouseMoney.
                    if (isLow)
                    {
                        // Worked numbers: originalHouseMoney 260 and minimumMoney 200 give 60, so
                        // the overtime detail is fetched and printed. An original of 180 gives −20
                        // and no overtime section.
                        decimal chao = record.originalHouseMoney - record.minimumMoney;
                        FillData(roomMoneyStr);
                        FillData(Fendanor.Utility.AppUtility.Align(record.minimumMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(roomMoneyStr), 1, ' '));
                        LF();
                        FillData(dLine1);
                        LF();

                        MemberRule mr = new MemberRule();
                        // Member pricing rules are used only when the record has a saved id and a
                        // card. Otherwise the rule set for everyone is used.
                        bool isVIP = record.id > 0 && !string.IsNullOrEmpty(record.cardId);
                        MemberRuleService mrs = new MemberRuleService();
                        if (isVIP)
                        {
                            int level = mrs.GetMemberTypeId(record.cardId);
                            mr = mrs.GetMemberRuleByID(level);
                        }
                        else
                        {
                            mr = mrs.GetMemberRuleAll();
                        }

                        Dictionary<string, decimal> roomMoneyDetail = new Dictionary<string, decimal>();
                        Dictionary<string, int> roomTimeDetail = new Dictionary<string, int>();
                        Dictionary<string, TowSlice> roomPriceDetail = new Dictionary<string, TowSlice>();

                        Dictionary<string, decimal> chaoMoneyDetail = new Dictionary<string, decimal>();
                        Dictionary<string, int> chaoTimeDetail = new Dictionary<string, int>();
                        Dictionary<string, TowSlice> chaoPriceDetail = new Dictionary<string, TowSlice>();

                        // Fills three dictionaries keyed by segment name: amount, minutes and
                        // price record. The loops below read all three with the same key.
                        csm.GetHouseMoneyDetail(houseInfo, mr, out roomMoneyDetail, out roomTimeDetail, out roomPriceDetail);
                        if (chao > 0)
                        {
                            csm.GetChaoMoneyDetail(houseInfo, mr, out chaoMoneyDetail, out chaoTimeDetail, out chaoPriceDetail);
                        }

                        foreach (string key in roomMoneyDetail.Keys)
                        {
                            string hName = key;
                            // With a discount, the line shows minutes × (price × discount/10 /
                            // 60). For example, discount 85 prints as 8.5, and price 58.8 is cast
                            // to int and prints 58. Without a discount, memberPrice is shown
                            // instead. The format string already ends in a newline, so LF adds a
                            // blank line after each entry.
                            if (roomPriceDetail[hName].discount > 0)
                                FillData(string.Format("{0} = {1}分x({2}x{3}/60)元 = {4}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(roomTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)roomPriceDetail[hName].price).ToString(), 2, 0, ' '),
                                    Fendanor.Utility.AppUtility.Align(Math.Round(roomPriceDetail[hName].discount / 10, 1).ToString("f1"), 3, 0, ' '),
                                    roomMoneyDetail[hName].ToString("f2")));
                            else
                                FillData(string.Format("{0} = {1}分x({2}/60)元 = {3}元\n",
                                   hName,
                                   Fendanor.Utility.AppUtility.Align(roomTimeDetail[hName].ToString(), 4, 1, ' '),
                                   Fendanor.Utility.AppUtility.Align(((int)roomPriceDetail[hName].memberPrice).ToString(), 2, 0, ' '),
                                   roomMoneyDetail[hName].ToString("f2")));
                            LF();
                        }
                        // The overtime heading and total print only when the overtime detail
                        // actually returned segments.
                        if (chaoMoneyDetail.Keys.Count > 0)
                        {
                            FillData(chaoMoneyStr);
                            FillData(Fendanor.Utility.AppUtility.Align(chao.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(chaoMoneyStr), 1, ' '));
                            LF();
                            FillData(dLine1);
                            LF();
                        }
                        foreach (string key in chaoMoneyDetail.Keys)
                        {
                            string hName = key;
                            if (chaoPriceDetail[hName].discount > 0)
                                FillData(string.Format("{0} = {1}分x({2}x{3}/60)元 = {4}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(chaoTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)chaoPriceDetail[hName].price).ToString(), 2, 0, ' '),
                                    Fendanor.Utility.AppUtility.Align(Math.Round(chaoPriceDetail[hName].discount / 10, 1).ToString("f1"), 3, 0, ' '),
                                    chaoMoneyDetail[hName].ToString("f2")));
                            else
                                FillData(string.Format("{0} = {1}分x({2}/60)元 = {3}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(chaoTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)chaoPriceDetail[hName].memberPrice).ToString(), 2, 0, ' '),
                                    chaoMoneyDetail[hName].ToString("f2")));
                            LF();
                        }
                        if (chaoMoneyDetail.Keys.Count > 0)
                        {
                            FillData(dLine1);
                            LF();
                        }
                    }
                    else if (record.originalHouseMoney > 0)
                    {
                        // Outside the minimum-charge mode, one line shows the original room fee,
                        // labelled as overtime when isChao is set.
                        string msgStr = roomMoneyStr;
                        if (isChao)
                            msgStr = chaoMoneyStr;
                        FillData(msgStr);
                        FillData(Fendanor.Utility.AppUtility.Align(record.originalHouseMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(msgStr), 1, ' '));
                        LF();
                    }
                    if (record.nightMoney != 0)
                    {
                        // The night fee is shown unless the room is under a minimum charge that
                        // the original fee did not reach.
                        if ((isLow && record.originalHouseMoney >= record.minimumMoney) || !isLow)
                        {
                            FillData("夜 班 费：");
                            FillData(Fendanor.Utility.AppUtility.Align(record.nightMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("夜 班 费："), 1, ' '));
                            LF();
                        }
                    }
                    // The shortfall line appears only outside the minimum-charge mode.
                    if (record.minimumMoneyCha != 0 && !isLow)
                    {
                        SetAlign(0);
                        FillData("消费差额：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.minimumMoneyCha.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("消费差额："), 1, ' '));
                        LF();
                    }
                    foreach (OrderDetail orderDetail in order.DetailList)
                    {
                        string temp = string.Empty;
                        if (orderDetail.isGive)
                            temp += "[赠]";
                        if (orderDetail.Product.isTemp)
                            temp += "[临]";
                        if (orderDetail.Product.isTempPrice)
                            temp += "[时]";



                        string name = Fendanor.Utility.AppUtility.Align(orderDetail.Product.prodName + temp, 20, 0, ' ');
                        // The item amount uses price, not salePrice, and gifts count as 0. The
                        // count is placed right after the 20-column name, and the amount is
                        // right-aligned into the rest of the line.
                        decimal sum = orderDetail.isGive ? 0 : ((decimal)orderDetail.count * orderDetail.price);
                        string totalStr = name + orderDetail.count.ToString();
                        FillData(totalStr);
                        FillData(Fendanor.Utility.AppUtility.Align(sum.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(totalStr), 1, ' '));
                        LF();
                        if (orderDetail.Product.prodType.isPrintMater)
                        {
                            List<ProductMaterial> lpm = materialService.GetProductMaterial(orderDetail.productId);
                            foreach (ProductMaterial pm in lpm)
                            {
                                name = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, 20, 0, ' ');
                                // Material sub-lines print the scaled quantity directly after the
                                // padded name, with no column alignment.
                                FillData(name + pm.matNum * orderDetail.count);
                                LF();
                            }
                        }
                    }
                    FillData(dLine1);
                    LF();

                    // Worked numbers: order total 150 and record productMoney 135 give a 15
                    // product discount. Original room 200, houseMoney 180 and night 20 give 200 −
                    // (180 − 20) = 40 room discount.
                    decimal productDiscount = order.totalMoney - record.productMoney;
                    decimal roomDiscount = record.originalHouseMoney - (record.houseMoney - record.nightMoney);
                    decimal payed = record.originalHouseMoney + order.totalMoney + record.minimumMoneyCha + record.nightMoney;
                    // Amount due is original room + order total + shortfall + night fee. Under a
                    // minimum charge that the original did not exceed, the room discount is
                    // subtracted here instead of being shown as its own line below.
                    if (isLow && record.originalHouseMoney <= record.minimumMoney)
                    {
                        payed -= roomDiscount;
                    }

                    FillData("应付金额：");
                    FillData(Fendanor.Utility.AppUtility.Align(payed.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("应付金额："), 1, ' '));
                    LF();
                    if (record.deposit != 0)
                    {
                        FillData("已收押金：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.deposit.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("已收押金："), 1, ' '));
                        LF();
                    }
                    if (record.preferen != 0)
                    {
                        FillData("现金优惠：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.preferen.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("现金优惠："), 1, ' '));
                        LF();
                    }
                    if (roomDiscount != 0)
                    {
                        // This condition is the complement of the one used for payed, so the room
                        // discount either appears as a line or is already folded into the amount
                        // due, never both.
                        if ((isLow && record.originalHouseMoney > record.minimumMoney) || !isLow)
                        {
                            FillData("会员包厢优惠：");
                            FillData(Fendanor.Utility.AppUtility.Align(roomDiscount.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("会员包厢优惠："), 1, ' '));
                            LF();
                        }
                    }
                    if (productDiscount != 0)
                    {
                        FillData("会员商品优惠：");
                        FillData(Fendanor.Utility.AppUtility.Align(productDiscount.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("会员商品优惠："), 1, ' '));
                        LF();
                    }

                    FillData(dLine1);
                    LF();
                    // The first payment field is labelled as an on-account amount when the record
                    // is on account, and as cash otherwise.
                    string payName = "现金支付：";
                    if (record.isGua)
                        payName = "挂账金额：";
                    // Here isSucceed only means "no payment line printed yet". Any positive
                    // payment field clears it. When all six are zero or below, a single 0.00 paid
                    // line prints instead.
                    bool isSucceed = true;
                    if (record.pay0 > 0)
                    {
                        isSucceed = false;
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay0.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay1 > 0)
                    {
                        isSucceed = false;
                        payName = "银行卡支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay1.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay2 > 0)
                    {
                        isSucceed = false;
                        payName = "会员卡支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay2.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay3 > 0)
                    {
                        isSucceed = false;
                        payName = "代金券支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay3.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay4 > 0)
                    {
                        isSucceed = false;
                        payName = "微信支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay4.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay5 > 0)
                    {
                        isSucceed = false;
                        payName = "支付宝支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay5.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if(isSucceed)
                    {
                        payName = "实付金额：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align("0.00元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    #endregion

                    FillData(dLine1);
                    LF();
                    if (!string.IsNullOrEmpty(ConfigService.ShopAddress))
                    {
                        SetAlign(1);
                        // The address is wrapped every dLine.Length/2 characters, assuming each
                        // character takes two columns. A 40-character address on a 32-column
                        // printer prints as 16, 16 and 8 characters on three centered lines.
                        for (int i = 0; i < ConfigService.ShopAddress.Length; i += dLine.Length / 2)
                        {
                            int j = ConfigService.ShopAddress.Length - i;
                            if (j > dLine.Length / 2)
                                j = dLine.Length / 2;
                            FillData(ConfigService.ShopAddress.Substring(i, j));
                            LF();
                        }
                    }
                    if (!string.IsNullOrEmpty(ConfigService.ShopPhone))
                    {
                        FillData("预约电话：" + ConfigService.ShopPhone);
                        LF();
                    }
                    SetAlign(1);
                    FillData("谢谢惠顾，欢迎下次光临！");
                    LF();
                    // Reprinted and on-account receipts get a stamp with the current time, so each
                    // print of the same record carries a different stamp.
                    if (record.isBu)
                    {
                        LF();
                        SetAlign(0);
                        FillData(string.Format("补-{0}", DateTime.Now.ToString("yyyyMMddHHmmss")));
                        LF();
                    }
                    if (record.isGua)
                    {
                        LF();
                        SetAlign(0);
                        FillData(string.Format("挂-{0}", DateTime.Now.ToString("yyyyMMddHHmmss")));
                        LF();
                    }
                    PJ(250);
                    // Alignment persists in the printer, so it is reset to left before the cut and
                    // the next job does not start centered.
                    SetAlign(0);
                    CUT();                    
                }
                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(pmFront.pname, ex);
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Checkout receipt without an explicit end time. The layout is line for line the same as
        /// the overload above, and only the GetChargMode call differs.
        /// </summary>
        private bool PrintCheck(Order order, HouseRecord record, HouseInfo houseInfo, Printer pmFront)
        {
            try
            {
                printerUtility.PrinterName = pmFront.pname;
                string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                if (pmFront.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                    dLine1 = dLine1.Substring(0, 32);
                }
                else if (pmFront.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                    dLine1 = dLine1.Substring(0, 42);
                }
                int dTotalLength = Encoding.Default.GetByteCount(dLine);

                CalMoneyService csm = new CalMoneyService();
                // Without an end time, GetChargMode works the mode out from the record alone. Any
                // layout change made here has to be made in the other overload as well.
                ChargMode cm = csm.GetChargMode(record);
                int MinuteLen = 0;
                bool isMin = false;
                bool isChao = false;
                bool isLow = false;
                csm.SetChargMode(cm.Modes, out MinuteLen, out isMin, out isChao, out isLow);
                //合并打印，增加对菜品的限制如果配置的菜品是重复的以第一个配置的为准
                orderService.UniteOrder(ref order);
                string roomMoneyStr = "包 厢 费：";
                string chaoMoneyStr = "超 时 费：";

                for (int num = 0; num < pmFront.num; num++)//打印份数
                {
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(0x00);
                    SetDefaultVSpacing();
                    FillData(dLine);
                    LF();
                    FillData("账 单 号：" + record.sno);
                    LF();
                    FillData("结账时间：" + record.checkoutTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();

                    #region

                    if (!string.IsNullOrEmpty(record.cardId))
                    {
                        FillData("会员卡号：" + record.cardId);
                        LF();
                        MemberService ms = new MemberService();
                        Member m = ms.GetMember(record.cardId);
                        FillData("会员类型：" + ms.GetMemberTypeName(record.cardId));
                        LF();
                        if (m != null)
                        {
                            FillData("卡内余额：" + ms.GetMemberMoney(record.cardId));
                            LF();
                            if (m.isDebt)
                            {
                                DebtRecordService drs = new DebtRecordService();
                                decimal totalMoney = drs.GetDebtMoney(m.id);
                                DebtClearRecord dcr = drs.GetDebtClearMoney(m.id);
                                totalMoney -= (dcr.pay0 + dcr.pay1 + dcr.pay2 + dcr.pay3 + dcr.pay4 + dcr.pay5);
                                FillData("挂账总额：" + totalMoney.ToString("f2"));
                                LF();
                            }
                            if (m.overTime != null)
                            {
                                FillData("卡有效期：" + ((DateTime)m.overTime).ToString("yyyy-MM-dd HH:mm:ss"));
                                LF();
                            }
                            else if (m.isNum)
                            {
                                FillData("剩余次数：" + m.num);
                                LF();
                            }
                            FillData("本次积分：" + record.getScore);
                            LF();
                            FillData("总 积 分：" + m.score);
                            LF();
                        }
                    }

                    FillData("收 银 员：" + record.userName);
                    LF();

                    if (!string.IsNullOrEmpty(record.remark))
                    {
                        FillData("备注：" + record.remark);
                        LF();
                    }
                    FillData(dLine1);
                    LF();
                    FillData("包 厢 名：" + (string.IsNullOrEmpty(houseInfo.houseName) ? houseInfo.houseId.ToString() : houseInfo.houseName));
                    LF();
                    FillData("包厢类型：" + houseInfo.HouseType.TypeName);
                    LF();
                    FillData("开始时间：" + record.startDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    if (record.exchangeList != null)
                    {
                        for (int i = 0; i < record.exchangeList.Count; i++)
                        {
                            FillData("转台时间：" + record.exchangeList[i].ToString("yyyy-MM-dd HH:mm:ss"));
                            LF();
                        }
                    }
                    FillData("结束时间：" + record.endDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    string str = CalMoneyService.GetUseInfo(record.useTime);
                    if (!string.IsNullOrEmpty(str))
                    {
                        FillData("使用时长：" + str);
                        LF();
                    }
                    FillData(dLine1);
                    LF();
                    if (isLow)
                    {
                        // As in the other overload, a positive difference between original fee and
                        // minimum is what makes the overtime detail print.
                        decimal chao = record.originalHouseMoney - record.minimumMoney;
                        FillData(roomMoneyStr);
                        FillData(Fendanor.Utility.AppUtility.Align(record.minimumMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(roomMoneyStr), 1, ' '));
                        LF();
                        FillData(dLine1);
                        LF();

                        MemberRule mr = new MemberRule();
                        bool isVIP = record.id > 0 && !string.IsNullOrEmpty(record.cardId);
                        MemberRuleService mrs = new MemberRuleService();
                        if (isVIP)
                        {
                            int level = mrs.GetMemberTypeId(record.cardId);
                            mr = mrs.GetMemberRuleByID(level);
                        }
                        else
                        {
                            mr = mrs.GetMemberRuleAll();
                        }

                        Dictionary<string, decimal> roomMoneyDetail = new Dictionary<string, decimal>();
                        Dictionary<string, int> roomTimeDetail = new Dictionary<string, int>();
                        Dictionary<string, TowSlice> roomPriceDetail = new Dictionary<string, TowSlice>();

                        Dictionary<string, decimal> chaoMoneyDetail = new Dictionary<string, decimal>();
                        Dictionary<string, int> chaoTimeDetail = new Dictionary<string, int>();
                        Dictionary<string, TowSlice> chaoPriceDetail = new Dictionary<string, TowSlice>();

                        csm.GetHouseMoneyDetail(houseInfo, mr, out roomMoneyDetail, out roomTimeDetail, out roomPriceDetail);
                        if (chao > 0)
                        {
                            csm.GetChaoMoneyDetail(houseInfo, mr, out chaoMoneyDetail, out chaoTimeDetail, out chaoPriceDetail);
                        }

                        foreach (string key in roomMoneyDetail.Keys)
                        {
                            string hName = key;
                            if (roomPriceDetail[hName].discount > 0)
                                FillData(string.Format("{0} = {1}分x({2}x{3}/60)元 = {4}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(roomTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)roomPriceDetail[hName].price).ToString(), 2, 0, ' '),
                                    Fendanor.Utility.AppUtility.Align(Math.Round(roomPriceDetail[hName].discount / 10, 1).ToString("f1"), 3, 0, ' '),
                                    roomMoneyDetail[hName].ToString("f2")));
                            else
                                FillData(string.Format("{0} = {1}分x({2}/60)元 = {3}元\n",
                                   hName,
                                   Fendanor.Utility.AppUtility.Align(roomTimeDetail[hName].ToString(), 4, 1, ' '),
                                   Fendanor.Utility.AppUtility.Align(((int)roomPriceDetail[hName].memberPrice).ToString(), 2, 0, ' '),
                                   roomMoneyDetail[hName].ToString("f2")));
                            LF();
                        }
                        if (chaoMoneyDetail.Keys.Count > 0)
                        {
                            FillData(chaoMoneyStr);
                            FillData(Fendanor.Utility.AppUtility.Align(chao.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(chaoMoneyStr), 1, ' '));
                            LF();
                            FillData(dLine1);
                            LF();
                        }
                        foreach (string key in chaoMoneyDetail.Keys)
                        {
                            string hName = key;
                            if (chaoPriceDetail[hName].discount > 0)
                                FillData(string.Format("{0} = {1}分x({2}x{3}/60)元 = {4}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(chaoTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)chaoPriceDetail[hName].price).ToString(), 2, 0, ' '),
                                    Fendanor.Utility.AppUtility.Align(Math.Round(chaoPriceDetail[hName].discount / 10, 1).ToString("f1"), 3, 0, ' '),
                                    chaoMoneyDetail[hName].ToString("f2")));
                            else
                                FillData(string.Format("{0} = {1}分x({2}/60)元 = {3}元\n",
                                    hName,
                                    Fendanor.Utility.AppUtility.Align(chaoTimeDetail[hName].ToString(), 4, 1, ' '),
                                    Fendanor.Utility.AppUtility.Align(((int)chaoPriceDetail[hName].memberPrice).ToString(), 2, 0, ' '),
                                    chaoMoneyDetail[hName].ToString("f2")));
                            LF();
                        }
                        if (chaoMoneyDetail.Keys.Count > 0)
                        {
                            FillData(dLine1);
                            LF();
                        }
                    }
                    else if (record.originalHouseMoney > 0)
                    {
                        string msgStr = roomMoneyStr;
                        if (isChao)
                            msgStr = chaoMoneyStr;
                        FillData(msgStr);
                        FillData(Fendanor.Utility.AppUtility.Align(record.originalHouseMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(msgStr), 1, ' '));
                        LF();
                    }
                    if (record.nightMoney != 0)
                    {
                        if ((isLow && record.originalHouseMoney >= record.minimumMoney) || !isLow)
                        {
                            FillData("夜 班 费：");
                            FillData(Fendanor.Utility.AppUtility.Align(record.nightMoney.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("夜 班 费："), 1, ' '));
                            LF();
                        }
                    }
                    if (record.minimumMoneyCha != 0 && !isLow)
                    {
                        SetAlign(0);
                        FillData("消费差额：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.minimumMoneyCha.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("消费差额："), 1, ' '));
                        LF();
                    }
                    foreach (OrderDetail orderDetail in order.DetailList)
                    {
                        string temp = string.Empty;
                        if (orderDetail.isGive)
                            temp += "[赠]";
                        if (orderDetail.Product.isTemp)
                            temp += "[临]";
                        if (orderDetail.Product.isTempPrice)
                            temp += "[时]";



                        string name = Fendanor.Utility.AppUtility.Align(orderDetail.Product.prodName + temp, 20, 0, ' ');
                        decimal sum = orderDetail.isGive ? 0 : ((decimal)orderDetail.count * orderDetail.price);
                        string totalStr = name + orderDetail.count.ToString();
                        FillData(totalStr);
                        FillData(Fendanor.Utility.AppUtility.Align(sum.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(totalStr), 1, ' '));
                        LF();
                        if (orderDetail.Product.prodType.isPrintMater)
                        {
                            List<ProductMaterial> lpm = materialService.GetProductMaterial(orderDetail.productId);
                            foreach (ProductMaterial pm in lpm)
                            {
                                name = Fendanor.Utility.AppUtility.Align(" └" + pm.matName, 20, 0, ' ');
                                FillData(name + pm.matNum * orderDetail.count);
                                LF();
                            }
                        }
                    }
                    FillData(dLine1);
                    LF();

                    decimal productDiscount = order.totalMoney - record.productMoney;
                    decimal roomDiscount = record.originalHouseMoney - (record.houseMoney - record.nightMoney);
                    decimal payed = record.originalHouseMoney + order.totalMoney + record.minimumMoneyCha + record.nightMoney;
                    // The amount due follows the same formula as the other overload. The room
                    // discount is folded in only when the original fee did not exceed the minimum.
                    if (isLow && record.originalHouseMoney <= record.minimumMoney)
                    {
                        payed -= roomDiscount;
                    }

                    FillData("应付金额：");
                    FillData(Fendanor.Utility.AppUtility.Align(payed.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("应付金额："), 1, ' '));
                    LF();
                    if (record.deposit != 0)
                    {
                        FillData("已收押金：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.deposit.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("已收押金："), 1, ' '));
                        LF();
                    }
                    if (record.preferen != 0)
                    {
                        FillData("现金优惠：");
                        FillData(Fendanor.Utility.AppUtility.Align(record.preferen.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("现金优惠："), 1, ' '));
                        LF();
                    }
                    if (roomDiscount != 0)
                    {
                        if ((isLow && record.originalHouseMoney > record.minimumMoney) || !isLow)
                        {
                            FillData("会员包厢优惠：");
                            FillData(Fendanor.Utility.AppUtility.Align(roomDiscount.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("会员包厢优惠："), 1, ' '));
                            LF();
                        }
                    }
                    if (productDiscount != 0)
                    {
                        FillData("会员商品优惠：");
                        FillData(Fendanor.Utility.AppUtility.Align(productDiscount.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount("会员商品优惠："), 1, ' '));
                        LF();
                    }

                    FillData(dLine1);
                    LF();
                    string payName = "现金支付：";
                    if (record.isGua)
                        payName = "挂账金额：";
                    // As above, this flag stays true only when no payment field is positive, and
                    // then the zero paid line is printed.
                    bool isSucceed = true;
                    if (record.pay0 > 0)
                    {
                        isSucceed = false;
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay0.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay1 > 0)
                    {
                        isSucceed = false;
                        payName = "银行卡支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay1.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay2 > 0)
                    {
                        isSucceed = false;
                        payName = "会员卡支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay2.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay3 > 0)
                    {
                        isSucceed = false;
                        payName = "代金券支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay3.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay4 > 0)
                    {
                        isSucceed = false;
                        payName = "微信支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay4.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if (record.pay5 > 0)
                    {
                        isSucceed = false;
                        payName = "支付宝支付：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align(record.pay5.ToString("f2") + "元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    if(isSucceed)
                    {
                        payName = "实付金额：";
                        FillData(payName);
                        FillData(Fendanor.Utility.AppUtility.Align("0.00元", dTotalLength - Encoding.Default.GetByteCount(payName), 1, ' '));
                        LF();
                    }
                    #endregion

                    FillData(dLine1);
                    LF();
                    if (!string.IsNullOrEmpty(ConfigService.ShopAddress))
                    {
                        SetAlign(1);
                        // Address lines wrap at half the rule length in characters, as in the
                        // other checkout layout.
                        for (int i = 0; i < ConfigService.ShopAddress.Length; i += dLine.Length / 2)
                        {
                            int j = ConfigService.ShopAddress.Length - i;
                            if (j > dLine.Length / 2)
                                j = dLine.Length / 2;
                            FillData(ConfigService.ShopAddress.Substring(i, j));
                            LF();
                        }
                    }
                    if (!string.IsNullOrEmpty(ConfigService.ShopPhone))
                    {
                        FillData("预约电话：" + ConfigService.ShopPhone);
                        LF();
                    }
                    SetAlign(1);
                    FillData("谢谢惠顾，欢迎下次光临！");
                    LF();
                    if (record.isBu)
                    {
                        LF();
                        SetAlign(0);
                        FillData(string.Format("补-{0}", DateTime.Now.ToString("yyyyMMddHHmmss")));
                        LF();
                    }
                    if (record.isGua)
                    {
                        LF();
                        SetAlign(0);
                        FillData(string.Format("挂-{0}", DateTime.Now.ToString("yyyyMMddHHmmss")));
                        LF();
                    }
                    PJ(250);
                    SetAlign(0);
                    CUT();
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(pmFront.pname, ex);
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Prints one reminder line per order line, made from the room id and product name, on a
        /// single ticket with one feed and cut. Any exception clears the buffer and returns false
        /// without logging.
        /// </summary>
        private bool PrintStringInKitchen(Order order, string houseId, Printer pmKitchen)
        {
            try
            {
                printerUtility.PrinterName = pmKitchen.pname;
                SetFontSize(1);
                foreach(OrderDetail od in order.DetailList)
                {
                    // Every line in DetailList is printed here. Unlike the kitchen ticket, there
                    // is no isPrintInChu or category filter in this layout.
                    FillData(string.Format("{0}台{1}请加紧做！", houseId, od.Product.prodName));
                    LF();
                }
                PJ(250);
                SetFontSize(0);
                CUT();
            }
            catch
            {
                ClearData();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prints each given string as its own enlarged line, then feeds and cuts once. An empty
        /// list still feeds and cuts.
        /// </summary>
        private bool PrintStringInKitchen( List<string> list, Printer pmKitchen)
        {
            try
            {
                printerUtility.PrinterName = pmKitchen.pname;
                SetFontSize(1);
                foreach (string info in list)
                {
                    FillData(info);
                    LF();
                }
                PJ(250);
                SetFontSize(0);
                CUT();
            }
            catch
            {
                ClearData();
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Builds its bytes in a local list rather than byteList, so a pending buffer is left
        /// alone. The fixed driver name it assigns stays in PrinterName and becomes the target of
        /// any later OpenMoneyBox call.
        /// </summary>
        public void PrintCode()
        {
            printerUtility.PrinterName = "RG-P88V Print Driver";
            List<byte> bList = new List<byte>();
            bList.AddRange(Encoding.Default.GetBytes("测试字符串"));
            bList.Add(0x0A);
            bList.AddRange(new byte[] { 0x1B, 0x61, 0x01 });
            bList.AddRange(Encoding.Default.GetBytes("居中"));
            bList.Add(0x0A);
            bList.AddRange(new byte[] { 0x1B, 0x61, 0x00 });
            bList.AddRange(Encoding.Default.GetBytes("回复左对齐"));
            bList.AddRange(new byte[] { 0x1B, 0x4a, 0xFF });
            //切刀 GS V m调用的方法V0或0-全切, V48或者49-部分切
            bList.AddRange(new byte[] { 0x1D, 0x56, 0x01 });
            printerUtility.SendBytesToPrinter(bList.ToArray());
        }

        #region 日志
        /// <summary>
        /// Writes one print-log entry for a bar or kitchen job. The type gets a reprint suffix when
        /// the order is an alteration print. Any exception, including an empty DetailList, is
        /// swallowed, so logging never changes the print result.
        /// </summary>
        private void LogPrint(string ptype, Order order, string houseId)
        {
            try
            {
                if (order.isAlterPrint)
                    ptype += "-补打";
                // The alteration user takes precedence. Otherwise the first detail's user is
                // logged.
                string user = string.IsNullOrEmpty(order.alterUserId) ? order.DetailList[0].userId : order.alterUserId;
                LogService.PrintLog(DateTime.Now, user, houseId, ptype);
            }
            catch { }
        }     
        #endregion

        #region 退单打印
        /// <summary>
        /// Front-desk return slip. It is public and takes no lock itself, so callers outside
        /// PrintFrontReturnOrder(orderList, houseId, userName) must serialize calls themselves.
        /// </summary>
        public bool PrintFrontReturnOrder(List<OrderDetail> orderList, string houseId, string userName,Printer pmFront)
        {
            if (orderList.Count == 0)
                return true;
            try
            {
                printerUtility.PrinterName = pmFront.pname;
                string dLine = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                StringBuilder resultTitle = new StringBuilder();
                // Name and count columns sum to the line width: 28+4 = 32 for width 0, 34+8 = 42
                // for width 1, and 40+8 = 48 otherwise.
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("名称", pmFront.width == 0 ? 28 : pmFront.width == 1 ? 34 : 40, 0, ' '));
                resultTitle.Append(Fendanor.Utility.AppUtility.Align("数量", pmFront.width == 0 ? 4 : 8, 1, ' '));
                if (pmFront.width == 0)
                {
                    dLine = dLine.Substring(0, 32);
                    dLine1 = dLine1.Substring(0, 32);
                }
                else if (pmFront.width == 1)
                {
                    dLine = dLine.Substring(0, 42);
                    dLine1 = dLine1.Substring(0, 42);
                }
                int dTotalLength = Encoding.Default.GetByteCount(dLine);

                #region
                for (int num = 0; num < pmFront.num; num++)//打印份数
                {
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    LF();
                    SetAlign(0);
                    SetFontSize(0x00);                    
                    string hName = "包间：" + houseId + "退单";
                    // The return slip uses the short year/month/day hour:minute format, so two
                    // returns printed within the same minute show the same time.
                    string _tt = Fendanor.Utility.AppUtility.Align("时间：" + DateTime.Now.ToString("yy/MM/dd HH:mm"), dTotalLength - Encoding.Default.GetByteCount(hName), 1, ' ');
                    FillData(hName + _tt);

                    LF();
                    FillData(dLine);
                    LF();
                    FillData(resultTitle.ToString());
                    LF();
                    foreach (OrderDetail od in orderList)
                    {
                        
                        string rTemplate = string.Empty;
                        if (od.isGive)
                            rTemplate += "[赠]";
                        if (od.Product.isTemp)
                            rTemplate += "[临]";
                        if (od.Product.isTempPrice)
                            rTemplate += "[时]";

                        string resultCon = Fendanor.Utility.AppUtility.Align(od.Product.prodName + rTemplate, pmFront.width == 0 ? 28 : pmFront.width == 1 ? 34 : 40, 0, ' ');
                        // The returned quantity is printed, not the ordered count.
                        resultCon += Fendanor.Utility.AppUtility.Align(od.returnCount.ToString(), pmFront.width == 0 ? 4 : 8, 1, ' ');
                        FillData(resultCon);
                        LF();
                   }

                    FillData(dLine1);
                    FillData("操作员：" + userName);
                    LF();
                    LF();
                    PJ(255);
                    CUT();
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                AppUtility.LogError(pmFront.pname, ex);
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Kitchen return slips list each qualifying returned line with time and operator, then
        /// feed and cut once per copy. isDefault has the same meaning as in PrintKitchenOrder, so a
        /// fallback printer lists every kitchen return.
        /// </summary>
        public bool PrintKitchenReturnOrder(List<OrderDetail> orderList, string houseId, string userName, Printer pmKitchen)
        {
            try
            {
                printerUtility.PrinterName = pmKitchen.pname;
                //类别未指定打印机时用的默认打印机（GetPrinterList）印全部商品
                bool isDefault = !orderList.Exists(o => o.isPrintInChu && o.Product.prodType.printers == pmKitchen.id.ToString());
                for (int num = 0; num < pmKitchen.num; num++)//打印份数
                {
                    SetFontSize(1);
                    foreach (OrderDetail od in orderList)
                    {
                        if ((!isDefault && od.Product.prodType.printers != pmKitchen.id.ToString()) || !od.isPrintInChu)
                            continue;
                        // Each returned line becomes four lines: room, product and returned
                        // quantity, then time, operator and a blank line.
                        FillData(string.Format("{0}：({1})退单x{2}", houseId, od.Product.prodName, od.returnCount));
                        LF();
                        FillData("时间：" + DateTime.Now.ToString("yy/MM/dd HH:mm"));
                        LF();
                        FillData("操作员：" + userName);
                        LF();
                        LF();
                    }
                    PJ(250);
                    SetFontSize(0);
                    CUT();
                }
            }
            catch
            {
                ClearData();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bar return slips mirror the kitchen version but filter on isPrintInBar and read the
        /// name, id and copy count from the PrinterModel built by the wrapper.
        /// </summary>
        public bool PrintBarReturnOrder(List<OrderDetail> orderList, string houseId, string userName, PrinterModel pmBar)
        {
            try
            {
                printerUtility.PrinterName = pmBar.name;
                //类别未指定打印机时用的默认打印机（GetPrinterList）印全部商品
                bool isDefault = !orderList.Exists(o => o.isPrintInBar && o.Product.prodType.printers == pmBar.id.ToString());
                for (int num = 0; num < pmBar.num; num++)//打印份数
                {
                    SetFontSize(1);
                    foreach (OrderDetail od in orderList)
                    {
                        if ((!isDefault && od.Product.prodType.printers != pmBar.id.ToString()) || !od.isPrintInBar)
                            continue;
                        FillData(string.Format("{0}：({1})退单x{2}", houseId, od.Product.prodName, od.returnCount));
                        LF();
                        FillData("时间：" + DateTime.Now.ToString("yy/MM/dd HH:mm"));
                        LF();
                        FillData("操作员：" + userName);
                        LF();
                        LF();
                    }
                    PJ(250);
                    SetFontSize(0);
                    CUT();
                }
            }
            catch
            {
                ClearData();
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// 打印押金单
        /// </summary>
        private bool PrintYaJin(HouseRecord record, HouseInfo houseInfo, Printer pmFront)
        {
            try
            {
                // The deposit slip is built and cut once per copy. The printer name and rules are
                // set again on every pass, with the same values each time.
                for (int num = 0; num < pmFront.num; num++)
                {
                    printerUtility.PrinterName = pmFront.pname;
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(1);
                    // Text stays at size 1 with spacing 32 for the whole slip. Spacing, size and
                    // alignment are reset just before the cut.
                    SetVSpacing(32);
                    string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                    string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                    if (pmFront.width == 0)
                    {
                        dLine = dLine.Substring(0, 32);
                        dLine1 = dLine1.Substring(0, 32);
                    }
                    else if (pmFront.width == 1)
                    {
                        dLine = dLine.Substring(0, 42);
                        dLine1 = dLine1.Substring(0, 42);
                    }
                    FillData(dLine);
                    LF();
                    FillData("账 单 号：" + record.sno);
                    LF();
                    FillData("房 间 号：" + (string.IsNullOrEmpty(houseInfo.houseName) ? houseInfo.houseId.ToString() : houseInfo.houseName));
                    LF();
                    FillData("房间类型：" + houseInfo.HouseType.TypeName);
                    LF();
                    FillData("时    间：" + record.insertedTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    // A positive deposit prints as paid. Zero or negative prints under the refund
                    // label as an absolute value, so −50 prints 50.
                    if (record.deposit > 0)
                    {
                        FillData("缴 押 金：" + record.deposit);
                        LF();
                    }
                    else
                    {
                        FillData("退 押 金：" + Math.Abs(record.deposit));
                        LF();
                    }
                    FillData("收 银 员：" + record.userName);
                    LF();
                    if (!string.IsNullOrEmpty(record.remark))
                    {
                        FillData("备注：" + record.remark);
                        LF();
                    }
                    FillData("客人签字：");
                    LF();
                    FillData(dLine1);
                    LF();
                    if (!string.IsNullOrEmpty(ConfigService.ShopAddress))
                    {

                        SetAlign(1);
                        for (int i = 0; i < ConfigService.ShopAddress.Length; i += dLine.Length / 2)
                        {
                            int j = ConfigService.ShopAddress.Length - i;
                            if (j > dLine.Length / 2)
                                j = dLine.Length / 2;
                            FillData(ConfigService.ShopAddress.Substring(i, j));
                            LF();
                        }
                    }
                    if (!string.IsNullOrEmpty(ConfigService.ShopPhone))
                    {
                        SetAlign(1);
                        FillData("预约电话：" + ConfigService.ShopPhone);
                        LF();
                    }
                    SetAlign(0);
                    FillData("注：结账时请出示本押金单，离店后自行作废。");
                    LF();
                    PJ(250);
                    SetDefaultVSpacing();
                    SetFontSize(0);
                    SetAlign(0);
                    CUT();
                }
                return true;
            }
            catch
            {
                ClearData();
                return false;
            }
        }
        /// <summary>
        /// 打印兑换单
        /// </summary>
        private bool PrintExchange(Member member, ExchangeRecord er, Printer pmFront)
        {
            try
            {
                for (int num = 0; num < pmFront.num; num++)
                {
                    printerUtility.PrinterName = pmFront.pname;
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(1);
                    SetVSpacing(32);
                    string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                    string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                    if (pmFront.width == 0)
                    {
                        dLine = dLine.Substring(0, 32);
                        dLine1 = dLine1.Substring(0, 32);
                    }
                    else if (pmFront.width == 1)
                    {
                        dLine = dLine.Substring(0, 42);
                        dLine1 = dLine1.Substring(0, 42);
                    }
                    FillData(dLine);
                    LF();
                    FillData("会员卡号：" + member.cardNo);
                    LF();
                    MemberService ms = new MemberService();
                    FillData("会员类型：" + ms.GetMemberTypeName(member.level));
                    LF();
                    FillData("兑换时间：" + er.time.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    FillData("兑换积分：" + er.score.ToString());
                    LF();
                    if (!string.IsNullOrEmpty(er.proId))
                    {
                        FillData("兑换商品：" + er.proName);
                        LF();
                        FillData("兑换数量：" + er.proNum);
                        LF();
                    }
                    else
                    {
                        // The exchanged cash equals points divided by the configured
                        // points-per-unit, truncated by the int cast. For example, 550 / 100 = 5.5
                        // prints 5. A rule value of 0 throws DivideByZeroException, which the
                        // catch turns into false.
                        decimal m = er.score / (decimal)ConfigService.RuleScoreExchangeMoney;
                        FillData("兑换金额：" + (int)m);
                        LF();
                    }
                    FillData("当前积分：" + member.score);
                    LF();
                    FillData("收 银 员：" + er.userName);
                    LF();
                    if (!string.IsNullOrEmpty(er.remark))
                    {
                        FillData("备注：" + er.remark);
                        LF();
                    }
                    FillData(dLine1);
                    LF();
                    if (!string.IsNullOrEmpty(ConfigService.ShopAddress))
                    {

                        SetAlign(1);
                        for (int i = 0; i < ConfigService.ShopAddress.Length; i += dLine.Length / 2)
                        {
                            int j = ConfigService.ShopAddress.Length - i;
                            if (j > dLine.Length / 2)
                                j = dLine.Length / 2;
                            FillData(ConfigService.ShopAddress.Substring(i, j));
                            LF();
                        }
                    }
                    if (!string.IsNullOrEmpty(ConfigService.ShopPhone))
                    {
                        SetAlign(1);
                        FillData("预约电话：" + ConfigService.ShopPhone);
                        LF();
                    }
                    PJ(250);
                    SetDefaultVSpacing();
                    SetFontSize(0);
                    SetAlign(0);
                    CUT();
                }
                return true;
            }
            catch
            {
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// 打印会员充值单
        /// </summary>
        private bool PrintRecharge(Member member, RechargeRecord rr, Printer pmFront)
        {
            try
            {
                for (int num = 0; num < pmFront.num; num++)
                {
                    printerUtility.PrinterName = pmFront.pname;
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(1);
                    SetVSpacing(32);
                    string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                    string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                    if (pmFront.width == 0)
                    {
                        dLine = dLine.Substring(0, 32);
                        dLine1 = dLine1.Substring(0, 32);
                    }
                    else if (pmFront.width == 1)
                    {
                        dLine = dLine.Substring(0, 42);
                        dLine1 = dLine1.Substring(0, 42);
                    }
                    FillData(dLine);
                    LF();
                    FillData("会员卡号：" + member.cardNo);
                    LF();
                    MemberService ms = new MemberService();
                    FillData("会员类型：" + ms.GetMemberTypeName(member.level));
                    LF();
                    FillData("充值时间：" + rr.time.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    // Recharge type 1 prints the bank card label, and any other value prints cash.
                    FillData("充值方式：" + (rr.rechType == 1 ? "银行卡" : "现金"));
                    LF();
                    FillData("充值金额：" + rr.rechMoney);
                    LF();
                    // The cash-back line appears only for a positive amount. The current balance
                    // that follows is read from the member object as passed in.
                    if (rr.returnMoney > 0)
                    {
                        FillData("返现金额：" + rr.returnMoney);
                        LF();
                    }
                    FillData("当前金额：" + member.money);
                    LF();
                    FillData("收 银 员：" + rr.userName);
                    LF();
                    FillData(dLine1);
                    LF();
                    if (!string.IsNullOrEmpty(ConfigService.ShopAddress))
                    {
                        SetAlign(1);
                        for (int i = 0; i < ConfigService.ShopAddress.Length; i += dLine.Length / 2)
                        {
                            int j = ConfigService.ShopAddress.Length - i;
                            if (j > dLine.Length / 2)
                                j = dLine.Length / 2;
                            FillData(ConfigService.ShopAddress.Substring(i, j));
                            LF();
                        }
                    }
                    if (!string.IsNullOrEmpty(ConfigService.ShopPhone))
                    {
                        SetAlign(1);
                        FillData("预约电话：" + ConfigService.ShopPhone);
                        LF();
                    }
                    PJ(250);
                    SetDefaultVSpacing();
                    SetFontSize(0);
                    SetAlign(0);
                    CUT();
                }
                return true;
            }
            catch
            {
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// 交接班次
        /// </summary>
        private bool PrintShiftWork(ShiftModel sm, Printer pmFront)
        {

            // Handover slip: time span, debt figures, then income, expense and handover sections.
            // Every amount is right-aligned against one of two widths that depend on the label
            // length.
            try
            {
                for (int num = 0; num < pmFront.num; num++)
                {
                    printerUtility.PrinterName = pmFront.pname;
                    SetAlign(1);
                    SetFontSize(1);
                    FillData(ConfigService.ShopName);
                    LF();
                    SetAlign(0);
                    SetFontSize(0x00);
                    SetDefaultVSpacing();
                    string dLine = Fendanor.Utility.AppUtility.Align("=", 48, 0, '=');
                    string dLine1 = Fendanor.Utility.AppUtility.Align("-", 48, 0, '-');
                    if (pmFront.width == 0)
                    {
                        dLine = dLine.Substring(0, 32);
                        dLine1 = dLine1.Substring(0, 32);
                    }
                    else if (pmFront.width == 1)
                    {
                        dLine = dLine.Substring(0, 42);
                        dLine1 = dLine1.Substring(0, 42);
                    }
                    int dTotalLength = Encoding.Default.GetByteCount(dLine);

                    FillData(dLine);
                    LF();
                    FillData("开始时间：" + sm.beginTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    FillData("结束时间：" + sm.endTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    LF();
                    FillData("挂账金额：" + sm.debtMoney.ToString("f2")  + "元");
                    LF();
                    FillData("清账金额：" + sm.clearDebtMoney.ToString("f2") + "元");
                    LF();
                    LF();
                    FillData("【收入】：");
                    LF();
                    FillData(dLine1);
                    LF();
                    // pos1 suits four-character labels and posMax five-character ones. On a
                    // 32-column printer with two bytes per Chinese character, the two widths are
                    // 32 − 10 = 22 and 32 − 12 = 20, which is why the longer labels use posMax.
                    int pos1 = dTotalLength - Encoding.Default.GetByteCount("一二三四：");
                    int posMax = dTotalLength - Encoding.Default.GetByteCount("一二三四五：");


                    FillData("现金消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyCash.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("银行卡消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyBank.ToString("f2") + "元", posMax, 1, ' '));
                    LF();
                    FillData("会员卡消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyMember.ToString("f2") + "元", posMax, 1, ' '));
                    LF();
                    FillData("代金券消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyCoupon.ToString("f2") + "元", posMax, 1, ' '));
                    LF();
                    FillData("微信消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyWX.ToString("f2") + "元", posMax, 1, ' '));
                    LF();
                    FillData("支付宝消费：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyAli.ToString("f2") + "元", posMax, 1, ' '));
                    LF();
                    FillData("现金收入：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyRevenue.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("会员充值：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyRecharge.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("前班结余：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyPrev.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    LF();
                    FillData("【支出】：");
                    LF();
                    FillData(dLine1);
                    LF();
                    FillData("现金支出：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.moneyPayment.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    LF();
                    FillData("【交接】：");
                    LF();
                    FillData(dLine1);
                    LF();
                    FillData("现金总额：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.totalMoney.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("上缴金额：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.uploadMoney.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("转到下班：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.downloadMoney.ToString("f2") + "元", pos1, 1, ' '));
                    LF();
                    FillData("交 班 人：");
                    // The names of the outgoing and incoming staff are right-aligned in the same
                    // width as the four-character amount labels.
                    FillData(Fendanor.Utility.AppUtility.Align(sm.fromUserName, pos1, 1, ' '));
                    LF();
                    FillData("接 班 人：");
                    FillData(Fendanor.Utility.AppUtility.Align(sm.toUserName, pos1, 1, ' '));
                    LF();
                    FillData(dLine1);
                    LF();
                    PJ(250);
                    SetDefaultVSpacing();
                    SetFontSize(0);
                    SetAlign(0);
                    CUT();
                }
                return true;
            }
            catch
            {
                ClearData();
                return false;
            }
        }

        /// <summary>
        /// Shared by every instance because it is static. Each public wrapper takes it around
        /// printer selection and layout, so only one wrapped print job runs at a time in the
        /// process.
        /// </summary>
        private static object lockObj = new object();
    }
}
