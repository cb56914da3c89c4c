/*
 * Splits the sub-project's makeCommentOn_ script into one "<table>.comment.sql" file per table,
 * and records column comments in the column lists the entity holds for the sub-project. COMMENT ON
 * statements spread over several lines are first joined. Each statement is tried as a column
 * comment of the current table, otherwise as a table comment, which opens a new group and flushes
 * the previous one if IsTargetTable accepts it. The return value counts the files written.
 */
using BELTETO.MelleLio.DB.ParseEngine;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
    public class MakeComment
    {
        public Workspace w { get; set; }

        public MakeComment(Workspace w)
        {
            this.w = w;
        }

        public string getCommentSQLFileNm(string projID, string subProjID)
        {
            return Path.Combine(w.GetSubProjDBFolder(projID, subProjID)
                + @"\make\makeCommentOn_" + subProjID + ".sql");
        }

        public int Parse(string projID, string subProjID, ParseMCWsDir.ParseType ptype)
        {
            string sqlFileNm = getCommentSQLFileNm(projID, subProjID);

            int cnt = 0;
            FileInfo fi = new FileInfo(sqlFileNm);
            if (ptype == ParseMCWsDir.ParseType.Changed)
            {
                if (fi.Exists)
                {
                    return 1;
                }
            }
            if (!fi.Exists)
            {
                Log.WriteLine(string.Format("File is not exits. [SubProj={0}][FileName:{1}]", subProjID, fi.FullName), Log.MessageType_INFO);
                return 0;
            }

            string msg = string.Format("Parsing Comment File : [{0}][{1}]", subProjID, fi.Name);
            w.ShowStatus(msg);
            Log.WriteLine(msg, Log.MessageType_INFO);
            TableComment tcParser = new TableComment(w);

            TableInfo tInfo = null;
            TableInfo nInfo = null;
            TabColumnInfo qInfo;

            List<string> sourcecList = new List<string>();

            bool commentLineFl = false;
            List<TabColumnInfo> qInfoList = null;
            // Column lists keyed by table for this sub-project, fetched once and used for every
            // table in the file.
            SortedDictionary<string, List<TabColumnInfo>> stcList = w.oEntity.GetColInfoBySubProj(subProjID,true);

            string line;
            string commentLine = "";
            string commentSourceLine = "";
            using (StreamReader sr = new StreamReader(sqlFileNm, w.MCFileEncode))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    // Inside a multi-line statement, commentLine joins the parts with spaces for
                    // parsing, while commentSourceLine keeps the line breaks for output; only a
                    // line ending in ";" lets the joined statement go on to parsing.
                    if (commentLineFl)
                    {
                        commentLine += " " + line;
                        commentSourceLine += "\n" + line;
                        if (line.TrimEnd().EndsWith(";"))
                        {
                            commentLineFl = false;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        commentLine = line;
                        commentSourceLine = line;

                        // An unterminated line containing "COMMENT ON " starts joining; any other
                        // line is handled on its own.
                        if (!commentLine.TrimEnd().EndsWith(";") && commentLine.IndexOf("COMMENT ON ") > 0)
                        {
                            commentLineFl = true;
                            continue;
                        }

                    }

                    // Before the first table comment, lines are only tried as table comments, and
                    // the ones that fail are dropped.
                    if (tInfo == null)
                    {
                        nInfo = tcParser.Parse(commentLine);
                    }
                    else
                    {
                        qInfo = tcParser.ParseColumn(commentLine, tInfo);
                        // ParseColumn is relied on to return an object; an empty col_nm means the
                        // statement is not a column comment of the current table, so it is tried
                        // as a table comment. If that also fails, nInfo is null and the line is
                        // kept in no group.
                        if (string.IsNullOrEmpty(qInfo.col_nm))
                        {
                            nInfo = tcParser.Parse(commentLine);
                        }
                        else
                        {
                            sourcecList.Add(commentSourceLine);
                            // A column comment always goes to the output; qInfoList is null for
                            // tables that are neither their own g_tbl_nm nor end in "_LCL", and
                            // for those nothing more is recorded.
                            if (qInfoList == null)
                            {
                                continue;
                            }
                            else if (tInfo.tbl_nm.EndsWith("_LCL"))
                            {
                                // For an "_LCL" table, the column is looked up in the list of its
                                // g_tbl_nm table and marked isLcl there; a column not found in
                                // that list is skipped.
                                List<TabColumnInfo> colInfoList = w.oEntity.GetColInfoLst(stcList, tInfo.g_tbl_nm, false);
                                TabColumnInfo ci = MCDBTools.getColInfo(colInfoList, qInfo.col_nm);
                                if (string.IsNullOrEmpty(ci.col_nm))
                                {
                                    continue;
                                }
                                ci.isLcl = true;
                                MCDBTools.replaceColInfo(colInfoList, qInfo.col_nm, ci);
                                continue;
                            }
                            else
                            {
                                qInfoList.Add(qInfo);
                                continue;
                            }
                        }

                    }

                    if (nInfo != null)
                    {
                        nInfo.projID = projID;
                        nInfo.subProjID = subProjID;

                        // Any table comment closes the current group, even one that names the same
                        // table again.
                        if (tInfo != null && w.IsTargetTable(tInfo))
                        {
                            cnt++;
                            w.WriteFile(tInfo, tInfo.tbl_nm + ".comment.sql", sourcecList, false);
                        }
                        tInfo = nInfo;

                        sourcecList.Clear();
                        qInfoList = null;
                        // Only a table that is its own g_tbl_nm, or one ending in "_LCL", gets a
                        // column list; for "_LCL" tables it serves only as the not-null check
                        // above.
                        if (tInfo.tbl_nm == tInfo.g_tbl_nm)
                        {
                            qInfoList = w.oEntity.GetColInfoLst(stcList, tInfo.tbl_nm, true);
                        }
                        else if (tInfo.tbl_nm.EndsWith("_LCL"))
                        {
                            qInfoList = w.oEntity.GetColInfoLst(stcList, tInfo.tbl_nm, true);
                        }
                        sourcecList.Add(commentSourceLine);
                    }
                }
                // Flushes the last group, passing true as WriteFile's final argument.
                if (tInfo != null && w.IsTargetTable(tInfo))
                {
                    cnt++;
                    w.WriteFile(tInfo, tInfo.tbl_nm + ".comment.sql", sourcecList, true);
                }
            }

            return cnt;
        }

    }
}
