/*
 * Edits an XML file held as a list of text lines. Search records which lines contain the
 * CDATA-wrapped element name and where each "<column>" section begins. Callers then add lines
 * through Insert, and WriteFile wraps each run of added lines in START/END comment lines before
 * writing. Every inserted line shifts later positions, so SetOffset and SetOffsetNewLineNo keep
 * the stored index lists aligned with lines. ReadFile must run before Search, and Search before
 * Insert, because those calls create lines and the index lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.FileParse
{
	public class MCBizDatDL
	{
		public FileInfo fi_PJ
		{
			get {
				if (string.Equals(this.fi.Name, "MCBizDatDL@MC.xml", StringComparison.OrdinalIgnoreCase))
				{
					this._fi_PJ=new FileInfo(Path.Combine(this.fi.Directory.FullName, "MCBizDatDL@PJ.xml"));
				}
				else
				{
					this._fi_PJ=this.fi;
				}
				return _fi_PJ;
			}
		}
		private FileInfo _fi_PJ;
		public List<String> lines;
		public FileInfo fi;
		public string searchEleNm;
		public List<int> matchLineNos;
		public List<int> tagBeginRownums;
		public List<int> newLineNos;

		/// <summary>
		/// Moves stored match and section-start positions greater than rownum down by one, to
		/// follow a line inserted at rownum+1.
		/// </summary>
		public void SetOffset(int rownum)
		{
			for(int i=0; i<this.matchLineNos.Count; i++)
			{
				int n = this.matchLineNos[i];
				if (n>rownum)
					this.matchLineNos[i]=n+1;
			}
			for(int i=0; i<this.tagBeginRownums.Count; i++)
			{
				int n = this.tagBeginRownums[i];
				if (n>rownum)
					this.tagBeginRownums[i]=n+1;
			}
		}

		/// <summary>
		/// The position is taken in the current lines list. Positions recorded earlier and the
		/// match lists are not shifted here.
		/// </summary>
		public void Insert(int rownum_inserted, string s)
		{
			this.lines.Insert(rownum_inserted, s);
			this.newLineNos.Add(rownum_inserted);
		}

		/// <summary>
		/// Called after a line has been put at rownum. Original-line positions at or after rownum
		/// move down one, and so do new-line positions at or after rownum.
		/// </summary>
		private void SetOffsetNewLineNo(int rownum)
		{
			// add unit to line , after row number in cuurent lines
			this.SetOffset(rownum-1);

			// add unit after row number in new lines
			for(int i=0; i<this.newLineNos.Count; i++)
			{
				if (this.newLineNos[i]>=rownum)
					this.newLineNos[i]+=1;
			}
		}

		/// <summary>
		/// Example with new lines at 5, 6 and 9: START goes in at 5, and the new lines become 6, 7
		/// and 10. The gap before 10 puts END at 8 and START at 11, and the final END lands at 13.
		/// The result is START 5, new 6 and 7, END 8, START 11, new 12, END 13.
		/// </summary>
		public void InsertCmmt(string cmmt)
		{
			int rownum_prv = -1;

			// for each inserted row
			for(int i=0; i<this.newLineNos.Count; i++)
			{
				int rownum_inserted = this.newLineNos[i];

				// insert END at the end row

				if (i==this.newLineNos.Count-1)
				{
					// The END line after the last new line is inserted before the gap check, so
					// any END or START inserted ahead of it shifts it down too.
					this.lines.Insert(rownum_inserted+1, $"\t\t\t\t\t<!-- {cmmt} ADD END -->");
					this.SetOffsetNewLineNo(rownum_inserted+1);
				}
				// or if the row number is not continuos

				if (rownum_prv!=-1 && rownum_prv+1!=rownum_inserted)
				{
					// Closes the previous run right after its last line.
					this.lines.Insert(rownum_prv+1, $"\t\t\t\t\t<!-- {cmmt} ADD END -->");
					this.SetOffsetNewLineNo(rownum_prv+1);
				}

				// insert START at line

				rownum_inserted=this.newLineNos[i];
				if(rownum_prv==-1 || rownum_prv+1!=rownum_inserted)
				{
					this.lines.Insert(rownum_inserted, $"\t\t\t\t\t<!-- {cmmt} ADD START -->");
					this.SetOffsetNewLineNo(rownum_inserted);
				}

				// cast to new row number , after set offset

				rownum_inserted=this.newLineNos[i];
				rownum_prv=rownum_inserted;

			}

		}

		/// <summary>
		/// True only after Search has found at least one matching line.
		/// </summary>
		public bool isMatch()
		{
			if (this.matchLineNos != null && this.matchLineNos.Count>0)
				return true;
			else
				return false;
		}

		public void ReadFile(FileInfo fi)
		{
			this.fi = fi;
			this.lines = new List<string>(File.ReadAllLines(fi.FullName));
		}

		public void WriteFile(string cmmt)
		{
			if (!string.IsNullOrEmpty(cmmt))
			{
				this.InsertCmmt(cmmt);
			}
			// When the target is missing, the source is copied there first; WriteAllLines then
			// replaces its contents with the edited lines.
			if (!this.fi_PJ.Exists)
			{
				this.fi.CopyTo(this.fi_PJ.FullName);
				this.fi_PJ.Refresh();
			}
			File.WriteAllLines(this.fi_PJ.FullName, this.lines);
		}

		/// <summary>
		/// Copies the line at refLineNo and replaces every occurrence of refEleNm with eleNm.
		/// </summary>
		public string MakeLine(int refLineNo, string refEleNm, string eleNm)
		{
			string s = this.lines[refLineNo];
			s = s.Replace(refEleNm, eleNm);
			return s;
		}

		/// <summary>
		/// Picks the "&lt;column&gt;" section holding lineNo: the last section start before it, or
		/// the first section if none is earlier. Scans that section up to the next section start or
		/// the end of the file. Returns the first line whose text contains the CDATA-wrapped name
		/// after its first character, or -1. Needs at least one section start recorded by Search.
		/// </summary>
		public int IndexOf(string eleNm, int lineNo)
		{
			string regex = string.Format("<![CDATA[{0}]]>", eleNm);
			int begin = 0;
			int end;
			for(int i=this.tagBeginRownums.Count-1; i>=0; i--)
			{
				int n = this.tagBeginRownums[i];
				if (n<lineNo)
				{
					begin = i;
					break;
				}
			}
			end = this.lines.Count;
			if (begin<this.tagBeginRownums.Count-1)
			{
				end = this.tagBeginRownums[begin + 1];
			}
			for(int i=this.tagBeginRownums[begin]; i<end; i++)
			{
				string s = this.lines[i];
				int matchN = s.IndexOf(regex);
				if (matchN>0)
					return i;
			}
			return -1;
		}

		public List<int> Search(string eleNm)
		{
			List<int> rtn = new List<int>();
			// Rebuilding the section list here and resetting newLineNos below discards any earlier
			// insertion bookkeeping.
			this.tagBeginRownums = new List<int>();
			this.searchEleNm = eleNm;
			string regex = string.Format("<![CDATA[{0}]]>", eleNm);
			string regex0 = "<column>";
			for(int lineNo=0; lineNo<this.lines.Count; lineNo++)
			{
				string s = this.lines[lineNo];
				int matchN = s.IndexOf(regex0);
				if (matchN>0)
					this.tagBeginRownums.Add(lineNo);
				matchN = s.IndexOf(regex);
				if (matchN>0)
					rtn.Add(lineNo);
			}
			this.matchLineNos = rtn;
			this.newLineNos = new List<int>();

			return rtn;
		}
	}
}
