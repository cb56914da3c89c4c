/*
 * Defines the data for an XLS report and for the leaf cells of an XLS definition sheet.
 * GCG_Xls_Rpt_Def holds report attributes and builds a caption from formType and title.
 * GCG_Xls_Leaf_Def stores column letters and a start line, turns the letters into column indices
 * through ExcelTools, and computes the sheet row and column of the nth repeated item from
 * lineStep, colStep and a dock's lineFrom. Derived index properties are marked JsonIgnore, so only
 * the raw letters and numbers are serialized.
 */
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB{
///<summary>XLSレポートの定義</summary>
	public class GCG_Xls_Rpt_Def{
		
		string _formType;
		public string formType {get{return _formType;}set{_formType=value;}}
		string _reportNm;
		public string reportNm {get{return _reportNm;}set{_reportNm=value;}}
		string _templateNm;
		public string templateNm {get{return _templateNm;}set{_templateNm=value;}}
		string _isValid;
		public string isValid {get{return _isValid;}set{_isValid=value;}}
		string _language;
		public string language {get{return _language;}set{_language=value;}}
		string _title;
		public string title {get{return _title;}set{_title=value;}}

		/// <summary>
		/// If formType is null or empty, the caption is empty even when a title exists; otherwise
		/// formType "A" with title "X" gives "[A]X".
		/// </summary>
		public string caption{
			get{
				if (string.IsNullOrEmpty(formType)) {
					return string.Empty;
				}else {
					return "[" + formType + "]" + title;
				}
			}
		}
	}

	/// <summary>XLSレイアウト定義：XLS定義書のレイアウト定義のうち末端を定義する</summary>
	/// <remarks>XLS定義書のレイアウト定義のうち末端を定義する。
	/// コードジェネレータを作成する参考情報。このままではコード修正に直接使えない。</remarks>
	public class GCG_Xls_Leaf_Def {
		/// <summary>●マークのある列</summary>
		public string markCol=null;
		/// <summary>フォーム名ラベルのある列</summary>
		public string dockNameCol=null;
		/// <summary>フォーム名ラベル</summary>
		public string dockName=null;
		/// <summary>セクション名ラベルのある列</summary>
		public string sectionNameCol=null;
		/// <summary>通し条件：テーブルはフォーム名ラベルと同じ列になっている場合もある</summary>
		public string tagPass;
		/// <summary>項目ラベル</summary>
		public string itemName=null;
		/// <summary>必須ラベル：空ならReadOnlyを意味する</summary>
		public string required=null;
		/// <summary>必須ラベルの直前のラベルのセル</summary>
		public string anchor=null;
		/// <summary>セルの列</summary>
		public string cellCol=null;
		/// <summary>セルの行</summary>
		public int cellLine=-1;
		/// <summary>セルの列方向増分</summary>
		public int? colStep=null;
		/// <summary>セルの行方向増分</summary>
		public int? lineStep=null;
		/// <summary>繰り返しブロックの行数</summary>
		public int? blockLines=null;
		
		/// <summary>マークのある列のインデックス：XLSの列番号</summary>
		[JsonIgnore]
		public int markColIndex {
			get {return ExcelTools.ToAlphabetIndex(markCol);}
		}
		/// <summary>フォーム名ラベル列インデックス：XLSの列番号</summary>
		[JsonIgnore]
		public int dockNameColIndex {
			get {return ExcelTools.ToAlphabetIndex(dockNameCol);}
		}
		/// <summary>セクション名ラベルのインデックス：XLSの列番号</summary>
		[JsonIgnore]
		public int sectionNameColIndex {
			get {return ExcelTools.ToAlphabetIndex(sectionNameCol);}
		}
		/// <summary>セルの列インデックス：XLSの列番号</summary>
		[JsonIgnore]
		public int cellColIndex {
			get {return ExcelTools.ToAlphabetIndex(cellCol);}
		}
		/// <summary>配列エリアであるか</summary>
		[JsonIgnore]
		public bool isList {
			// Comparisons on a nullable int are false when it is null, so the area counts as a
			// list only when a step is set and positive; a zero or negative step means a single
			// cell.
			get {
				if (lineStep>0) {
					return true;
				}
				if (colStep>0) {
					return true;
				}
				return false;
			}
		}

		/// <summary>セルの行を取得する</summary>
		/// <param name="oDock">Dock（フォーム）の位置情報</param>
		/// <param name="count">何番目の項目か：0から</param>
		/// <param name="offsetLine">単純なオフセット行</param>
		/// <remarks>配列エリアならば以下の列に相当する
		/// ・Lineの場合は対応するcountのLine
		/// ・Columnの場合は起点となるLineそのもの</remarks>
		public int getCellLine(GCG_Dock oDock,int count,int offsetLine=0) {
			// Uses the cellLine field as the start row; the overload below lets callers pass
			// another start.
			return getCellLine(oDock,cellLine,count,offsetLine);
		}
		/// <summary>セルの行を取得する</summary>
		/// <param name="oDock">Dock（フォーム）の位置情報</param>
		/// <param name="cellLine">起点となるcellLineを指定</param>
		/// <param name="count">何番目の項目か：0から</param>
		/// <param name="offsetLine">単純なオフセット行</param>
		/// <remarks>配列エリアならば以下の列に相当する
		/// ・Lineの場合は対応するcountのLine
		/// ・Columnの場合は起点となるLineそのもの</remarks>
		public int getCellLine(GCG_Dock oDock,int cellLine,int count,int offsetLine=0) {
			// cellLine is relative to the dock, so adding oDock.lineFrom - 1 gives the sheet row.
			// For example, cellLine 3, lineStep 2, count 1, offsetLine 0 and lineFrom 10 give
			// 3+2+0+9 = 14. Without a positive lineStep, count is ignored and every item gets the
			// start row, as in column-wise lists.
			if (lineStep > 0) {
				return cellLine + lineStep.Value * count + offsetLine + oDock.lineFrom - 1;
			}
			return cellLine + offsetLine + oDock.lineFrom - 1;
		}

		/// <summary>セルの列位置を返す</summary>
		/// <param name="count">何番目の項目か：0から</param>
		/// <param name="offsetCol">単純なオフセット列</param>
		/// <remarks>配列エリアであればcountだけオフセットした列位置を返す</remarks>
		public int getCellColIndex(int count,int offsetCol=0) {
			return getCellColIndex(cellColIndex,count,offsetCol);
		}
		/// <summary>セルの列位置を返す</summary>
		/// <param name="cellColIndex">起点となるcolIndexを指定</param>
		/// <param name="count">何番目の項目か：0から</param>
		/// <param name="offsetCol">単純なオフセット列</param>
		/// <remarks>配列エリアであればcountだけオフセットした列位置を返す</remarks>
		public int getCellColIndex(int cellColIndex,int count,int offsetCol=0) {
			// Unlike rows, columns get no dock adjustment. For example, cellColIndex 2, colStep 3,
			// count 2 and offsetCol 1 give 2+6+1 = 9; without a positive colStep the result is
			// cellColIndex + offsetCol.
			if (colStep > 0) {
				return cellColIndex + colStep.Value * count + offsetCol;
			}
			return cellColIndex + offsetCol;
		}
	}
}
