/*
 * Reads one Excel worksheet into a LogicSpecSheetInfo. The used range becomes a 1-based object
 * matrix. Rows 2 to 4 fill the sheet's identity fields until the first meta row is reached, and
 * that meta row supplies the "o" column list. Every later row is then sorted into blocks and their
 * elements. Blocks and elements are recognized only after the meta row has been seen, and each
 * element row attaches to the most recent block.
 */
using System;

using Excel=Microsoft.Office.Interop.Excel;
using BELTETO.MelleLio.DB.Models;

namespace BELTETO.MelleLio.DB.FileParse
{
	public class LogicXlsxSheet
	{
		public Workspace w{ get; set; }

		public LogicXlsxSheet(Workspace w)
		{
			this.w=w;
			return;
		}

		/// <summary>
		/// Returns null when the used range gives no matrix. Returns an empty sheet object when row
		/// 1 is not marked with "*" in column 1 and "L" in column 4.
		/// </summary>
		public LogicSpecSheetInfo Parse(Excel.Worksheet xlSheet)
		{
			LogicSpecSheetInfo oSheet = new LogicSpecSheetInfo();
			object[,] matrix = ExcelTools.GetMatrix(xlSheet.UsedRange);
			if (matrix==null)
				return null;

			LogicSpecBlkInfo currBlk = null;

			// Running counters shared by all blocks of the sheet. A block whose number is still -1
			// takes the next value when its first element with a real up or down value appears, so
			// the first such block gets 0.
			int currUpNo = -1;
			int currDwnNo = -1;

			if (matrix.GetLength(1) >= 4 && (matrix[1,1] as string)=="*" && (matrix[1,4] as string)=="L")
			{
				LogicSpecEleConfig eleConfig = new LogicSpecEleConfig();
				// if *s row exists, otherwise fnd default already done , defFndFlg==true
				bool defFndFlg = false;
				for(int r=2; r<=matrix.GetLength(0); r++)
				{
					if (!defFndFlg)
					{
						if (LogicSpecSheetInfo.IsMetaRow(matrix, r))//メタ部のparse
						{
							// Stops one column short because each "o" marker reads the cell to its
							// right.
							for(int c=1; c<matrix.GetLength(1); c++)
							{
								if (string.Equals(ExcelTools.ToString(matrix[r,c]), "o", StringComparison.OrdinalIgnoreCase))
								{
									string cellStr = ExcelTools.ToString(matrix[r, c+1]);
									// Keeps the column of the last "o" found plus five; an "o" in
									// column 12 gives 17.
									oSheet.maxColNum = c+5;
									if (!string.IsNullOrEmpty(cellStr))
									{
										oSheet.lstO.Add(cellStr);
										// The target name comes from the row below, so it stays
										// aligned with the lstO entry added just above.
										oSheet.lstTargetName.Add(ExcelTools.ToString(matrix[r+1, c+1]));
									}
								}
							}
							defFndFlg=true;
						}
						else
						{
							// Before the meta row, the fixed header cells sit at columns 8, 10 and
							// 14 of rows 2 to 4.
							if (r==2)
							{
								oSheet.logicID = ExcelTools.ToString(matrix[r,8]);
								oSheet.opeID = ExcelTools.ToString(matrix[r,10]);
								oSheet.opeBody = ExcelTools.ToString(matrix[r,14]);
							}
							if (r==3)
							{
								oSheet.logicCls = ExcelTools.ToString(matrix[r,8]);
							}
							if (r==4)
							{
								oSheet.logicNm = ExcelTools.ToString(matrix[r,8]);
								oSheet.opeNm = ExcelTools.ToString(matrix[r,10]);
							}
						}
					}
					// if defaut element already done
					else
					{
						if (LogicSpecBlkInfo.IsBlkRow(matrix, r))
						{
							currBlk = LogicSpecBlkInfo.Parse(matrix, r);
							// Back-reference that lets the block reach the sheet-level data.
							currBlk.lInfo = oSheet;
							oSheet.lstBlk.Add(currBlk);
						}
						else if (currBlk != null && LogicSpecEleInfo.IsEleRow(eleConfig, matrix, r))
						{
							// Element rows that appear before the first block are dropped, because
							// currBlk is still null.
							LogicSpecEleInfo currEle = LogicSpecEleInfo.Parse(eleConfig, matrix, r);

							// Empty and "-" both mean no link. With block A having up "x" and
							// block B having only "-", A gets upNo 0 and B keeps -1.
							if (currBlk.upNo == -1 && !string.IsNullOrEmpty(currEle.up) && currEle.up != "-")
							{
								currUpNo++;
								currBlk.upNo = currUpNo;
							}
							if (currBlk.downNo == -1 && !string.IsNullOrEmpty(currEle.down) && currEle.down != "-")
							{
								currDwnNo++;
								currBlk.downNo = currDwnNo;
							}

							currBlk.lstEle.Add(currEle);
						}
					}
				}//look for next r
			}
			return oSheet;
		}
	}
}
