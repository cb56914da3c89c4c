/*
 * Reads object definition files through the DBObject parser. ParseTable sets a TableInfo's obj_typ
 * from the first line that reveals an object type, and ParseColDef collects the column definitions
 * that follow such a line in a given file.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class MakeObject
    {
        public Workspace w { get; set; }

        public MakeObject(Workspace w)
        {
            this.w = w;
        }

        /// <summary>
        /// TableInfoに対応するオブジェクトの定義書を読み、
        /// TableInfoにobj_typ値をセットする
        /// </summary>
        /// <param name="tInfo">obj_typ値をセットするTableInfo</param>
        public void ParseTable(TableInfo tInfo)
        {
            // A TableInfo that already has a path is left unchanged.
            if (!String.IsNullOrEmpty(tInfo.path))
            {
                return;
            }
            // Any trigger name makes the object type "T" without reading a file.
            if(!String.IsNullOrEmpty(tInfo.tri_r_nm) || !String.IsNullOrEmpty(tInfo.tri_u_nm))
            {
                tInfo.obj_typ = "T";
                return;
            }

            FileInfo fi = new FileInfo(w.GetObjectSQLFileName(tInfo, null));
            string line;
            string ot;
            DBObject dtParser = new DBObject(w);
            if (fi.Exists)
            {
                using (StreamReader sr = new StreamReader(fi.FullName, w.MCFileEncode))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        ot = dtParser.ParseTable(line);
                        if (!String.IsNullOrEmpty(ot))
                        {
                            tInfo.obj_typ = ot;
                            return;
                        }
                    }
                }

                // The file exists but no line gave a type; this case throws, while a missing file
                // only warns.
                throw new Exception("ParseTable: The object type of file :" + fi.FullName + " is unknown."); // error

            }

            // A missing file is not fatal: the warning is logged and kept in w.warnings, and
            // obj_typ stays as it was.
            string msg = string.Format("MSG-101: {0}が見つかりません。", fi.FullName);
            Log.WriteLine(msg, Log.MessageType_WARN);
            w.warnings.Add(msg);

        }

        /// <summary>
        /// Until a line yields an object type, lines are only checked for it; after that each line
        /// is read as a column definition. A null result with breakFl true skips the line, while a
        /// null result with breakFl false ends the scan. A file with no type line gives an empty
        /// list.
        /// </summary>
        public List<DBObject.ColDef> ParseColDef(string fullName)
        {
            List<DBObject.ColDef> cdList = new List<DBObject.ColDef>();
            string line;
            string objType = null;
            string ot;
            bool breakFl = false;
            DBObject dtParser = new DBObject(w);
            using (StreamReader sr = new StreamReader(fullName, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(objType))
                    {
                        ot = dtParser.ParseTable(line);
                        if (!String.IsNullOrEmpty(ot))
                        {
                            objType = ot;
                        }
                    }
                    else
                    {
                        DBObject.ColDef cd = dtParser.ParseColDef(line,out breakFl);
                        if (cd != null)
                        {
                            cdList.Add(cd);
                        } else if (!breakFl) {
                            break;
                        }
                    }
                }
            }
            return cdList;
        }
    }
}
