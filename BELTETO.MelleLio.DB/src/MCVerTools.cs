using System;

namespace BELTETO.MelleLio.DB
{
    public class MCVerTools
    {
	    public static string MC702 = "7.0.2";
	    public static string MC7021 = "7.0.2.1";
	    
         public static bool IsMC702AndAfter(string MCVer)
        {

            // Null or empty versions return false before any parsing. For example, "7.1" gives
            // 7010000, which is not below 7000200, so the result is true.
            if (!string.IsNullOrEmpty(MCVer)
                && GetVerNum(MCVer, true) >= GetVerNum(BELTETO.MelleLio.DB.MCVerTools.MC702))
            {
                return true;
            }

            return false;
        }
	    
        /// <summary>
		/// MCRVer=7.0.2.1 の情報利用かどうか、利用かどうかによりフォルダ配下が変わる。
		/// </summary>
		/// <param name="MCVer"></param>
		/// <returns></returns>
		public static bool IsMC7021(string MCVer)
		{

            if (!string.IsNullOrEmpty(MCVer)
                && MCVer.StartsWith(BELTETO.MelleLio.DB.MCVerTools.MC7021))
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// 1.2.3.9を10203009へ変更する。
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static long GetVerNum(string ver, bool trimToMark)
        {
            // Cuts at '～' only when it appears after the first character. Example: "7.0.2～7.1"
            // becomes "7.0.2".
            if (trimToMark && ver.IndexOf('～')>0)
            {
                ver = ver.Substring(0, ver.IndexOf('～'));
                ver = ver.Trim();
            }

            return GetVerNum(ver);
        }

        public static long GetVerNum(string ver)
        {
            long val = 0;

            string[] strArr = ver.Split(new char[] { '.' });
            for (int i = 0; i < strArr.Length; i++)
            {
                // Any part after the fourth is ignored.
                if (i >= 4)
                    break;

                // int.Parse throws on an empty or non-numeric part, such as the empty middle part
                // of "7..2".
                int n = int.Parse(strArr[i]);
                if (i == 0)
                {
                    val = val + n * 1000000;
                }

                if (i == 1)
                {
                    val = val + n * 10000;
                }

                if (i == 2)
                {
                    val = val + n * 100;
                }

                if (i == 3)
                {
                    val = val + n ;
                }

            }

            return val;
        }

    }
}
