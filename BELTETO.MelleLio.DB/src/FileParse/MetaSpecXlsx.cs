/*
 * Reads metadata definitions from Excel workbooks. In each worksheet, rows are taken from the
 * first definition row (column 1 is "*s" or "*") onward, keeping those with "0" in column 1 and an
 * ID in column 4. Search finds one ID across a workbook and selects its cell. Parse loads a file's
 * non-"C" entries into the Workspace entity's dictionary chosen by the file name's first two
 * characters. A sheet whose definition row is not among rows 2 to 4 is skipped.
 */
using System;

using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

using System.Reflection;
using Excel=Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using BELTETO.MelleLio.DB.Models;
using static BELTETO.MelleLio.DB.AlterTblScript;
using BELTETO.MelleLio.DB.FileParse;

namespace BELTETO.MelleLio.DB.FileParse
{
	public class MetaSpecXlsx
	{
		public Workspace w{ get; set; }

		public MetaSpecXlsx(Workspace w)
		{
			this.w=w;
			return;
		}

		/// <summary>
		/// Row 1 never counts, so a marker in the first used row is ignored.
		/// </summary>
		public static bool IsDefRow(object[,] matrix, int r)
		{
			if (r>1)
			{
				string firstCellString = matrix[r,1] as string;
				if (firstCellString == "*s" || firstCellString == "*")
				{
					return true;
				}
			}
			// else default row does not exists
			return false;
		}

		/// <summary>
		/// Returns true at the first case-insensitive ID match, after copying column 10 into
		/// oConstSpecInfo.nm and selecting the ID cell. Returns false when no sheet has the ID.
		/// </summary>
		public static bool Search(Excel.Workbook xlBook, ConstSpecInfo oConstSpecInfo)
		{
			foreach (Excel.Worksheet xlWS in xlBook.Worksheets)
			{
				object[,] matrix = ExcelTools.GetMatrix(xlWS.UsedRange);

				if (matrix!=null)
				{
					bool defFndFlg = false;
					for(int r=1; r<=matrix.GetLength(0); r++)
					{
						if (MetaSpecXlsx.IsDefRow(matrix, r) || defFndFlg)
						{
							defFndFlg=true;

						#region ***********パース
							string id_s = matrix[r,1]?.ToString();
							string id = matrix[r,4] as string;
							// The "*" or "*s" definition row itself fails the "0" test, so it is
							// skipped along with rows that have no ID or the ID "_".
							if (id_s!="0" || string.IsNullOrEmpty(id) || id=="_")
								continue;

							MetaSpecInfo metaInfo=new MetaSpecInfo();
							metaInfo.id = id;
							metaInfo.typ = matrix[r,5] as string;
							metaInfo.len = matrix[r,6]?.ToString();
							metaInfo.fmt = matrix[r,9] as string;
							metaInfo.nm = matrix[r,10] as string;
						#endregion

							if (string.Equals(metaInfo.id, oConstSpecInfo.id, StringComparison.OrdinalIgnoreCase))
							{
								oConstSpecInfo.nm = matrix[r,10] as string;
								if (xlWS==xlBook.ActiveSheet)
									Tools.GetWorkSheet(xlBook, 0).Activate();
								// Matrix row r maps to sheet row UsedRange.Row+r-1, because the
								// matrix starts at the used range's first row; a range starting at
								// row 3 puts r=1 on row 3.
								xlWS.Activate();
								(xlWS.Cells[xlWS.UsedRange.Row+r-1, 4] as Excel.Range).Select();
								return true;
							}
						}
						else if (r>3)
						{
							break;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Opens the workbook read-only (the third argument of Workbooks.Open) and returns true
		/// once all sheets are read.
		/// </summary>
		public bool Parse(FileInfo fi, ParseCommon.ParseType ptype)
		{
			{
				string msg = string.Format("Parsing Meta File : [{0}]", fi.Directory.Name+"\\"+fi.Name);
				w.ShowStatus(msg);
			}

			Log.WriteLine(string.Format("Parsing Meta File : [{0}]", fi.FullName), Log.MessageType_INFO);

			{
				Excel.Workbook xlBook = w.xlApp.Workbooks.Open(fi.FullName, Type.Missing,  true);

				string id_s;
				string id;
				SortedDictionary<string, MetaSpecInfo> dic;
				// The first two characters of the file name select the dictionary, so the name
				// needs at least two characters.
				string xlSheetNm = fi.Name.Substring(0,2);
				dic = w.oEntity.dicMetaInfo[xlSheetNm];
				foreach (object obj in xlBook.Worksheets)
				{
					Excel.Worksheet xlWS = obj as Excel.Worksheet;
					object[,] matrix = ExcelTools.GetMatrix(xlWS.UsedRange);

					if (matrix!=null)
					{
						bool defFndFlg = false;
						for(int r=1; r<=matrix.GetLength(0); r++)
						{
							if (MetaSpecXlsx.IsDefRow(matrix, r) || defFndFlg)
							{
								defFndFlg=true;

								id_s = matrix[r,1]?.ToString();
								id = matrix[r,4] as string;
								if (id_s!="0" || string.IsNullOrEmpty(id) || id=="_")
									continue;

								MetaSpecInfo metaInfo=new MetaSpecInfo();
								metaInfo.id = id;
								metaInfo.typ = matrix[r,5] as string;
								metaInfo.len = matrix[r,6]?.ToString();
								metaInfo.fmt = matrix[r,9] as string;
								// Rows of type "C" are not stored.
								if (metaInfo.typ == "C")
								{
									continue;
								}
								else
								{
									// A later row with the same ID replaces the earlier one,
									// across sheets as well.
									if (dic.ContainsKey((string)metaInfo.id))
										dic.Remove((string)metaInfo.id);
									dic.Add((string)metaInfo.id, metaInfo);
								}
							}
							else if (r>3)
							{
								break;
							}
						}
					}
				}

			}
			return true;
		}

	}
}
