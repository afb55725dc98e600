/*
 * Builds the shared fixture for the terminal tests and reads and writes the text files that the
 * program exchanges with the X client. Setup resets the database, empties the TXT directory and
 * inserts the users, terminals, rooms, products and member card that the tests rely on. Request
 * and Reply stand in for the client side of one command round trip. NextDx waits for DX.txt when a
 * background thread writes it later than the call that triggered it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Fendanor.Data;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 终端测试数据与 TXT 文本通道：点菜机 002（服务员 0001，密码 1234）、场地机 003，每小时 30 元的大厅，
    /// 台 8（麻将机 M08，呼叫器 00008）与台 9，商品 10001 可乐（库存 10）、10002 花生（沽清），会员卡 100000000001
    /// </summary>
    public static class TerminalData
    {
        /// <summary>
        /// X 客户端与程序交换文本的目录（代码中的 \TXT\，MONO_IOMAP=all 下映射到 TXT/）
        /// </summary>
        public static readonly string Txt = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TXT");

        /// <summary>
        /// 重建数据库、清空 TXT 目录并写入测试数据
        /// </summary>
        public static void Setup()
        {
            // Deleting every file in TXT keeps stale R*.txt, DX.txt or request files from one test
            // out of the next one's assertions.
            Db.Reset();
            Directory.CreateDirectory(Txt);
            foreach (string file in Directory.GetFiles(Txt))
            {
                File.Delete(file);
            }
            // The user's password is stored as sha1('1234'); terminal 003 is a module (isModule 1)
            // and has no logged-in user.
            Db.Exec(@"insert into users(userId,pwd,userName,roleId,rights,state) values('0001',sha1('1234'),'王五',3,'1,4,28',1);
                insert into terminal(`code`,station,userId,lastCmdTime,isModule) values('002','01','0001',now(),0),('003','01',null,null,1);
                insert into chargmode(modeName,price1,hoursMode,modes) values('全天',30,1,'0,0,0,0');
                insert into housetype(typeId,typeName,chargMode1) values(1,'大厅',1);
                insert into houseinfo(houseId,houseName,houseType,state) values(8,'A8',1,0),(9,'A9',1,0);
                insert into housebind(houseId,isEnabledControl,tmCode,callCode) values(8,1,'M08','00008');
                insert into productype(typeId,typeName,isPoint,isReturn,isStor,isPrintInBar) values(1,'酒水',1,1,1,1);
                insert into productinfo(productId,prodName,prodType,outPrice,stor,unit,isTerm,pinyin) values('10001','可乐',1,5,10,'瓶',1,'kl'),('10002','花生',1,8,0,'碟',1,'hs');
                insert into customremark(remark,pinyin) values('少冰','SB');
                insert into memberrule(id,mtName,proDiscount) values(1,'金卡',8);
                insert into member(cardNo,`name`,mobile,`level`,state,money,score,regTime) values('100000000001','赵六','13800000000',1,1,100,10,now());");
        }

        /// <summary>
        /// X 客户端写入 T&lt;n&gt;.txt，程序以 GetRequest 读出
        /// </summary>
        public static string[] Request(TerminalHelper th, int n, params string[] lines)
        {
            // Encoding.Default is used for every file here, so Chinese text round-trips as long as
            // the program uses the same encoding.
            File.WriteAllLines(Path.Combine(Txt, "T" + n + ".txt"), lines, Encoding.Default);
            string[] str = null;
            string cmd = null;
            // GetRequest must succeed; the parsed lines it returns through str become the input of
            // the Exec method under test.
            Assert.True(th.GetRequest(ref str, ref cmd, n));
            return str;
        }

        /// <summary>
        /// 程序写给 X 客户端的应答 R&lt;n&gt;.txt
        /// </summary>
        public static string[] Reply(int n)
        {
            return File.ReadAllLines(Path.Combine(Txt, "R" + n + ".txt"), Encoding.Default);
        }

        /// <summary>
        /// 读 TXT 目录中的文件
        /// </summary>
        public static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Txt, name), Encoding.Default);
        }

        /// <summary>
        /// 删掉 DX.txt，开始 start（可为空），等后台线程写出下一行再读：Mono 下写入方独占此文件，写入时不能打开它
        /// </summary>
        public static string NextDx(Action start = null)
        {
            FileInfo dx = new FileInfo(Path.Combine(Txt, "DX.txt"));
            // Deleting first means a DX.txt seen afterwards can only come from the writer started
            // now or from a background write still pending.
            dx.Delete();
            if (start != null)
            {
                start();
            }
            // Polls every 100 ms for at most 60 rounds, about 6 seconds, until the file exists and
            // is non-empty; Refresh is needed because FileInfo caches its state.
            for (int i = 0; i < 60 && !(dx.Exists && dx.Length > 0); i++)
            {
                Thread.Sleep(100);
                dx.Refresh();
            }
            // The extra pause gives the writer time to finish and release the file before it is
            // read.
            Thread.Sleep(100);
            return Read("DX.txt").TrimEnd();
        }
    }
}
