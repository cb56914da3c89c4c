/*
 * Holds a workspace's stored parser versions and settings file names, and compares the stored
 * versions with the current standard versions to tell whether data must be re-parsed. The static
 * standards are marked JsonIgnore, while the instance properties are serialized by
 * Newtonsoft.Json. The getters supply a default name when no file name is stored.
 */
using System;
using Newtonsoft.Json;


namespace BELTETO.MelleLio.DB
{
    public class ParseVer
    {
        /// <summary>
        /// 目前版號（點一下：大大中版號；點二下： 小小修飾版號
        /// 大大中修飾版號 數字3位
        /// 小小  數字2 位
        /// </summary>
        [JsonIgnore]
        public static string DBParseStdVer = "11.70";
        [JsonIgnore]
        public static string OtherParseStdVer = "07.80";
        public String DBParseVer { get; set; }

        public String OtherParseVer { get; set; }

        public string settingFileNm { get; set; }

        public DateTime agreeDateTime { get; set; }

        public String SpecRefPasteSettingFileNm { get; set; }

        public bool hasDBParseVerChanged()
        {
            // Missing version means re-parse is needed; otherwise double.Parse, which uses the
            // current culture, compares numerically, so "11.60" is below "11.70" and returns true.
            if (string.IsNullOrEmpty(DBParseVer))
                return true;
            else
                return !string.IsNullOrEmpty(DBParseVer) && double.Parse(DBParseVer) < double.Parse(DBParseStdVer);
        }

        public bool hasOtherParseVerChanged()
        {
            // Same rule for the other parsers: "07.60" is below "07.80" and returns true, while an
            // equal or higher version returns false.
            return string.IsNullOrEmpty(OtherParseVer) || double.Parse(OtherParseVer) < double.Parse(OtherParseStdVer);
        }

        public string getSettingFileNm()
        {
            // Null or empty falls back to setting.json.
            if (string.IsNullOrEmpty(settingFileNm))
                return "setting.json";
            else
                return settingFileNm;
        }

        public String getSpecRefPasteSettingFileNm()
        {
            // Null or empty falls back to example.json.
            if (string.IsNullOrEmpty(SpecRefPasteSettingFileNm))
                return "example.json";
            else
                return SpecRefPasteSettingFileNm;
        }
    }
}
