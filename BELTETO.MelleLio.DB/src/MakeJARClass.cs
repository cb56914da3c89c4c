/*
 * Builds one JAR per top-level class folder from Eclipse output, and narrows an Eclipse .classpath
 * src entry to the folders that need compiling. Both public methods loop over Workspace.allProjIDs
 * and the visible top-level subfolders of each project, and use getSubProjJavaFInfo to get a
 * stored hash record per subfolder. setBuildPath only compares those records. exec first calls
 * init to create the Jar staging folder, rebuilds each folder whose source or deployed-JAR hash
 * differs, backs up and replaces the deployed JAR, and then writes the updated records back
 * through the Workspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace BELTETO.MelleLio.DB
{
    public class MakeJARClass
    {
        /// <summary>
        /// Chooses how setBuildPath detects changed source folders. chkSameVerFlg has the same
        /// value as Strict, so a test against either one matches both.
        /// </summary>
        public enum SetBuildPathChkTyp
        {
            Strict = 0,
            FileSize,
            // 画面の既定値：同じ版かを厳密に確認する
            chkSameVerFlg = Strict
        }

        /// <summary>
        /// All skips change detection entirely. binDeploy has the same value as Auto.
        /// </summary>
        public enum SetBuildPathTyp
        {
            Auto = 0,
            All,
            // 変更分のみ配置（ログを表示する）
            binDeploy = Auto
        }

        /// <summary>
        /// The staging folder set by init. exec writes each JAR here before moving it to the deploy
        /// folder.
        /// </summary>
        public DirectoryInfo diJar;
        /// <summary>
        /// In check-only mode, counts the visible, non-empty class folders. Only that mode resets
        /// it, so other calls leave the earlier count in place.
        /// </summary>
        public int totalCount = 0;

        protected void init(Workspace ws)
        {
            // The staging folder sits under the application base directory, not under the
            // workspace, and is created on first use.
            string PathTempfolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Jar");
            if (!Directory.Exists(PathTempfolder))
            {
                Directory.CreateDirectory(PathTempfolder);
            }

            diJar = new DirectoryInfo(PathTempfolder);
        }

        /// <summary>
        /// Looks up the record by folder name, ignoring case. On a miss it appends a new record
        /// that carries only the name. Either way the caller gets an entry that belongs to the
        /// list, so any change to it reaches whatever later saves the list.
        /// </summary>
        public SubProjJavaFInfo getSubProjJavaFInfo(List<SubProjJavaFInfo> lstSubProjJavaFInfo, string subFolderNm)
        {
            foreach (SubProjJavaFInfo oSubProjJavaFInfo in lstSubProjJavaFInfo)
            {
                if (string.Equals(subFolderNm, oSubProjJavaFInfo.subFolderNm, StringComparison.OrdinalIgnoreCase))
                {
                    return oSubProjJavaFInfo;
                }
            }

            SubProjJavaFInfo oInfo = new SubProjJavaFInfo();
            oInfo.subFolderNm = subFolderNm;
            lstSubProjJavaFInfo.Add(oInfo);

            return oInfo;
        }
        /// <summary>
        /// .classpathを設定する.
        /// </summary>
        /// <param name="ws"></param>
        /// <param name="eclipseWorkspaceFolder"></param>
        /// <param name="projs"></param>
        /// <param name="dev_module_ids"></param>
        /// <param name="setTyp"></param>
        /// <param name="chkTyp"></param>
        /// <param name="includeCommFlg"></param>
        /// <param name="showLog"></param>
        /// <returns></returns>
        public List<string> setBuildPath(Workspace ws, string eclipseWorkspaceFolder, string projs, string dev_module_ids, SetBuildPathTyp setTyp, SetBuildPathChkTyp chkTyp, bool includeCommFlg, Action<string> showLog)
        {
            // A timestamp accurate to the second that names this call's .classpath backup copies.
            string newTp = DateTime.Now.ToString("yyMMddHHmmss");

            List<string> lstSrcFldUpd = new List<string>();//更新したソースフォルダのリスト

            List<string> lstModule = new List<string>();
            if (!string.IsNullOrEmpty(dev_module_ids))
            {
                // StringSplitOptions.None keeps empty entries, so "A,,B" yields "A", "", "B".
                lstModule = dev_module_ids.Split(new[] { Environment.NewLine, "\n", "\r", ",", ";" }, StringSplitOptions.None).ToList();
            }
            //src配下を読込み、前回作成のmd5と比較して同じならTrue。
            List<SubProjJavaFInfo> lstSubProjJavaFInfo = new List<SubProjJavaFInfo>();
            // The records are only compared here and are never saved by this method. exec is what
            // stores new hashes.
            lstSubProjJavaFInfo= ws.ReadJavaSrcFldInfoJsonFI();

            foreach (string proj in Workspace.allProjIDs)
            {
                //Eclipse上にプロジェクトを配置していのであれば、Eclipse上は.classpathの設定を有効化(更新)する。
                if (!string.IsNullOrEmpty(projs) && projs.ToUpper().IndexOf(proj) == -1)
                {
                    continue;
                }
                DirectoryInfo diMcSrc = new DirectoryInfo(Path.Combine(eclipseWorkspaceFolder, proj));
                if (!diMcSrc.Exists)
                {
                    continue;
                }
                //JAR出力先フォルダ
                DirectoryInfo diEclipseBinDB = new DirectoryInfo(ws.GetMCJarFolder(proj));
                //ソースフォルダ配下
                DirectoryInfo diProSrc = new DirectoryInfo(ws.GetProjSrcFolder(proj));
                // This lazy enumeration is walked again further down when Common is chosen as the
                // fallback.
                IEnumerable<DirectoryInfo> alld = diProSrc.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);

                List<string> lstAllowSubFolderName = new List<string>();
                int totalSubFolderCnt = 0;
                // With All, the list stays empty and totalSubFolderCnt stays 0, so the clearing
                // rule below leaves the src entry with an empty including value.
                if (setTyp != SetBuildPathTyp.All)
                {
                    //include条作成の為配下を調べる。
                    foreach (DirectoryInfo di in alld)
                    {
                        if ((di.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        {
                            continue;
                        }
                        totalSubFolderCnt++;

                        if (setTyp == SetBuildPathTyp.Auto)
                        {
                            bool changeFlg = false;
                            SubProjJavaFInfo oSubProjJavaFInfo = getSubProjJavaFInfo(lstSubProjJavaFInfo, di.Name);
                            //初回又は、ファイルサイズにより、md5を処理するかどうか。
                            if (chkTyp == SetBuildPathChkTyp.Strict
                               || string.IsNullOrEmpty(oSubProjJavaFInfo.md5_size)
                               )
                            {
                                string tMd5CalcValue = Tools.calcMd5(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, di.Name)));
                                if (tMd5CalcValue != oSubProjJavaFInfo.md5)
                                {
                                    changeFlg = true;
                                }
                            }
                            else if (chkTyp == SetBuildPathChkTyp.FileSize)
                            {
                                //ファイルサイズが同じかどうか、比較する。
                                string tTotal_Bytes = string.Empty;
                                // FileSize mode compares the cheaper size fingerprint first. It
                                // falls back to the full hash only when the fingerprint matches
                                // but the byte total differs from the stored md5_tm.
                                string tSizeValue = Tools.calcMd5_Size(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, di.Name)), out tTotal_Bytes);
                                if (tSizeValue != oSubProjJavaFInfo.md5_size)
                                {
                                    changeFlg = true;
                                }
                                else
                                {
                                    if (tTotal_Bytes != oSubProjJavaFInfo.md5_tm)
                                    {
                                        string tMd5CalcValue = Tools.calcMd5(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, di.Name)));
                                        if (tMd5CalcValue != oSubProjJavaFInfo.md5)
                                        {
                                            changeFlg = true;
                                        }
                                    }
                                }
                            }

                            string logstr;
                            // A changed folder is included and is also returned to the caller. The
                            // log shows the deployed JAR's last write time, or an empty JAR name
                            // if none exists.
                            if (changeFlg)
                            {
                                lstAllowSubFolderName.Add(di.Name);
                                lstSrcFldUpd.Add(di.Name);

                                FileInfo fiJarFile = new FileInfo(diEclipseBinDB.FullName + @"\" + di.Name + ".jar");
                                string jarfileStr = string.Empty;
                                if (fiJarFile.Exists)
                                {
                                    jarfileStr = fiJarFile.Name + " 更新日時：" + fiJarFile.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss:fff");
                                }
                                logstr = string.Format("[{0}] : Changed。  JarFile:[{1}]", di.Name, jarfileStr);
                                if (showLog != null)
                                    showLog(logstr);
                                Log.WriteLine(logstr, Log.MessageType_LOG);
                            }
                            else
                            {
                                logstr = string.Format("[{0}] : No change.", di.Name);
                                if (showLog != null)
                                    showLog(logstr);

                                // Unchanged folders can still be included: common folders when
                                // includeCommFlg is set, and any immediate child whose name
                                // matches a module ID, added as "folder/child".
                                if (includeCommFlg && isCommonFolder(di))
                                {
                                    lstAllowSubFolderName.Add(di.Name);
                                }
                                foreach (string moduleID in lstModule)
                                {
                                    foreach (DirectoryInfo diModule in di.EnumerateDirectories(moduleID, SearchOption.TopDirectoryOnly))
                                    {
                                        lstAllowSubFolderName.Add(di.Name + @"/" + diModule.Name);
                                    }
                                }
                            }
                        }
                    }
                }

                //配下1段目にあるフォルダを全部含める場合
                FileInfo oBackupFile = new FileInfo(Path.Combine(diMcSrc.FullName, ".classpath"));
                // The live .classpath is first copied to .classpath.<timestamp>. The rewrite below
                // reads that copy and overwrites the original, so the copy keeps the previous
                // content.
                FileInfo buildClasspathfile = new FileInfo(Path.Combine(diMcSrc.FullName, ".classpath." + newTp));
                File.Copy(oBackupFile.FullName, Path.Combine(diMcSrc.FullName, buildClasspathfile.FullName));

                string includeCond = string.Empty;

                //全フォルダの場合・特定フォルダの場合のincludesを調整する。
                if (setTyp == SetBuildPathTyp.Auto && lstAllowSubFolderName.Count == 0)
                {
                    foreach (DirectoryInfo di in alld)
                    {
                        if ((di.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        {
                            continue;
                        }
                        if (di.Name.StartsWith("Common", StringComparison.OrdinalIgnoreCase))
                        {
                            lstAllowSubFolderName.Add(di.Name);
                            break;//共通フォルダを見つかった一回だけ実施する
                        }
                    }
                }
                //不要なフォルダがほとんどの場合CLASSPATH作るときなしと判定する。
                if (lstAllowSubFolderName.Count == totalSubFolderCnt || lstAllowSubFolderName.Count > 30)
                {
                    lstAllowSubFolderName.Clear();
                }

                foreach (string subPath in lstAllowSubFolderName)
                {
                    if (!string.IsNullOrEmpty(includeCond))
                    {
                        includeCond = includeCond + "|";
                    }
                    // Changed folders A and B give "mcframe/A/|mcframe/B/", and a module entry
                    // "A/m1" adds "mcframe/A/m1/".
                    includeCond = includeCond + "mcframe/" + subPath + "/";
                }

                StringBuilder stbBuf = new StringBuilder();
                StreamReader sr = new StreamReader(buildClasspathfile.FullName, Encoding.UTF8);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Only a line that contains path="src" after its first character is replaced.
                    // The whole line is swapped for a tab-indented entry, so any other attributes
                    // it had are dropped.
                    if (line.IndexOf(@"path=""src""") > 0)
                    {
                        line = "\t<classpathentry including=\"" + includeCond + @""" kind=""src"" path=""src""/>";
                    }
                    stbBuf.AppendLine(line);
                }
                sr.Close();
                File.WriteAllText(oBackupFile.FullName, stbBuf.ToString(), Encoding.UTF8);

            }//All Project Name Loop End

            if (showLog != null)
            {
                showLog("MSG-010: 処理完了しました。");
            }

            // Holds only folders found changed in Auto mode, across all projects processed, and
            // excludes Common and module additions.
            return lstSrcFldUpd;
        }

        /// <summary>
        /// Matches names starting with Common, or "Server" followed by exactly two characters:
        /// "Server01" qualifies, "ServerA" does not.
        /// </summary>
        private bool isCommonFolder(DirectoryInfo subFolder)
        {
            if (subFolder.Name.StartsWith("Common", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (subFolder.Name.StartsWith("Server", StringComparison.OrdinalIgnoreCase)
                && subFolder.Name.Length == 8)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// exec.
        /// </summary>
        /// <param name="ws"></param>
        /// <param name="jarFolder">Jar.exeの配置場所</param>
        /// <param name="eclipseWorkspaceFolder"></param>
        /// <param name="onlyChkFlg"></param>
        /// <param name="updFlg"></param>
        /// <returns></returns>
        public string exec(Workspace ws, string jarFolder, string eclipseWorkspaceFolder, bool onlyChkFlg, bool updFlg)
        {
            // A null return below means success. Every other return is a message for the user, or
            // the tool's error output.
            if (onlyChkFlg)
            {
                totalCount = 0;
            }
            init(ws);

            if (string.IsNullOrEmpty(jarFolder))
            {
                return "Jar.exeのフォルダを設定してください。";
            }

            string jarFilePath = Path.Combine(jarFolder, @"Jar.exe");
            if (!File.Exists(jarFilePath))
            {
                return string.Format("指定した{0}ファイルが存在しませんでした、設定ファイルをチェックしてください。", jarFilePath);
            }

            if (!Directory.Exists(eclipseWorkspaceFolder))
            {
                return string.Format("指定した{0}フォルダが存在しませんでした。", eclipseWorkspaceFolder);
            }

            // This single start-info object is reused for every folder, and only Arguments is set
            // again each time.
            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo(jarFilePath);
            psInfo.CreateNoWindow = true;
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardOutput = true;
            psInfo.RedirectStandardError = true;

            ////Jarファイルの圧縮日付Folder
            string newTp = DateTime.Now.ToString("yyMMddHHmmss");

            List<SubProjJavaFInfo> lstSubProjJavaFInfo = new List<SubProjJavaFInfo>();
            bool md5UpdFlg = false;
            // Check-only mode reads no records and never builds, so the list stays empty.
            if (!onlyChkFlg)
            {
                lstSubProjJavaFInfo = ws.ReadJavaSrcFldInfoJsonFI();
            }
            foreach (string proj in Workspace.allProjIDs)
            {
                ////Jarファイル退避先
                DirectoryInfo diBackupJar = new DirectoryInfo(Path.Combine(diJar.FullName, "BK_" + newTp + "_" + proj));
                ////Classファイル格納先
                DirectoryInfo di_mc_lib_classbin = new DirectoryInfo(ws.GetMCEclipseBinMcFrameFolder(eclipseWorkspaceFolder, proj));
                // Projects without a class output folder in the Eclipse workspace are skipped.
                if (!di_mc_lib_classbin.Exists)
                {
                    continue;
                }
                ////JAR出力先フォルダ
                DirectoryInfo di_mc_lib_classbinJar = new DirectoryInfo(ws.GetMCJarFolder(proj));
                IEnumerable<DirectoryInfo> alld = di_mc_lib_classbin.EnumerateDirectories("*", SearchOption.TopDirectoryOnly);
                foreach (DirectoryInfo cdi in alld)
                {
                    if ((cdi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)//非表示属性のある場合、何もしない
                    {
                        continue;
                    }
                    // Folders with no files at any depth are skipped in both modes.
                    if (cdi.GetFiles("*.*", SearchOption.AllDirectories).Length == 0)
                    {
                        continue;
                    }

                    if (onlyChkFlg)
                    {
                        totalCount++;
                        continue;
                    }

                    string txtMsg;
                    txtMsg = string.Format("JARファイル作成 : [{0}]", cdi.Name + ".jar");
                    if (updFlg)
                    {
                        txtMsg = string.Format("JARファイル更新 : [{0}]", cdi.Name + ".jar");
                    }
                    txtMsg = txtMsg + "\n" + string.Format(@"Classファイルフォルダ :" + "\n[{0}]", di_mc_lib_classbin.Parent.FullName + @"\mcframe\" + cdi.Name + @"\");
                    txtMsg = txtMsg + "\n" + string.Format(@"Jarファイル配布フォルダ :" + "\n[{0}]", di_mc_lib_classbinJar.FullName + @"\");
                    ws.ShowStatus(txtMsg);

                    SubProjJavaFInfo oSubProjJavaFInfo = getSubProjJavaFInfo(lstSubProjJavaFInfo, cdi.Name);
                    string md5val = Tools.calcMd5(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, cdi.Name)));
                    string jarMd5val = Tools.calcMd5(new FileInfo(di_mc_lib_classbinJar.FullName + @"\" + cdi.Name + ".jar"));
                    string tMd5_Tm = string.Empty;
                    // Rebuilds only if the source hash or the deployed JAR's hash differs from the
                    // record. An unchanged folder still gets its size fields backfilled if they
                    // are missing, and that alone is enough to make the records get saved.
                    if (md5val == oSubProjJavaFInfo.md5 && jarMd5val == oSubProjJavaFInfo.jar_md5)
                    {
                        if (string.IsNullOrEmpty(oSubProjJavaFInfo.md5_size) || string.IsNullOrEmpty(oSubProjJavaFInfo.md5_tm))
                        {
                            oSubProjJavaFInfo.md5_size = Tools.calcMd5_Size(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, cdi.Name)), out tMd5_Tm);
                            oSubProjJavaFInfo.md5_tm = tMd5_Tm;
                            oSubProjJavaFInfo.tm = DateTime.Now;
                            md5UpdFlg = true;
                        }
                        continue;
                    }

                    // The record is updated before Jar.exe runs, so these values are already in
                    // place even if the build then fails.
                    oSubProjJavaFInfo.md5 = md5val;
                    oSubProjJavaFInfo.md5_size = Tools.calcMd5_Size(new DirectoryInfo(ws.GetSubProjSrcFolder(proj, cdi.Name)), out tMd5_Tm);
                    oSubProjJavaFInfo.md5_tm = tMd5_Tm;
                    oSubProjJavaFInfo.tm = DateTime.Now;
                    md5UpdFlg = true;


                    if (updFlg)
                    {
                        // Update mode copies the deployed JAR into staging and lets jar -u add the
                        // classes to it; a staged file of that name left over is overwritten.
                        File.Copy(di_mc_lib_classbinJar.FullName + @"\" + cdi.Name + ".jar", diJar.FullName + @"\" + cdi.Name + ".jar", true);
                        psInfo.Arguments = @"-uvf """ + diJar.FullName + @"\" + cdi.Name + @".jar"" -C """ + di_mc_lib_classbin.Parent.FullName + @""" mcframe\" + cdi.Name + @"\";
                    }
                    else
                    {
                        // For folder Sales this gives -cvf "<staging>\Sales.jar" -C "<bin parent>"
                        // mcframe\Sales\. The -C switch makes the entries start at mcframe/Sales/.
                        psInfo.Arguments = @"-cvf """ + diJar.FullName + @"\" + cdi.Name + @".jar"" -C """ + di_mc_lib_classbin.Parent.FullName + @""" mcframe\" + cdi.Name + @"\";
                    }
                    //jarファイルを再作成する。
                    Process process = Process.Start(psInfo);
                    // Stderr is read in the background while stdout is read, so neither pipe can
                    // fill and block both processes.
                    var stdErrTask = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    string stdErrOutput = stdErrTask.Result;
                    // Waiting comes after both streams are fully read, so the exit code is
                    // collected once output is drained.
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    process.Close();

                    // The order matters here: the old deployed JAR is moved aside first, because
                    // moving the new JAR onto an existing file would fail.
                    if (exitCode == 0)
                    {
                        FileInfo oJarFile = new FileInfo(di_mc_lib_classbinJar.FullName + @"\" + cdi.Name + ".jar");
                        //お客様のdbフォルダの下の作り出してる.jarファイルを退避する。
                        if (File.Exists(di_mc_lib_classbinJar.FullName + @"\" + cdi.Name + ".jar"))
                        {
                            if (!Directory.Exists(diBackupJar.FullName) && !onlyChkFlg)
                                Directory.CreateDirectory(diBackupJar.FullName);
                            // Backups go to Jar\BK_<timestamp>_<proj>. That folder is created only
                            // when a deployed JAR actually exists.
                            File.Move(oJarFile.FullName, diBackupJar.FullName + @"\" + cdi.Name + ".jar");
                        }


                        //作成した.jarファイルを移動する
                        File.Move(diJar.FullName + @"\" + cdi.Name + ".jar", oJarFile.FullName);

                        // The stored JAR hash is taken from the file now in the deploy folder,
                        // which is what the next call compares against.
                        oSubProjJavaFInfo.jar_md5 = Tools.calcMd5(oJarFile);
                        oSubProjJavaFInfo.jar_md5_size = Tools.calcMd5_Size(oJarFile);
                    }
                    else
                    {
                        // Returns at the first failing folder. Record changes made so far in this
                        // call are not written.
                        return stdErrOutput;
                    }
                }
            }
            // Records are saved once, after all projects, and only if some record changed.
            if (md5UpdFlg)
            {
                ws.WriteEntity_JavaSrcFld_JSON(lstSubProjJavaFInfo);
            }
            return null;
        }

    }
}
