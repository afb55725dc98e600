/*
 * Lets tests see what the two printer stubs received: receipt printers append raw bytes to a .prn
 * file per printer name, and the report printer is a CUPS queue whose jobs land as .ps files, all
 * in one spool folder. The static constructor fixes that folder and publishes it through
 * FENDANOR_SPOOL so the stubs write where the tests read. Receipt and Cuts decode and count
 * receipt output, while SetupQueue, WaitJob and JobText create the queue, wait for a job and
 * extract its text with Ghostscript.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Fendanor.Model;
using Fendanor.Data;

namespace Fendanor.Tests
{
    /// <summary>
    /// 打印机的替身：小票打印机（stubs/winspool）把每个任务追加到 $FENDANOR_SPOOL/&lt;打印机名称&gt;.prn；
    /// 报表打印机（stubs/cups）是 CUPS 队列 Queue，每个任务写成 $FENDANOR_SPOOL/&lt;队列名&gt;-&lt;任务号&gt;.ps
    /// </summary>
    public static class Spool
    {
        /// <summary>
        /// 替身写入的文件夹：环境变量 FENDANOR_SPOOL，未设置时为测试输出目录下的 spool
        /// </summary>
        public static readonly string Dir;

        /// <summary>
        /// 报表打印机的 CUPS 队列名；cupsd 为整台机器共用，各工作区以自己的数据库端口区分
        /// </summary>
        public static readonly string Queue = "FendanorReport" + Environment.GetEnvironmentVariable("FENDANOR_DB_PORT");

        static Spool()
        {
            // Setting the variable when it is missing makes code in this process, and child
            // processes started afterwards, use the same folder.
            Dir = Environment.GetEnvironmentVariable("FENDANOR_SPOOL");
            if (string.IsNullOrEmpty(Dir))
            {
                Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spool");
                Environment.SetEnvironmentVariable("FENDANOR_SPOOL", Dir);
            }
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Dir);
        }

        /// <summary>
        /// 删掉替身收到的任务：pattern 为 "*.prn"（小票）或 Queue + "-*.ps"（报表）
        /// </summary>
        public static void Clear(string pattern)
        {
            foreach (string f in Directory.GetFiles(Dir, pattern))
            {
                File.Delete(f);
            }
        }

        /// <summary>
        /// 加一台小票打印机（printers 表），返回其 id
        /// </summary>
        public static int AddPrinter(string pname, int width)
        {
            new PrinterService().AddPrinter(new Printer { title = pname, pname = pname, width = width, state = 1, num = 1, mac = "" });
            // The new printer's id is taken as the largest id.
            return Convert.ToInt32(Db.Scalar("select max(id) from printers"));
        }

        /// <summary>
        /// 小票打印机收到的全部字节，按 Encoding.Default 解码；没有任务时为 null。
        /// 走纸命令 ESC J n 的 n 可大于 0x7f，GBK 会把它与下一字节（如切纸命令的 GS）解成一个字，像打印机那样先把它当命令读掉
        /// </summary>
        public static string Receipt(string pname)
        {
            string file = Path.Combine(Dir, pname + ".prn");
            if (!File.Exists(file))
            {
                return null;
            }
            byte[] bytes = File.ReadAllBytes(file);
            // i + 2 < Length keeps the argument byte inside the array; zeroing it, e.g. in ESC J
            // 0x90 GS, stops GBK from pairing 0x90 with GS.
            for (int i = 0; i + 2 < bytes.Length; i++)
            {
                if (bytes[i] == 0x1b && bytes[i + 1] == (byte)'J')
                {
                    bytes[i + 2] = 0;
                }
            }
            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// 收到的切纸次数（GS V 1），即小票张数
        /// </summary>
        public static int Cuts(string receipt)
        {
            // Splitting on the cut sequence gives one piece more than there are cuts, e.g. two
            // cuts give 3 pieces.
            return receipt == null ? 0 : receipt.Split(new[] { "\u001dV\u0001" }, StringSplitOptions.None).Length - 1;
        }

        /// <summary>
        /// 建立报表打印机的 CUPS 队列（stubs/cups/setup.sh，需要 root），每次测试运行一次
        /// </summary>
        public static void SetupQueue()
        {
            if (!queueReady)
            {
                // Runs the script with the queue name and spool folder; queueReady is static, so
                // this happens once per test process.
                Db.Run("bash", Path.Combine(Db.Root, "stubs", "cups", "setup.sh") + " " + Queue + " " + Dir);
                queueReady = true;
            }
        }

        /// <summary>
        /// Set once SetupQueue has run in this process.
        /// </summary>
        private static bool queueReady;

        /// <summary>
        /// 报表任务（PostScript）页面上的文字，由 Ghostscript 提取
        /// </summary>
        public static string JobText(string job)
        {
            // txtwrite with -sOutputFile=- writes the page text to standard output, and the result
            // of Db.Run is returned as the text.
            return Db.Run("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=txtwrite -sOutputFile=- " + job);
        }

        /// <summary>
        /// 等待报表队列的一个任务，返回其文件路径；超时返回 null
        /// </summary>
        public static string WaitJob()
        {
            // Polls 120 times at 250 ms, about 30 s, and returns the first matching file, so old
            // jobs should be removed with Clear beforehand.
            for (int i = 0; i < 120; i++)
            {
                string[] jobs = Directory.GetFiles(Dir, Queue + "-*.ps");
                if (jobs.Length > 0)
                {
                    return jobs[0];
                }
                Thread.Sleep(250);
            }
            return null;
        }
    }
}
