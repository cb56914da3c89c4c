/*
 * Holds the names and MD5 values of an SQL file and of a query file.
 */
using BELTETO.MelleLio.DB.ParseEngine;

namespace BELTETO.MelleLio.DB
{
    public class SQLFInfo
    {
        public string SQLMd5 { get; set; }
        public string SQLfileNm { get; set; }
        public string QueryMd5 { get; set; }
        public string QueryileNm { get; set; }
        
        public SQLFInfo()
        {
            ;
        }
    }
}
