/*
 * Plain record pairing a subproject id with two timestamps and an unsigned sum; it has no
 * behaviour.
 */
using System;

namespace BELTETO.MelleLio.DB
{
    public class SubProjDBFolderInfo
    {
        public string subProj { get; set; } // subProjId
        public DateTime lastWriteTime { get; set; }
        public ulong sumMs { get; set; }
        public DateTime parseTime { get; set; } // Entityの最終解析時刻(ファイルを読み込んだ時刻)
    }
}
