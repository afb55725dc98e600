/*
 * Serves read-only HTTP GET endpoints for a terminal client. House, house type, user, product,
 * product type and remark data come from TerminalService or RemarkService and are wrapped by
 * ResponseUtil, while product and house-type images are read from folders under the application
 * base directory. Product listings attach image URLs built from the files in each product's
 * folder, and those URLs point back at the two-argument Image action, which returns the file
 * bytes. ResolveUnder joins path parts and returns null when the result falls outside its base
 * folder, and the image actions answer a null path with a not-found error.
 */
using Newtonsoft.Json.Linq;
using System.Web.Http;
using Fendanor.Data;
using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Fendanor.Web.Filters;
using Fendanor.Model;
using System.Data;
using System.Text;
using Fendanor.Utility;
using System.Collections.Generic;
using Fendanor.Web.Models;
using System.IO;


namespace Fendanor.Web.Controllers
{
    [NoCatchExceptionFilter]
    public class GetController : ApiController
    {
        /// <summary>
        /// Created in the constructor, so each controller instance has its own service; Remark
        /// builds a separate RemarkService instead.
        /// </summary>
        private TerminalService service;
        public GetController()
        {
            service = new TerminalService();
        }
        [HttpGet]
        public HttpResponseMessage House()
        {
            var dt=service.GetHouseTable();
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage HouseState(int typeId)
        {
            var dt = service.GetHouseState(typeId);
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage HouseType()
        {
            var dt = service.GetHouseTypeTable();
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage Product()
        {
            var dt = service.GetSimpleProduct();
           
            // Overwrites each row's "imgs" column with a comma-joined list of that product's image
            // URLs; a product without an image folder gets an empty string.
            for (int i = 0; i < dt.Rows.Count; i++)
            {              
                dt.Rows[i]["imgs"] = GetProductImageNames(dt.Rows[i]["productId"].ToString());           
            }
           
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage Image(string proId)
        {
            List<string> array = GetProductImageArray(proId);
            return ResponseUtil.Ok(array);
        }
        /// <summary>
        /// Returns an empty list when the resolved path is null or the directory is missing. For
        /// product "12" holding a.png and b.png, the result is "/api/get/image/12/a.png" and
        /// "/api/get/image/12/b.png".
        /// </summary>
        private List<string> GetProductImageArray(string productId)
        {
            List<string> array = new List<string>();
            string filepath = ResolveUnder(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "images\\product\\", productId);
            if (filepath != null && Directory.Exists(filepath))
            {               
                string[] files = Directory.GetFiles(filepath);
                foreach (var item in files)
                {
                    if (File.Exists(item))
                    {
                        array.Add("/api/get/image/" + productId+"/"+Path.GetFileName(item));
                    }
                }             
            }
            return array;
        }
        /// <summary>
        /// Builds the same URLs as GetProductImageArray, but as one string, with a comma after each
        /// URL.
        /// </summary>
        private string GetProductImageNames(string productId)
        {
            StringBuilder sb = new StringBuilder();
            string filepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "images\\product\\";
            filepath += productId;
            if (Directory.Exists(filepath))
            {               
                string[] files = Directory.GetFiles(filepath);
                foreach (var item in files)
                {
                    if (File.Exists(item))
                    {
                        sb.Append("/api/get/image/" + productId).Append("/" + Path.GetFileName(item)).Append(",");
                    }
                }               
            }
            string result = sb.ToString();
            // Drops the comma left after the last URL; an empty builder stays "", so Substring is
            // never called with a negative length.
            if (result.Length>0)
            {
                result=result.Substring(0, result.Length - 1);
            }
            return result;
        }
        [HttpGet]
        public HttpResponseMessage Image(string proId,string imgName)
        {
            
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            try
            {
                string filepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "images\\product\\";
                // Null means proId and imgName combine to a path outside the product image folder,
                // for example when a part contains "..".
                string filename = ResolveUnder(filepath, proId, imgName);
                if (filename == null || !File.Exists(filename))
                {
                    return ResponseUtil.Error("商品图片不存在");
                }
                // Loads the whole file into a byte array sized to the file's length before it is
                // attached to the response.
                FileStream fs = File.OpenRead(filename);
                byte[] datas = new byte[fs.Length];
                fs.Read(datas, 0, datas.Length);
                fs.Close();
                result.Content = new ByteArrayContent(datas);
                // The header is image/png whatever the file's extension is.
                result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            }
            catch (Exception ex)
            {
                // Any exception while resolving or reading is logged, and the client gets a bare
                // 500 response with no body.
                AppUtility.LogError(this.GetType(), ex);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }                 
            return result;
        }
        [HttpGet]
        public HttpResponseMessage HouseImage(string proId, string imgName)
        {

            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            try
            {
                // Same flow as Image, rooted at the house-type folder and with its own not-found
                // message.
                string filepath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "images\\houseType\\";
                string filename = ResolveUnder(filepath, proId, imgName);
                if (filename == null || !File.Exists(filename))
                {
                    return ResponseUtil.Error("包厢图片不存在");
                }
                FileStream fs = File.OpenRead(filename);
                byte[] datas = new byte[fs.Length];
                fs.Read(datas, 0, datas.Length);
                fs.Close();
                result.Content = new ByteArrayContent(datas);
                result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            }
            catch (Exception ex)
            {
                AppUtility.LogError(this.GetType(), ex);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            return result;
        }
        /// <summary>
        /// The base is normalized and given a trailing separator so that a sibling folder such as
        /// "product2" cannot pass the prefix check for "product". The parts are joined with
        /// backslashes, normalized again and compared case-insensitively. With base
        /// ...\images\product\ and parts "5" and "..\..\x", the full path becomes ...\images\x,
        /// which lacks the root prefix, so the method returns null.
        /// </summary>
        private static string ResolveUnder(string baseFolder, params string[] parts)
        {
            string root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(root + string.Join("\\", parts));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }
        [HttpGet]
        public HttpResponseMessage Users()
        {
            var dt = service.GetUsers();
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage Product(string proId)
        {
            Product pro= service.GetProductById(proId);
            // A product whose id is 0 is reported as missing, the same as null.
            if (pro == null || pro.id == 0)
            {
                return ResponseUtil.Error("此商品不存在");
            }
            return ResponseUtil.Ok(pro);
        }
        [HttpGet]
        public HttpResponseMessage Remark()
        {
            RemarkService remarkService = new RemarkService();
            DataTable dt = remarkService.GetRemark();
            // Clone copies the schema without the rows. The first column is switched to a plain
            // string column so that it can hold the formatted text produced below.
            DataTable result = dt.Clone();
            result.Columns[0].AutoIncrement = false;
            result.Columns[0].DataType = typeof(string);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row= result.NewRow();                             
                // The first value is reformatted as text by AppUtility.Align. The next two columns
                // are copied as strings, and any columns after the third stay unset in the new
                // row.
                row[0] = AppUtility.Align(dt.Rows[i][0].ToString(), 3, 1, '0');
                row[1]=dt.Rows[i][1].ToString();
                row[2]=dt.Rows[i][2].ToString();
                result.Rows.Add(row);
            }          
            return ResponseUtil.Ok(result);
        }
        [HttpGet]
        public HttpResponseMessage ProductType()
        {
            var dt = service.GetSimpleProductType();
            return ResponseUtil.Ok(dt);
        }
        [HttpGet]
        public HttpResponseMessage NoFound()
        {
            // A fixed message is returned through ResponseUtil.Error; UnknownError below follows
            // the same pattern.
            string msg ="找不到此接口";
            return ResponseUtil.Error(msg);
        }
        [HttpGet]
        public HttpResponseMessage UnknownError()
        {
            string msg = "未知错误";
            return ResponseUtil.Error(msg);
        }
        
    }
}
