/*
 * Builds a display tree from the code templates. LoadTmpltAll reads every template, keeps those
 * whose CheckVer accepts verNum, and inserts each into the tree. Nodes are shared through two
 * maps: dictIdxFPath maps a full path string to a sequence key and dictNode maps that key to the
 * node, so a later template with the same path reuses the node. Top-level nodes hang under
 * rootNode.
 */
using BELTETO.MelleLio.DB;
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    /// <summary>
    /// TALNORIO のコードテンプレートを key1 → catalog → section の木にする。id のあるテンプレートは葉になる。
    /// 経路は DialogGCGTreeRoot.GetTreeNodeFullPath と同じで、同じ経路のノードは一度だけ作る。
    /// </summary>
    public class DialogTALNORIOTreeRoot
    {
        /// <summary>
        /// Incremented before use, so the first key is "1".
        /// </summary>
        private int idxSeq = 0;
        public Dictionary<string, DialogTALNORIOTreeItem> dictNode = new Dictionary<string, DialogTALNORIOTreeItem>();
        public Dictionary<string, string> dictIdxFPath = new Dictionary<string, string>();
        public DialogTALNORIOTreeItem rootNode = new DialogTALNORIOTreeItem();
        public List<CodeTemplate> lstCdTemplateAll = null;
        public long verNum = -1;

        public DialogTALNORIOTreeRoot(long verNum)
        {
            this.verNum = verNum;
        }

        /// <summary>
        /// 名前は title_abbr。親の Key1 がテンプレートの key1 と違う場合は "key1：title" にする。
        /// </summary>
        public static DialogTALNORIOTreeItem CreateLeafNode(DialogTALNORIOTreeItem parent, CodeTemplate codeTmplt)
        {
            var node = new DialogTALNORIOTreeItem();
            node.Parent = parent;
            node.Name = codeTmplt.title_abbr;
            // With parent Key1 "TBL" and template key1 "tbl" the name stays title_abbr; with "SCR"
            // it becomes "tbl：" plus the title text. An empty parent Key1 keeps title_abbr.
            if (!string.IsNullOrEmpty(parent.Key1)
                && !String.Equals(parent.Key1, codeTmplt.key1, StringComparison.CurrentCultureIgnoreCase)) {
                node.Name = string.Format("{0}：{1}", codeTmplt.key1, CG_Tools.getTitleText(codeTmplt.title));
            }
            node.TemplateId = codeTmplt.id;
            node.Practice = codeTmplt.practice;
            if (codeTmplt.hasExtendCode) {
                // Otherwise HasExtendedCodeStr keeps whatever the item starts with.
                node.HasExtendedCodeStr = "Ex.";
            }
            node.CodeTmplt = codeTmplt;
            return node;
        }

        private DialogTALNORIOTreeItem CreatePathNode(KeyValuePair<string, string> key, string fPath, CodeTemplate codeTmplt)
        {
            var node = new DialogTALNORIOTreeItem();
            node.Name = key.Value;
            if (codeTmplt != null && !String.IsNullOrEmpty(codeTmplt.title)) {
                node.Name = key.Value + "：" + codeTmplt.title;
            }
            this.idxSeq++;
            var idx = this.idxSeq.ToString();
            // Dictionary.Add throws on a duplicate path; MakeTreeNode checks ContainsKey first, so
            // each path is added once.
            this.dictNode.Add(idx, node);
            this.dictIdxFPath.Add(fPath, idx);
            node.CodeTmplt = codeTmplt;
            return node;
        }

        /// <summary>
        /// テンプレートを読み込み、版の合わないものを除いて木を作る。
        /// </summary>
        public void LoadTmpltAll()
        {
            // The read result replaces lstCdTemplateAll, but nodes from an earlier load stay in
            // the maps and rootNode.
            this.lstCdTemplateAll = CG_Tools.ReadCodeTemplatesFromJSON();
            foreach (var codeTmplt in this.lstCdTemplateAll) {
                if (codeTmplt.CheckVer(this.verNum)) {
                    MakeTreeNode(codeTmplt);
                }
            }
        }

        /// <summary>
        /// 深い階層から順に、既存の祖先かルートに届くまで新しいノードをつなぐ。id のないテンプレートは
        /// key1 のノードに持たせる。
        /// </summary>
        private void MakeTreeNode(CodeTemplate cdTemplate)
        {
            var fPathLst = DialogGCGTreeRoot.GetTreeNodeFullPath(cdTemplate);
            DialogTALNORIOTreeItem node = null;
            DialogTALNORIOTreeItem child = null;
            // Walks from the deepest entry to i = 0. Example: path [K, C, S], none existing: S is
            // created with the leaf and held as child, C is created and adopts S, then K adopts C
            // and joins rootNode. A later template under [K, C, S2] creates S2, finds C and
            // attaches S2, then finds K with nothing left to attach.
            for (int i = fPathLst.Count - 1; 0 <= i; i--) {
                var pathNode = fPathLst[i].Value;
                bool deepest = i == fPathLst.Count - 1;
                if (this.dictIdxFPath.ContainsKey(pathNode)) {
                    node = this.dictNode[this.dictIdxFPath[pathNode]];
                    if (deepest) {
                        if (!string.IsNullOrEmpty(cdTemplate.id)) {
                            node.Children.Add(CreateLeafNode(node, cdTemplate));
                        } else {
                            // Only the template is replaced here; the node's name is not changed,
                            // unlike a newly created path node, which gets "：title".
                            node.CodeTmplt = cdTemplate;
                        }
                    }
                    if (child != null) {
                        child.Parent = node;
                        node.Children.Add(child);
                        // Clearing child stops the walk from attaching it again at higher levels,
                        // since the found node is already in the tree.
                        child = null;
                    }
                } else {
                    // The path node holds the template only when it is the deepest level and the
                    // template has no id.
                    node = CreatePathNode(fPathLst[i].Key, pathNode, deepest && string.IsNullOrEmpty(cdTemplate.id) ? cdTemplate : null);
                    if (deepest && !string.IsNullOrEmpty(cdTemplate.id)) {
                        node.Children.Add(CreateLeafNode(node, cdTemplate));
                    }
                    if (child != null) {
                        child.Parent = node;
                        node.Children.Add(child);
                    }
                    child = node;
                    // Only the top level (the key1 node) is attached to rootNode; deeper new nodes
                    // are linked by the next iteration.
                    if (i == 0) {
                        node.Parent = this.rootNode;
                        this.rootNode.Children.Add(node);
                    }
                }
            }
        }
    }
}
