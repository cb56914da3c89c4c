/*
 * Flat holder for tool configuration, with every value stored as a string. It covers the project
 * ID, the database server, user name and password, and the work and workspace folders. It also
 * holds the output encoding, an API root URI, the jar folder, module and coid values, and a script
 * to run after a build step. The rest are SVN locations, the source output type, three Excel page
 * setup file names and a patch folder.
 */
using Newtonsoft.Json;
using BELTETO.MelleLio.DB;

namespace MC7_DB_ASST
{
    class Setting
    {

        public string confPrjId {get;set;}
        public string confDBPwd {get;set;}
        public string confMCVer {get;set;}
        public string confDBServer {get;set;}
        public string confDBUserNm {get;set;}
        public string confWkFolder {get;set;}
        public string confWsFolder {get;set;}
        public string confOutputEncode {get;set;}
        public string confAiapiRootUri {get;set;}
        public string confJarFolder {get;set;}
        public string confDevModuleIds {get;set;}
        public string confDevCoid {get;set;}
        public string confScriptAfterMake {get;set;}
        public string confSvnRootUrl { get; set; }              // SVN保存場所
        public string confSvnFolder { get; set; }               // SVNコマンド集保存場所
        public string confSvnSearchString { get; set; }         // SVN保存場所検索文字列
        public string confSvnSaveFolder { get; set; }           // SVNソース出力フォルダ 出力先
        public string confSrcGCGType { get; set; }              // ソース出力タイプ
        public string confXlsxPageSetupXFNm { get; set; }
        public string confXlsxPageSetupExpFNm { get; set; }
        public string confXlsxPageSetupImpFNm { get; set; }
        public string confPatchSaveFolder{ get; set; }
    }
}
