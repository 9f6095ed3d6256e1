/*
 * Builds request objects of the VBB, YBB and BBB types, calls FB on each and returns it as an MMK.
 * One overload also starts a thread running FoundFileCopier, which shares that MMK with the
 * caller. While the MMK is neither QB nor IsCompleted, that thread searches a local folder once a
 * second for each pending name pattern and copies the first match to the folder's top level. It
 * may read one match through NTJ to get a second list of patterns, and by default calls AB on the
 * MMK when done. A separate check reads a local file through NEB.Z and tests one entry's text.
 */
using System;
using System.Security;

namespace A
{
    /// <summary>
    /// 设备iTunes数据方法
    /// </summary>
    internal static class ESJ
    {
        /// <summary>
        /// 异步查找
        /// </summary>
        internal static MMK I(YEB I, string Z, BKK AB, object BB)
        {
            // The request is created with EBB.IllIlIIllIllIl, and FB is called on it before it is
            // handed back, so the caller receives an object on which FB has already run.
            VBB finder = new VBB(I, Z, EBB.IllIlIIllIllIl, AB, BB);
            finder.FB();
            return finder;
        }
        /// <summary>
        /// 异步查找
        /// </summary>
        internal static MMK I(YEB I, int Z, string AB, BKK BB, object CB, string[] DB, MSJ EB, bool FB = true, bool GB = true)
        {
            MMK result = ESJ.I(I, AB, BB, CB);
            string subPath = I.I;
            if (DB != null)
            {
                if (DB.Length > 0)
                {
                    if (!string.IsNullOrEmpty(subPath))
                    {
                        string targetPath = System.IO.Path.Combine(AB, subPath);
                        FoundFileCopier handler = new FoundFileCopier(result, Z, targetPath, DB, EB, FB, GB);
                        // The copier runs on its own thread and the MMK is returned at once; the
                        // thread keeps polling until all its patterns are found or the MMK reports
                        // QB or IsCompleted.
                        System.Threading.Thread thread = new System.Threading.Thread(handler.I);
                        thread.Start();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 导出IOS离线备份的文件接口
        /// </summary>
        internal static MMK I(YEB I, string Z, string AB, BKK BB, object CB)
        {
            // Z is wrapped in a new OWJ, AB goes in as the third argument and FBB.IllIlIIllIllIl
            // is passed as the fourth.
            YBB exporter = new YBB(I, new OWJ(Z), AB, FBB.IllIlIIllIllIl, BB, CB);
            exporter.FB();
            return exporter;
        }
        /// <summary>
        /// 列出文件夹
        /// </summary>
        internal static MMK Z(YEB I, string Z, string AB, BKK BB, object CB)
        {
            // Z and AB fill the two string slots of BBB; the two overloads after this one use the
            // same type with one slot left empty.
            BBB request = new BBB(I, Z, AB, BB, CB);
            request.FB();
            return request;
        }
        /// <summary>
        /// CydiaHttp接口，查询
        /// </summary>
        internal static MMK Z(YEB I, string Z, BKK AB, object BB)
        {
            // Only the first string slot is filled; the second is string.Empty.
            BBB request = new BBB(I, Z, string.Empty, AB, BB);
            request.FB();
            return request;
        }
        /// <summary>
        /// CydiaHttp接口，下载
        /// </summary>
        internal static MMK AB(YEB I, string Z, BKK AB, object BB)
        {
            // The reverse of the overload above: the first slot is string.Empty and Z goes in the
            // second.
            BBB request = new BBB(I, string.Empty, Z, AB, BB);
            request.FB();
            return request;
        }
        /// <summary>
        /// CydiaHttp获取列表
        /// </summary>
        internal static MMK AB(YEB I, BKK Z, object AB)
        {
            // Forwards to the two-string-slot overload with the fixed string BUJ.I(1) in the first
            // slot.
            return ESJ.Z(I, BUJ.I(1), Z, AB);
        }
        /// <summary>
        /// 判断手机是否处于维修模式
        /// </summary>
        internal static bool I(string I)
        {
            // Starts false and is set true on one path only: the file exists, NEB.Z returns a
            // non-null result, and the entry's lower-cased text contains BUJ.I(147).
            bool inRepairMode = false;
            try
            {
                string plistPath = System.IO.Path.Combine(I, BUJ.I(40));
                // A missing file is passed to OUK.I and gives false rather than an exception.
                if (!System.IO.File.Exists(plistPath))
                {
                    OUK.I(BUJ.I(69), NUK.IllIlIIllIllIl);
                    return inRepairMode;
                }
                ILJ plist = CUJ.I;
                byte[] data = DUJ.I;
                using (System.IO.FileStream stream = new System.IO.FileStream(plistPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The checked cast makes a file longer than int.MaxValue bytes throw
                    // OverflowException, which the catch below turns into false.
                    data = EUJ.I(checked((int)stream.Length));
                    stream.Read(data, 0, (int)stream.Length);
                    stream.Close();
                    plist = NEB.Z(data);
                }
                if (plist != null)
                {
                    // Any exception from the indexer or from ToString on the entry lands in the
                    // catch, and the result stays false.
                    string value = plist[BUJ.I(124)].ToString();
                    if (value.ToLower().Contains(BUJ.I(147)))
                    {
                        inRepairMode = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Every failure while reading or parsing is swallowed here, so callers cannot tell
                // an error from a plain false answer.
                OUK.I(FUJ.I(BUJ.I(156), ex.Message), NUK.IllIlIIllIllIl);
            }
            return inRepairMode;
        }
        /// <summary>
        /// 文件处理
        /// </summary>
        private class FoundFileCopier
        {
            /// <summary>
            /// Cleared after the first parse, so at most one matched file per copier is ever handed
            /// to NTJ.
            /// </summary>
            private bool parseUpBack = false;//是否需要重新解析文件
            /// <summary>
            /// Called with the full source path of each matched file after the copy attempt,
            /// whether or not the copy succeeded.
            /// </summary>
            private MSJ fileFoundCallback;
            private bool completeWhenDone = true;
            private string targetPath = string.Empty;
            /// <summary>
            /// Patterns still waiting for a match; each is removed once a file matching it has been
            /// found.
            /// </summary>
            private System.Collections.Generic.List<string> pendingPatterns = new System.Collections.Generic.List<string>();
            private int searchDepth = 7;
            /// <summary>
            /// Also acts as the stop signal: every loop checks QB and IsCompleted before doing more
            /// work.
            /// </summary>
            private MMK asyncResult;//异步状态

            public FoundFileCopier(MMK asyncResult, int searchDepth, string targetPath, string[] patterns, MSJ fileFoundCallback, bool completeWhenDone, bool parseUpBack)
            {
                this.asyncResult = asyncResult;
                this.searchDepth = searchDepth;
                this.fileFoundCallback = fileFoundCallback;
                this.completeWhenDone = completeWhenDone;
                this.parseUpBack = parseUpBack;
                this.targetPath = targetPath;
                if (patterns != null)
                {
                    if (patterns.Length > 0)
                    {
                        this.pendingPatterns.AddRange(patterns);
                    }
                }
            }
            /// <summary>
            /// 异步请求文件
            /// </summary>
            public void I()
            {
                // The folder is created first so that Directory.GetFiles below has a root to
                // search, since GetFiles throws on a missing directory.
                if (!System.IO.Directory.Exists(this.targetPath))
                {
                    System.IO.Directory.CreateDirectory(this.targetPath);
                }
                if (!string.IsNullOrEmpty(this.targetPath))
                {
                    if (System.IO.Directory.Exists(this.targetPath))
                    {
                        if (this.pendingPatterns.Count > 0)
                        {
                            string searchRoot = this.targetPath;
                            System.Collections.Generic.List<string> parsedPatterns = new System.Collections.Generic.List<string>();
                            string[] patterns = this.pendingPatterns.ToArray();
                            try
                            {
                                // Example: patterns {"a.db","b.db"} with only a.db present. The
                                // first pass copies a.db and removes its pattern; b.db stays, so
                                // the loop sleeps a second and searches again until b.db appears
                                // or the MMK stops it.
                                while (this.pendingPatterns.Count > 0)
                                {
                                    // A null asyncResult also takes the else branch, so without an
                                    // MMK no search runs.
                                    if (this.asyncResult != null && !this.asyncResult.QB && !this.asyncResult.IsCompleted)
                                    {
                                        // Each pass iterates a fresh ToArray snapshot, because
                                        // matched patterns are removed from pendingPatterns inside
                                        // the foreach and a List cannot change while it is being
                                        // enumerated.
                                        patterns = this.pendingPatterns.ToArray();
                                        foreach (string pattern in patterns)
                                        {
                                            if (this.asyncResult != null && !this.asyncResult.QB && !this.asyncResult.IsCompleted)
                                            {
                                                // The search is recursive and only the first match
                                                // is used; with several files matching one pattern,
                                                // which one comes first depends on the order
                                                // GetFiles returns.
                                                string[] foundFiles = System.IO.Directory.GetFiles(searchRoot, pattern, System.IO.SearchOption.AllDirectories);
                                                if (foundFiles != null)
                                                {
                                                    if (foundFiles.Length > 0)
                                                    {
                                                        this.CopyToTarget(foundFiles[0]);
                                                        OUK.I(FUJ.I(BUJ.I(213), foundFiles[0]), NUK.IllIlIIllIllIl);
                                                        if (this.fileFoundCallback != null)
                                                        {
                                                            this.fileFoundCallback(foundFiles[0]);
                                                        }
                                                        //需要解析的文件重新调用解析方法进行处理，解析后得到新的文件名列表
                                                        if (this.parseUpBack && foundFiles[0].ToLower().Contains(BUJ.I(250)))
                                                        {
                                                            // Only a match whose lower-cased path contains
                                                            // BUJ.I(250) is parsed; the list NTJ returns
                                                            // replaces parsedPatterns and is searched in the
                                                            // second phase, after every original pattern has
                                                            // been found.
                                                            NTJ parser = new NTJ();
                                                            parsedPatterns = parser.I(this.searchDepth, foundFiles[0]);
                                                            this.parseUpBack = false;
                                                        }
                                                        if (this.pendingPatterns.Contains(pattern))
                                                        {
                                                            this.pendingPatterns.Remove(pattern);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The one-second pause runs after every pass, including
                                        // the pass that empties the list, before the while
                                        // condition is checked again.
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                // The second phase starts only after the first loop ends; if that
                                // loop ended because the MMK was QB or completed, the check inside
                                // breaks out at once.
                                if (parsedPatterns.Count > 0)
                                {
                                    patterns = parsedPatterns.ToArray();
                                    // Same polling scheme as the first phase, but matched patterns
                                    // are removed from parsedPatterns and no further parsing
                                    // happens.
                                    while (parsedPatterns.Count > 0)
                                    {
                                        if (this.asyncResult != null && !this.asyncResult.QB && !this.asyncResult.IsCompleted)
                                        {
                                            patterns = parsedPatterns.ToArray();
                                            foreach (string parsedPattern in patterns)
                                            {
                                                if (this.asyncResult != null && !this.asyncResult.QB && !this.asyncResult.IsCompleted)
                                                {
                                                    string[] parsedFiles = System.IO.Directory.GetFiles(searchRoot, parsedPattern, System.IO.SearchOption.AllDirectories);
                                                    if (parsedFiles != null)
                                                    {
                                                        if (parsedFiles.Length > 0)
                                                        {
                                                            this.CopyToTarget(parsedFiles[0]);
                                                            OUK.I(FUJ.I(BUJ.I(331), parsedFiles[0]), NUK.IllIlIIllIllIl);
                                                            if (this.fileFoundCallback != null)
                                                            {
                                                                this.fileFoundCallback(parsedFiles[0]);
                                                            }
                                                            if (parsedPatterns.Contains(parsedPattern))
                                                            {
                                                                parsedPatterns.Remove(parsedPattern);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            System.Threading.Thread.Sleep(1000);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // An exception, for example from GetFiles, ends both phases; the
                                // completion step below still runs.
                                OUK.I(FUJ.I(BUJ.I(390), ex.Message), NUK.IllIlIIllIllIl);
                            }
                        }
                    }
                }
                // With completeWhenDone false the copier never calls AB, leaving completion to
                // whoever else holds the MMK.
                if (this.completeWhenDone)
                {
                    if (this.asyncResult != null)
                    {
                        this.asyncResult.AB();
                    }
                }
            }
            /// <summary>
            /// Copies into the top of targetPath under the same file name, overwriting any file
            /// already there, so a match found in a subfolder is lifted to the top level.
            /// </summary>
            private int CopyToTarget(string sourceFile)
            {
                try
                {
                    if (!string.IsNullOrEmpty(targetPath))
                    {
                        if (System.IO.Directory.Exists(targetPath))
                        {
                            string fileName = System.IO.Path.GetFileName(sourceFile);//取文件名
                            string destinationFile = System.IO.Path.Combine(targetPath, fileName);
                            // The search root is also the destination, so a match already at the
                            // top level would be copied onto itself; the case-insensitive
                            // comparison skips that.
                            if (destinationFile.ToLower() != sourceFile.ToLower())
                            {
                                System.IO.File.Copy(sourceFile, destinationFile, true);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Copy errors go to OUK.I and are not rethrown, so the caller still removes
                    // the pattern and fires the callback.
                    OUK.I(FUJ.I(BUJ.I(439), ex.Message), NUK.IllIlIIllIllIl);
                }
                // Returns 0 in every case.
                return 0;
            }
        }
    }
}
