/*
 * Prints or previews a tabular report as a multi-page grid with a totals row. Print picks a data
 * query by report name, feeding it the filter properties the caller set. It then works out the
 * page count and sums the total columns into a one-row string table. After that it hands the
 * shared PrintDocument to the printer, or to a preview dialog first. The document's events then
 * draw one page per call, from the same fields: fcList gives the column layout, reportData the
 * rows, totalTable the totals, and printPageNum/printPageCount track paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Fendanor.Model;
using Fendanor.Utility;

namespace Fendanor.Data
{
    /// <summary>
    /// Callers set the filter properties and optionally IsPreview, then call Print with a report
    /// name; one instance keeps its document and counters between calls.
    /// </summary>
    public class ReportPrint
    {
        private ReportService reportService;
        private PrinterManager printService;

        /// <summary>
        /// Every row the selected query returned, fetched with page 1 and a page size of
        /// int.MaxValue so that all rows land on the printout.
        /// </summary>
        private DataTable reportData;
        /// <summary>
        /// Holds at most one row, in which every column is a string: the summed totals, with the
        /// label in the first printed column.
        /// </summary>
        private DataTable totalTable;

        /// <summary>
        /// Field settings for the report; order sets column order, isPrint decides visibility,
        /// isTotal decides summing, and width/align drive layout.
        /// </summary>
        private List<FieldCheck> fcList;
        /// <summary>
        /// Running sums keyed by field name, covering only fields flagged isTotal.
        /// </summary>
        private Dictionary<string, decimal> totalDic;

        private DateTime? startTime;
        private DateTime? endTime;

        public DateTime? StartTime { get { return startTime; } set { startTime = value; } }
        public DateTime? EndTime { get { return endTime; } set { endTime = value; } }

        private PrintDocument printDocument;

        #region 中间传参数用的
        /// <summary>
        /// Filter values passed through to the queries in Print; each report case reads only the
        /// ones its service method takes.
        /// </summary>
        private string keyword;
        private int dateType;
        private int typeId;
        private int userId;
        private string userName1;
        private string userName2;
        private string macAddress;
        private bool isPreview;
        private bool isLike;
        private bool isCom;
        private string sNO;
        private string houseId;
        public string Keyword { get { return keyword; } set { keyword = value; } }
        public int DateType { get { return dateType; } set { dateType = value; } }
        public int TypeId { get { return typeId; } set { typeId = value; } }
        public int UserId { get { return userId; } set { userId = value; } }
        public string UserName1 { get { return userName1; } set { userName1 = value; } }
        public string UserName2 { get { return userName2; } set { userName2 = value; } }
        public string MacAddress { get { return macAddress; } set { macAddress = value; } }
        public bool IsPreview { get { return isPreview; } set { isPreview = value; } }
        public bool IsLike { get { return isLike; } set { isLike = value; } }
        public bool IsCom { get { return isCom; } set { isCom = value; } }
        public string SNO { get { return sNO; } set { sNO = value; } }
        public string HouseId { get { return houseId; } set { houseId = value; } }
        #endregion

        private const  string totalTitle = "合计：";
        /// <summary>
        /// Number of printed fields, set by InitTotalDic and compared with landscapeCount for
        /// orientation and rows per page.
        /// </summary>
        private int columns = 0;
        /// <summary>
        /// Row count reported by the query, which drives the page count.
        /// </summary>
        private int totalCount = 0;
        /// <summary>
        /// Data rows per page, 50 in portrait; InitPageNum lowers it to 32 for landscape.
        /// </summary>
        private int rowCount = 50;
        /// <summary>
        /// One-based number of the page being drawn next.
        /// </summary>
        private int printPageNum = 1;
        /// <summary>
        /// Pages still to draw; PrintPage counts it down and stops when it reaches zero.
        /// </summary>
        private int printPageCount = 1;
        /// <summary>
        /// More printed columns than this switches the page to landscape.
        /// </summary>
        private int landscapeCount = 7;

        public ReportPrint()
        {
            this.printService = new PrinterManager();
            this.reportService = new ReportService();
            this.totalDic = new Dictionary<string, decimal>();

            this.printDocument = new PrintDocument();
            // The printer comes from configuration, and StandardPrintController prints without
            // showing a progress dialog.
            this.printDocument.PrinterSettings.PrinterName = ConfigService.ReportPrinter;
            this.printDocument.PrintController = new StandardPrintController();
            this.printDocument.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);
            this.printDocument.QueryPageSettings += new QueryPageSettingsEventHandler(printDocument_QueryPageSettings);
        }

        /// <summary>
        /// 为打印准备数据
        /// </summary>
        public void Print(string reportName)
        {
            // Fields must load first, because InitTotalDic reads them to set columns, and
            // InitPageNum needs that count.
            fcList = reportService.GetFieldByReportName(reportName);
            totalDic = InitTotalDic();
            switch (reportName)
            {
                // Each case fills reportData and totalCount; HouseTime has no count output, so its
                // count is taken from the returned rows.
                case "Revenue": reportData = reportService.GetReportByDate(DateType, StartTime, EndTime, ConfigService.BusBeginTime, 1, int.MaxValue, out totalCount);
                    break;
                case "RevenueDetail": reportData = reportService.GetBusinessCensus(StartTime, EndTime, SNO, HouseId, UserName1, UserId, 1, int.MaxValue, out totalCount);
                    break;
                case "Product": reportData = reportService.GetProductReport(TypeId, Keyword, StartTime, EndTime, 1, int.MaxValue, out totalCount);
                    break;
                case "ProductType": reportData = reportService.GetProductTypeReport(StartTime, EndTime, ConfigService.BusBeginTime, DateType, TypeId, 1, int.MaxValue, out totalCount);
                    break;
                case "Member": reportData = reportService.GetMemberConsumeReport(StartTime, EndTime, Keyword, TypeId, 1, int.MaxValue, out totalCount);
                    break;
                case "House": reportData = reportService.GetHouseReport(StartTime, EndTime, Keyword, TypeId, 1, int.MaxValue, out totalCount);
                    break;
                case "HouseTime": reportData = reportService.GetHouseTimeReport(StartTime, EndTime, Keyword);
                    totalCount = reportData.Rows.Count;
                    break;
                case "MoneyShift": UserService userService = new UserService();
                    reportData = userService.GetShiftWork(StartTime, EndTime, UserName1, UserName2, MacAddress, 1, int.MaxValue, out totalCount);
                    break;
                case "StockRecord": reportData = reportService.GetStockRecordList(StartTime, EndTime, Keyword, TypeId, 1, int.MaxValue, out totalCount);
                    break;
                case "SaleRecord": OrderService orderService = new OrderService();
                    reportData = orderService.GetOrderDetailList(StartTime, EndTime, TypeId, Keyword, UserName1, IsCom, IsLike, 1, int.MaxValue, out totalCount);
                    break;
                case "DepositRecord": reportData = reportService.GetDepositRecordReport(StartTime, EndTime, Keyword, 1, int.MaxValue, out totalCount);
                    break;
                case "BestSell": reportData = reportService.GetBestSellReport(StartTime, EndTime, ConfigService.BusBeginTime, 1, int.MaxValue, out totalCount);
                    break;
                // An unknown report name prints nothing and leaves earlier data in place.
                default: return;
            }

            // Page count must be known before FillTotalDic and before printing, since PrintPage
            // reads it on every page.
            InitPageNum();
            FillTotalDic();

            printDocument.DocumentName = this.reportService.GetReportTitle(reportName);

            // The preview renders every page and so uses up the page counter; PrintPage resets it
            // when printing follows.
            if (IsPreview)
            {
                PrintPreviewDialog ppd = new PrintPreviewDialog();
                ppd.PrintPreviewControl.Zoom = 1;
                ppd.ShowIcon = false;
                ppd.Document = printDocument;
                // The document prints only when the dialog returns OK.
                if (ppd.ShowDialog() == DialogResult.OK)
                {
                    printDocument.Print();
                }
                ppd.Dispose();
            }
            else
            {
                printDocument.Print();
            }
        }

        /// <summary>
        /// 计算打印页数
        /// </summary>
        private void InitPageNum()
        {
            // The landscape layout fits fewer rows, so rowCount drops to 32; nothing here sets it
            // back to 50.
            if (columns > landscapeCount)
            {
                rowCount = 32;
            }
            printPageNum = 1;
            // The extra 1 reserves a slot for the totals row; the result is rounded up, e.g. 50
            // rows at 50 per page gives 51/50 = 1 with remainder 1, so 2 pages, while 99 rows
            // gives exactly 2.
            printPageCount = (totalCount + 1) / rowCount;
            if ((totalCount + 1) % rowCount != 0)
            {
                printPageCount++;
            }
        }

        /// <summary>
        /// 初始化总计集合
        /// </summary>
        private Dictionary<string, decimal> InitTotalDic()
        {
            // Counts printed fields into columns as a side effect, in addition to building the
            // zeroed totals dictionary.
            int count = 0;
            Dictionary<string, decimal> newDic = new Dictionary<string, decimal>();
            foreach (FieldCheck fc in fcList)
            {
                if (fc.isTotal)
                {
                    // Add throws if two total fields share a name.
                    newDic.Add(fc.field, 0);
                }
                if (fc.isPrint)
                {
                    count++;
                }
            }
            columns = count;
            return newDic;
        }

        /// <summary>
        ///取总计表数据 
        /// </summary>
        private void FillTotalDic()
        {
            // Any failure, such as a total field missing from reportData or a value that won't
            // convert to decimal, is logged and swallowed, leaving totalTable as far as it got.
            try
            {
                List<string> fields = new List<string>();
                fields.AddRange(totalDic.Keys);

                for (int i = 0; i < reportData.Rows.Count; i++)
                {
                    foreach (string s in fields)
                    {
                        // Null and empty cells are skipped rather than counted as zero, so they
                        // don't break the decimal conversion.
                        if (reportData.Rows[i][s] != DBNull.Value && reportData.Rows[i][s].ToString() != string.Empty)
                        {
                            totalDic[s] = totalDic[s] + Convert.ToDecimal(reportData.Rows[i][s]);
                        }
                    }
                }

                // Clone copies the columns without rows; since the table is empty, each column's
                // type can still be changed.
                totalTable = reportData.Clone();
                if (reportData.Rows.Count > 0)
                {
                    for (int i = 0; i < totalTable.Columns.Count; i++)
                    {
                        // An auto-increment column can't take the string type, so the flag is
                        // cleared before the change.
                        if (totalTable.Columns[i].AutoIncrement)
                        {
                            totalTable.Columns[i].AutoIncrement = false;
                        }
                        // String columns let the totals row hold the label text in a column that
                        // may be numeric in the data.
                        totalTable.Columns[i].DataType = typeof(string);
                    }
                    DataRow dr = totalTable.NewRow();
                    string columnName = string.Empty;
                    for (int i = 0; i < totalTable.Columns.Count; i++)
                    {
                        columnName = totalTable.Columns[i].ColumnName;
                        if (totalDic.ContainsKey(columnName))
                        {
                            dr[columnName] = totalDic[columnName].ToString();
                        }
                        else
                        {
                            dr[columnName] = string.Empty;
                        }
                    }
                    string label = string.Empty;
                    // The label goes into the first printed field, overwriting its total if that
                    // field is also summed.
                    for (int i = 0; i < fcList.Count; i++)
                    {
                        if (fcList[i].isPrint)
                        {
                            label = fcList[i].field;
                            break;
                        }
                    }
                    if (label != string.Empty)
                    {
                        dr[label] = totalTitle;
                    }
                    totalTable.Rows.Add(dr);
                }

            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Applies landscape to every page whenever there are more printed columns than
        /// landscapeCount.
        /// </summary>
        private void printDocument_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            if (columns > landscapeCount)
            {
                e.PageSettings.Landscape = true;
            }
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            //Draw
            Graphics graphics = e.Graphics;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // A page count of zero or less means an earlier run such as a preview finished, so the
            // counters are reset and this run starts again at page 1.
            if (graphics.VisibleClipBounds.X >= 0 && this.printPageCount <= 0)
            {
                this.InitPageNum();
            }
            #region 画表头
            Font fRevenueTitleFont = new Font("宋体", 16, FontStyle.Bold);
            Font fRevenueDateFont = new Font("宋体", 9);
            Font fRevenueFont = new Font("宋体", 9, FontStyle.Bold);
            Brush blackBrush = new SolidBrush(Color.Black);

            SizeF reportTitleSize = graphics.MeasureString(this.printDocument.DocumentName, fRevenueTitleFont);
            SizeF contentSize = graphics.MeasureString("宋", fRevenueDateFont);

            // The title is centred across the full page width at a fixed top of 10.
            PointF pointRevenue = new PointF((e.PageBounds.Width - reportTitleSize.Width) / 2, 10);
            graphics.DrawString(this.printDocument.DocumentName, fRevenueTitleFont, blackBrush, pointRevenue);

            float xMarginLeft = ConfigService.ReportMarginLeft;
            string dateRange = string.Empty;
            // Start only gives "start >>", end only gives "end <<", and both give "start ～ end";
            // with neither the line is empty.
            if (this.startTime.HasValue)
            {
                dateRange = "日期：" + this.startTime.ToString() + " >>";
            }
            if (this.endTime.HasValue)
            {
                dateRange = "日期：" + this.endTime.ToString() + " <<";
            }
            if (this.startTime.HasValue && this.endTime.HasValue)
            {
                dateRange = "日期：" + this.startTime.ToString() + " ～ " + this.endTime.ToString();
            }
            graphics.DrawString(dateRange, fRevenueFont, blackBrush, new PointF(xMarginLeft, reportTitleSize.Height + 5));
            float titleWidth = xMarginLeft;
            // Column boundary x positions: the left margin, then the running sum of each printed
            // width, so n printed columns give n+1 entries.
            List<float> lineList = new List<float>();
            lineList.Add(titleWidth);

            float tempWidth = 0;
            foreach (FieldCheck fc in fcList)
            {
                if (fc.isPrint)
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Near;
                    format.Trimming = StringTrimming.EllipsisWord;
                    tempWidth = titleWidth;
                    // align 2 anchors the text at the column's right edge with far alignment;
                    // align 1 anchors it at the middle, centred; any other value left-aligns it at
                    // the column start.
                    if (fc.align == 2)
                    {
                        tempWidth += fc.width;
                        format.Alignment = StringAlignment.Far;
                    }
                    else if (fc.align == 1)
                    {
                        tempWidth += fc.width / 2;
                        format.Alignment = StringAlignment.Center;
                    }
                    graphics.DrawString(fc.title, fRevenueFont, blackBrush, new PointF(tempWidth, 70), format);  //增长标题集
                    format.Dispose();
                    titleWidth += fc.width;
                    lineList.Add(titleWidth);   //增长线集
                }
            }

            // Horizontal rules above and below the header row span from the left margin to the
            // right edge of the last column.
            graphics.DrawLine(System.Drawing.Pens.Black, xMarginLeft, 60, titleWidth, 60);
            graphics.DrawLine(System.Drawing.Pens.Black, xMarginLeft, 60 + (contentSize.Height + 2) + 10, titleWidth, 60 + (contentSize.Height + 2) + 10);
            #endregion

            #region 画内容，总计
            // Starts at the header's y of 70; each row adds the text height plus 5 before drawing,
            // so the first data row sits below the header.
            PointF pointRevenueData = new PointF(0, 70);
            float lastLineTop = 0;
            for (int i = 0; i < this.rowCount; i++)
            {
                // Global row index for this slot, e.g. page 2 with 50 per page covers rows 50 to
                // 99; with 60 rows, 50–59 are data, 60 is the totals row, and 61 onward are
                // skipped.
                int dataRow = (printPageNum - 1) * rowCount + i;
                if (dataRow > this.reportData.Rows.Count)
                {
                    continue;
                }
                pointRevenueData = new PointF(xMarginLeft, pointRevenueData.Y + (contentSize.Height + 5));
                int tempInt = 0;
                string temp = string.Empty;
                // tempInt counts skipped fields, so j - tempInt is the index of this printed
                // column in lineList.
                for (int j = 0; j < fcList.Count; j++)
                {
                    if (!fcList[j].isPrint)
                    {
                        tempInt++;
                        continue;
                    }
                    pointRevenueData.X = lineList[j - tempInt];
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Near;
                    format.Trimming = StringTrimming.EllipsisWord;
                    if (fcList[j].align == 2)
                    {
                        pointRevenueData.X += fcList[j].width;
                        format.Alignment = StringAlignment.Far;
                    }
                    else if (fcList[j].align == 1)
                    {
                        pointRevenueData.X += fcList[j].width / 2;
                        format.Alignment = StringAlignment.Center;
                    }
                    // The slot right after the last data row shows the totals row; if there are no
                    // totals, the cell keeps this row's previous text.
                    if (dataRow < reportData.Rows.Count)
                    {
                        temp = this.reportData.Rows[dataRow][fcList[j].field].ToString();
                    }
                    else if(this.totalTable.Rows.Count > 0)
                    {
                        temp = this.totalTable.Rows[0][fcList[j].field].ToString();
                    }
                    graphics.DrawString(temp, fRevenueDateFont, blackBrush, pointRevenueData, format);
                    format.Dispose();
                }

                lastLineTop = pointRevenueData.Y + (contentSize.Height + 2);
                // The last slot on the page and the totals row get a rule 2 units lower than
                // usual.
                if (i == this.rowCount - 1 || dataRow == reportData.Rows.Count)
                {
                    lastLineTop += 2;
                }
                graphics.DrawLine(System.Drawing.Pens.Black, xMarginLeft, lastLineTop, titleWidth, lastLineTop);
            }            
                        
            // Vertical column lines run from the top header rule to 20 below the last drawn row.
            for (int i = 0; i < lineList.Count; i++)
            {
                graphics.DrawLine(System.Drawing.Pens.Black, lineList[i], 60, lineList[i], pointRevenueData.Y + 20);
            }          
            #endregion
                       
            graphics.DrawString("Page " + printPageNum, fRevenueDateFont, blackBrush, new PointF((e.PageBounds.Width - reportTitleSize.Width) / 2, pointRevenueData.Y + 30));
            // Counters advance after each page; HasMorePages keeps the document asking for pages
            // until printPageCount reaches zero.
            printPageNum++;
            printPageCount--;
            e.HasMorePages = printPageCount > 0;
            // The print time appears only on the final page, below the page number.
            if (!e.HasMorePages)
            {
                string printDate = AppUtility.Align("打印时间：" + DateTime.Now.ToString(), 30, 0, ' ');
                graphics.DrawString(printDate, fRevenueDateFont, blackBrush, new PointF(xMarginLeft, pointRevenueData.Y + 60));
            }            
            fRevenueTitleFont.Dispose();
            fRevenueDateFont.Dispose();
            fRevenueFont.Dispose();
            blackBrush.Dispose();
        }

    }
}
