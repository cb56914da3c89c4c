/*
 * Validates a 24-character license code and builds the three-character pieces such a code is made
 * from. Check normalizes the code and compares its last six characters with GetCheckFlg of the
 * first eighteen. It then slices fixed fields: product 0–2, user count 3–5, company 6–8, site
 * 9–11, start month 12–14 and month count 15–17. GetPCS, GetUserCount and GetYMCode produce the
 * forms that Check and GetYMDate read back.
 */
using System;

namespace BELTETO.License
{
    public class Parser
    {
        /// <summary>
        /// A month number is used as an index into this string, so month 10 becomes 'A' and month
        /// 12 becomes 'C'; GetYMDate reverses this with IndexOf.
        /// </summary>
        static string strHex = "0123456789ABCDE";

        public static CheckResult Check(string licenseStr, string product, int userCount, string site)
        {
            DateTime today = DateTime.Today;
            CheckResult ret = new CheckResult();

            // Dashes are only for grouping; uppercasing makes the checksum and the field
            // comparisons ignore case.
            licenseStr = licenseStr.ToUpper().Replace("-", "");

            if (licenseStr.Length != 24)
            {
                ret._isValid = false;
                return ret;
            }

            string checkCode = licenseStr.Substring(licenseStr.Length - 6);
            // The check code is a deterministic hash of the first 18 characters, so changing any
            // of those characters changes the expected six-character suffix.
            if (GetCheckFlg(licenseStr.Substring(0, licenseStr.Length - 6)) != checkCode)
            {
                ret._isValid = false;
                return ret;
            }

            // Past this point the remaining checks only add flags, so isValid stays true even when
            // the product, site, dates or user count fail.
            ret._isValid = true;

            string txt = GetPCS(product);
            ret.product = licenseStr.Substring(0, 3);
            if (txt != ret.product)
            {
                ret._badProduct = true;
            }

            ret.company = licenseStr.Substring(6, 3);

            ret.site = licenseStr.Substring(9, 3);
            // A null or empty site skips the site check, and badSite stays false.
            if (!string.IsNullOrEmpty(site))
            {
                txt = GetPCS(site);
                if (txt != ret.site)
                {
                    ret._badSite = true;
                }
            }

            txt = licenseStr.Substring(12, 3);
            // Two digits of year, then one month character, giving the first day of that month; a
            // third character 'A' yields month 10, day 1.
            DateTime startMonth = GetYMDate(txt);
            ret.startM = startMonth.ToString("yyyyMMM");
            if (startMonth > today)
            {
                ret._future = true;
            }

            txt = licenseStr.Substring(15, 3);
            ret.months = int.Parse(txt);

            // The license ends the day before the start plus the month count: starting on the
            // first of March with 12 months expires on the last day of the following February.
            ret._expire = startMonth.AddMonths(ret.months).AddDays(-1.0);
            TimeSpan ts = ret._expire.Subtract(today);
            // On the expiry day itself the difference is 0, so the license counts as expired only
            // from the next day onward.
            if (ts.Days < 0)
            {
                ret._expired = true;
                ret.overDays = -ts.Days;
            }

            DateTime nextMonth = startMonth.AddMonths(1);
            txt = licenseStr.Substring(3, 3);
            ret.userCount = 0;
            ret.userCount = int.Parse(txt);
            // Extra users are flagged only during the first month after the start; after that,
            // exceeding the licensed count raises no flag.
            if (today < nextMonth && userCount > ret.userCount)
            {
                ret._userCountOver = true;
            }

            return ret;
        }

        /// <summary>
        /// Uppercases and trims the input. Longer than three characters, it is replaced by the
        /// first three hex digits of its MD5; one or two characters are padded with underscores
        /// ("AB" becomes "AB_"); exactly three, or empty, is returned as it is.
        /// </summary>
        public static string GetPCS(string txt)
        {
            string ret = txt.ToUpper().Trim();

            if (ret.Length > 3)
            {
                ret = Tools.calcMd5(ret).Substring(0, 3).ToUpper();
            }
            else if (ret.Length < 3 && ret.Length > 0)
            {
                ret = ret + new string('_', 3 - ret.Length);
            }

            return ret;
        }

        /// <summary>
        /// "5" gives "005"; anything that is not a number, or is 1000 or more, gives an empty
        /// string.
        /// </summary>
        public static string GetUserCount(string txt)
        {
            int res;
            if (int.TryParse(txt, out res) && res < 1000)
            {
                return res.ToString("000");
            }
            return string.Empty;
        }

        public static string GetCheckFlg(string str)
        {
            str = str.ToUpper().Replace("-", "");
            // The AES key is derived from the MD5 of the text itself, so the check code depends
            // only on the text. The ciphertext is hashed again and the first six hex digits are
            // kept.
            return Tools.calcMd5(Tools.EncryptString(str, Tools.calcMd5(str))).Substring(0, 6).ToUpper();
        }

        /// <summary>
        /// Turns a "yyyyMM" string into two year digits plus the month character from strHex; input
        /// that does not parse gives an empty string.
        /// </summary>
        public static string GetYMCode(string str)
        {
            DateTime date;
            if (DateTime.TryParseExact(str, "yyyyMM", null, System.Globalization.DateTimeStyles.None, out date))
            {
                return date.ToString("yy") + strHex.Substring(date.Month, 1);
            }
            return string.Empty;
        }

        public static DateTime GetYMDate(string str)
        {
            string year = str.Substring(0, 2);
            string month = str.Substring(2, 1);

            int num = strHex.IndexOf(month);

            return new DateTime(2000 + int.Parse(year), num, 1);
        }
    }
}
