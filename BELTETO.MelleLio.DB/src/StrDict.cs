/*
 * Computes the Levenshtein edit distance between two strings with a dynamic-programming table and
 * keeps, for each cell, the list of character edits that reaches it. Only the final cell's edit
 * list is kept, in charEditPathLst; the distance number itself is not returned.
 * LevenshteinDistanceWithPath must run before StrEditPathLst is read, because that property walks
 * charEditPathLst and caches its result until the next computation resets the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace BELTETO.MelleLio.DB
{
    public class StrDict
    {
        public List<CharEditPath> charEditPathLst;

        public enum CharEditType
        {
            Replace,
            Delete,
            Insert,
            NoChange
        }

        public class CharEditPath
        {
            /// <summary>
            /// Table coordinates: i is the number of characters of s1 used and j the number of s2,
            /// so the edited characters are s1[i-1] and s2[j-1]; 0 marks the first row or column.
            /// </summary>
            public int i, j;
            public CharEditType typ;
            /// <summary>
            /// c1 is set for Replace and Delete, and c2 for Replace and Insert; the unused one
            /// stays '\0'.
            /// </summary>
            public char c1, c2;

            public CharEditPath(int i, int j, CharEditType typ)
            {
                this.i = i;
                this.j = j;
                this.typ = typ;
            }
        }

        public class StrEditPath
        {
            public int start1;
            public int start2;
            public CharEditType typ;
            public char str1, str2;
        }

        private List<StrEditPath> _strEditPathLst;

        public List<StrEditPath> StrEditPathLst
        {
            get
            {
                // Built once per computation and then reused; LevenshteinDistanceWithPath sets the
                // cache back to null.
                if (_strEditPathLst == null)
                {
                    _strEditPathLst = new List<StrEditPath>();
                    StrEditPath strEditPath = null;
                    foreach (CharEditPath cep in charEditPathLst)
                    {
                        if (strEditPath == null)
                        {
                            strEditPath = new StrEditPath();
                            strEditPath.typ = cep.typ;
                        }
                    }
                }
                return _strEditPathLst;
            }
        }

        /// <summary>
        /// Sample calls; only the last pair's edit list remains afterward.
        /// </summary>
        public void test()
        {
            this.LevenshteinDistanceWithPath("usr_cd", "sls_usr_cd");
            this.LevenshteinDistanceWithPath("sls_usr_cd", "usr_cd");
            this.LevenshteinDistanceWithPath("usr_cd", "usr_cd_sls");
            this.LevenshteinDistanceWithPath("usr_cd", "sls_usr_cd1");
            this.LevenshteinDistanceWithPath("usr_cd", "sls_usr1_cd");
            this.LevenshteinDistanceWithPath("sls_usr_cd", "aaa_cred_aprv_usr1_cd");
        }

        public void LevenshteinDistanceWithPath(string s1, string s2)
        {
            charEditPathLst = new List<CharEditPath>();
            // Clears the cached grouping so the property rebuilds it from the new path.
            _strEditPathLst = null;

            int m = s1.Length; // Length of the first string
            int n = s2.Length; // Length of the second string

            // distance[i,j] is the edit count that turns the first i characters of s1 into the
            // first j characters of s2.
            int[,] distance = new int[m + 1, n + 1];
            List<CharEditPath>[,] editPath = new List<CharEditPath>[m + 1, n + 1];

            for (int i = 0; i <= m; i++)
            {
                distance[i, 0] = i;
                // The first column deletes every character; each cell copies the cell above and
                // adds one Delete, so editPath[3,0] holds 3 Deletes.
                editPath[i, 0] = i > 0 ? new List<CharEditPath>(editPath[i - 1, 0]) : new List<CharEditPath>();
                if (i > 0)
                {
                    CharEditPath cep = new CharEditPath(i, 0, CharEditType.Delete);
                    cep.c1 = s1[i - 1];
                    editPath[i, 0].Add(cep);
                }
            }
            for (int j = 0; j <= n; j++)
            {
                distance[0, j] = j;
                // The first row does the same with Inserts of s2's characters.
                editPath[0, j] = j > 0 ? new List<CharEditPath>(editPath[0, j - 1]) : new List<CharEditPath>();
                if (j > 0)
                {
                    CharEditPath cep = new CharEditPath(0, j, CharEditType.Insert);
                    cep.c2 = s2[j - 1];
                    editPath[0, j].Add(cep);
                }
            }

            for (int i = 1; i <= m; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    if (s1[i - 1] == s2[j - 1])
                    {
                        distance[i, j] = distance[i - 1, j - 1];
                        // Matching characters share the diagonal cell's list instance without
                        // adding an edit; this works because no cell's list is changed after it
                        // has been filled.
                        editPath[i, j] = editPath[i - 1, j - 1];
                    }
                    else
                    {
                        int replaceDist = distance[i - 1, j - 1] + 1;
                        int deleteDist = distance[i - 1, j] + 1;
                        int insertDist = distance[i, j - 1] + 1;

                        distance[i, j] = Math.Min(Math.Min(deleteDist, insertDist), replaceDist);

                        editPath[i, j] = new List<CharEditPath>();
                        // Ties prefer Replace, then Delete, then Insert. For example, for "ab" to
                        // "b", cell [1,1] is a Replace at cost 1, while [2,1] matches 'b' and
                        // inherits [1,0], so the final path is one Delete of 'a'.
                        if (distance[i, j] == replaceDist)
                        {
                            editPath[i, j].AddRange(editPath[i - 1, j - 1]);
                            CharEditPath cep = new CharEditPath(i, j, CharEditType.Replace);
                            cep.c1 = s1[i - 1];
                            cep.c2 = s2[j - 1];
                            editPath[i, j].Add(cep);
                        }
                        else if (distance[i, j] == deleteDist)
                        {
                            editPath[i, j].AddRange(editPath[i - 1, j]);
                            CharEditPath cep = new CharEditPath(i, j, CharEditType.Delete);
                            cep.c1 = s1[i - 1];
                            editPath[i, j].Add(cep);
                        }
                        else
                        {
                            editPath[i, j].AddRange(editPath[i, j - 1]);
                            CharEditPath cep = new CharEditPath(i, j, CharEditType.Insert);
                            cep.c2 = s2[j - 1];
                            editPath[i, j].Add(cep);
                        }
                    }
                }
            }

            // When both strings are empty, the result is the empty list from cell [0,0].
            charEditPathLst = editPath[m, n];
        }

        public string ApplyEditPath(string input)
        {
            return input;
        }
    }
}
