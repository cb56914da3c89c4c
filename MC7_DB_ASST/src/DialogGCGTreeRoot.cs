/*
 * Builds a tree of DialogGCGTreeItem nodes from code templates. LoadTmpltAll reads the templates,
 * skips those whose CheckVer fails for verNum, and passes each remaining one to MakeTreeNode.
 * MakeTreeNode turns a template into a path with GetTreeNodeFullPath, then walks that path upward,
 * reusing path nodes that are already registered and creating the missing ones. Templates with an
 * id become leaves under the deepest path node; templates without one describe their key1 node.
 * idxSeq, dictNode and dictIdxFPath form the registry that lets later templates find the nodes
 * built by earlier ones.
 */
using Newtonsoft.Json;
using BELTETO.MelleLio.DB;
using BELTETO.TALNORIO.AIAPI;
using System;
using System.Collections.Generic;

namespace MC7_DB_ASST
{
    public class DialogGCGTreeRoot
    {
        /// <summary>
        /// Incremented before use, so the first path node is registered under "1".
        /// </summary>
        private int idxSeq = 0;
        public Dictionary<string, DialogGCGTreeItem> dictNode = new Dictionary<string, DialogGCGTreeItem>();
        /// <summary>
        /// Keyed by the cumulative query string, e.g. "key1=A&amp;catalog=B", so each distinct path
        /// prefix maps to exactly one node.
        /// </summary>
        public Dictionary<string, string> dictIdxFPath = new Dictionary<string, string>();
        /// <summary>
        /// Only newly created key1-level nodes are attached here.
        /// </summary>
        public DialogGCGTreeItem rootNode = new DialogGCGTreeItem();
        public List<GCodeTemplate> lstCdTemplateAll = null;
        public long verNum = -1;

        public DialogGCGTreeRoot(long verNum)
        {
            this.verNum = verNum;
        }

        /// <summary>
        /// A leaf is labelled with the template's short title. When the parent's Key1 is set and
        /// differs from the template's key1 (compared case-insensitively in the current culture),
        /// the label becomes key1, a full-width colon and the title text, so the differing key
        /// stays visible. The caller must add the returned leaf to parent.Children; leaves are not
        /// registered in dictNode.
        /// </summary>
        public static DialogGCGTreeItem CreateLeafNode(DialogGCGTreeItem parent, GCodeTemplate codeTmplt)
        {
            var node = new DialogGCGTreeItem();
            node.Parent = parent;
            node.Name = codeTmplt.title_abbr;
            if (!string.IsNullOrEmpty(parent.Key1)
                && !String.Equals(parent.Key1, codeTmplt.key1, StringComparison.CurrentCultureIgnoreCase)) {

                node.Name = string.Format("{0}：{1}", codeTmplt.key1, CG_Tools.getTitleText(codeTmplt.title));
            }
            node.TemplateId = codeTmplt.id;
            node.Practice = codeTmplt.practice;
            if (codeTmplt.hasExtendCode) {
                node.HasExtendedCodeStr = "Ex.";
            }
            node.CodeTmplt = codeTmplt;
            return node;
        }

        /// <summary>
        /// Registers the node under the next index in both dictionaries. dictIdxFPath.Add throws on
        /// a duplicate fPath, so this must only be called for paths not yet registered, which
        /// MakeTreeNode checks first. Parent is left for the caller to set.
        /// </summary>
        private DialogGCGTreeItem CreatePathNode(KeyValuePair<string, string> key, string fPath, GCodeTemplate codeTmplt)
        {
            var node = new DialogGCGTreeItem();
            node.Name = key.Value;
            if (codeTmplt != null && !String.IsNullOrEmpty(codeTmplt.title)) {
                node.Name = key.Value + "：" + codeTmplt.title;
            }
            this.idxSeq++;
            var idx = this.idxSeq.ToString();
            this.dictNode.Add(idx, node);
            this.dictIdxFPath.Add(fPath, idx);
            node.CodeTmplt = codeTmplt;
            return node;
        }

        public void LoadTmpltAll(string srcGCGType)
        {
            this.lstCdTemplateAll = GCG_Tools.ReadCodeTemplatesFromJSON(srcGCGType);
            MakeTreeNode(this.lstCdTemplateAll, this.verNum);
        }
        private void MakeTreeNode(List<GCodeTemplate> lstCodeTmplt, long verNum)
        {
            foreach (var codeTmplt in lstCodeTmplt) {
                if (!codeTmplt.CheckVer(verNum)) {
                    continue;
                }
                MakeTreeNode(codeTmplt);
            }
        }

