/*
 * Records, for one sub project folder, an md5 with its time, the size and time md5 strings, and
 * the md5 and size of the jar built from its sources.
 */
using System;
using BELTETO.MelleLio.DB.ParseEngine;

namespace BELTETO.MelleLio.DB
{
    public class SubProjJavaFInfo
    {
        public string subFolderNm { get; set; }
        public string md5 { get; set; }
        public DateTime tm { get; set; }
        public string md5_size { get; set; }
        public string md5_tm { get; set; }
        /// <summary>
        /// ｓｒｃをビルドしたjarファイルのmd5値
        /// </summary>
        public string jar_md5 { get; set; }
        /// <summary>
        /// jarファイルのサイズ
        /// </summary>
        public string jar_md5_size { get; set; }
        
        public SubProjJavaFInfo()
        {
        }
    }
}
