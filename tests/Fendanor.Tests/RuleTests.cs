/*
 * Checks rules that run without the database: the minimum-charge sum, API signing and form
 * building, and file encryption. ApiConfig.Key is static, so the form test changes it only inside
 * try/finally and puts it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Fendanor.Data;
using Fendanor.Model;
using Fendanor.Utility;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 不需要数据库的规则
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData(1, 1, 100, 20)]
        [InlineData(1, 0, 130, 50)]
        [InlineData(0, 1, 150, 70)]
        [InlineData(0, 0, 180, 100)]
        public void FactMoneyAppliesMinimumByIncludeFlags(int includeHouse, int includeProduct, decimal fact, decimal cha)
        {
            ChargMode cm = new ChargMode { IsIncludeHous = includeHouse, IsIncludePro = includeProduct };
            decimal minimumCha = 0;
            // Going by the expected values, 50 counts toward the minimum of 100 when IsIncludeHous
            // is 1 and 30 when IsIncludePro is 1; the shortfall is 100 minus what counts and is
            // added on top of 30 + 50. E.g. house only: 100 - 50 = 50 short, fact 80 + 50 = 130;
            // neither: 100 short, fact 180.
            Assert.Equal(fact, CalMoneyService.GetFactMoney(30, 50, 100, cm, ref minimumCha));
            Assert.Equal(cha, minimumCha);
        }

        [Fact]
        public void SignIsLowerHexMd5OfLinkStringAndKey()
        {
            var parms = new Dictionary<string, string> { { "k1", "v1" }, { "k2", "v2" } };
            // The link string joins key=value pairs with '&' in key order; the signature is the
            // lowercase hex MD5 of that string with the key appended.
            string link = ApiUtil.CreateLinkString(parms);
            Assert.Equal("k1=v1&k2=v2", link);
            Assert.Equal("0f8c6ab8dc3a6204496c4a4b7938f299", ApiUtil.Sign(link + "secret", "utf-8"));
        }

        [Fact]
        public void SignedFormSendsNoKeyAndSignsWhatItSends()
        {
            string oldKey = ApiConfig.Key;
            ApiConfig.Key = "secret";
            try
            {
                // remark has an empty value, and name holds characters that need HTML escaping.
                var parms = new Dictionary<string, string> { { "k1", "v1" }, { "remark", "" }, { "name", "O'Neil<b>" } };
                string html = ApiUtil.BuildRequest(parms, "POST", "member/addConsume.php");
                // The built form must leave out the key and any empty parameter, escape values for
                // HTML, and carry a sign over the raw kept pairs plus &key=secret; the caller's
                // dictionary stays at 3 entries, so no sign is added to it.
                Assert.DoesNotContain("secret", html);
                Assert.DoesNotContain("remark", html);
                Assert.Contains("value='O&#39;Neil&lt;b&gt;'", html);
                string sign = ApiUtil.Sign("k1=v1&name=O'Neil<b>&key=secret", "utf-8");
                Assert.Contains("name='sign' value='" + sign + "'", html);
                Assert.Equal(3, parms.Count);
            }
            finally
            {
                ApiConfig.Key = oldKey;
            }
        }

        [Fact]
        public void DecryptFileKeepsTheFileWhenItIsNoCiphertext()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "桌号 8");
                // Encrypt then decrypt round-trips the text; decrypting the plain text a second
                // time throws CryptographicException and must leave the file's content as it was.
                AppUtility.EncryptFile(path);
                AppUtility.DecryptFile(path);
                Assert.Equal("桌号 8", File.ReadAllText(path));
                Assert.ThrowsAny<CryptographicException>(() => AppUtility.DecryptFile(path));
                Assert.Equal("桌号 8", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