        /// <summary>
        /// Walks the path from its deepest step up to key1. A new node waits in child until the
        /// next step up supplies its parent, so a missing branch is built bottom-up. That branch is
        /// hung on the first existing ancestor, or on rootNode if even the key1 node is new; after
        /// that, child is null and shallower steps only look nodes up. Example: key1 "A" exists but
        /// catalog "B" does not, so i=1 creates the catalog node with its leaf, and i=0 finds "A"
        /// and adopts the catalog node.
        /// </summary>
        private void MakeTreeNode(GCodeTemplate cdTemplate)
        {
            var fPathLst = GetTreeNodeFullPath(cdTemplate);
            if (fPathLst.Count == 0) {
                return;
            }
            DialogGCGTreeItem node = null;
            DialogGCGTreeItem child = null;
            for (int i = fPathLst.Count - 1; 0 <= i; i--) {
                var pathNode = fPathLst[i].Value;
                if (this.dictIdxFPath.ContainsKey(pathNode)) {
                    node = this.dictNode[this.dictIdxFPath[pathNode]];
                    // When the deepest node already exists, an id-less template only sets its
                    // CodeTmplt. The Name keeps the plain value, because titles are added to
                    // labels only in CreatePathNode.
                    if (i == fPathLst.Count - 1) {
                        if (!string.IsNullOrEmpty(cdTemplate.id)) {
                            node.Children.Add(CreateLeafNode(node, cdTemplate));
                        } else {
                            node.CodeTmplt = cdTemplate;
                        }
                    }
                    if (child != null) {
                        child.Parent = node;
                        node.Children.Add(child);
                        child = null;
                    }
                } else {
                    // Only an id-less template lends its title to the node it creates;
                    // intermediate nodes of leaf templates carry no template.
                    if (i == fPathLst.Count - 1 && string.IsNullOrEmpty(cdTemplate.id)) {
                        node = CreatePathNode(fPathLst[i].Key, pathNode, cdTemplate);
                    } else {
                        node = CreatePathNode(fPathLst[i].Key, pathNode, null);
                    }
                    if (node == null) {
                        break;
                    }
                    if (i == fPathLst.Count - 1 && !string.IsNullOrEmpty(cdTemplate.id)) {
                        node.Children.Add(CreateLeafNode(node, cdTemplate));
                    }
                    if (child != null) {
                        child.Parent = node;
                        node.Children.Add(child);
                    }
                    child = node;
                    // The key1 step has no ancestor path, so a newly made node goes straight under
                    // rootNode.
                    if (i == 0) {
                        node.Parent = this.rootNode;
                        this.rootNode.Children.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Returns (step name, step value) pairs, each with the query string accumulated up to that
        /// step. The strings come from one NameValueCollection whose ToString URL-encodes the
        /// values. An id-less template yields only the key1 step; otherwise catalog always follows,
        /// and section is added only when GetCatalog returns a non-empty value. Example: key1 "A",
        /// catalog "B" and an empty section give "key1=A" then "key1=A&amp;catalog=B".
        /// </summary>
        public static List<KeyValuePair<KeyValuePair<string, string>, string>> GetTreeNodeFullPath(GCodeTemplate cdTemplate)
        {
            var ret = new List<KeyValuePair<KeyValuePair<string, string>, string>>();
            System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(string.Empty);
            string st;

            var k = "key1";
            var v = cdTemplate.key1;
            query.Add(k, v);
            st = query.ToString();
            ret.Add(new KeyValuePair<KeyValuePair<string, string>, string>(new KeyValuePair<string, string>(k, v), st));

            if (string.IsNullOrEmpty(cdTemplate.id)) {
                return ret;
            }
            k = "catalog";
            v = GCG_Tools.GetCatalog(cdTemplate.catalog);
            query.Add(k, v);
            st = query.ToString();
            ret.Add(new KeyValuePair<KeyValuePair<string, string>, string>(new KeyValuePair<string, string>(k, v), st));
            k = "section";
            v = GCG_Tools.GetCatalog(cdTemplate.section);
            if (!string.IsNullOrEmpty(v)) {
                query.Add(k, v);
                st = query.ToString();
                ret.Add(new KeyValuePair<KeyValuePair<string, string>, string>(new KeyValuePair<string, string>(k, v), st));
            }
            return ret;
        }
    }
}
