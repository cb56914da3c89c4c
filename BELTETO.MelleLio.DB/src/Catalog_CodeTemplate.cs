using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB {
	/// <summary>コードテンプレートの定義</summary>
	/// <remarks>コードテンプレートのフォルダにファイルとして保存しているBeanの定義</remarks>
	public class GCodeTemplate {
		[JsonIgnore]
		public int fileDefSeq;              // JSONへの保存対象ではない
		/// <summary>定義番号</summary>
		public string id;
		/// <summary>タイトル</summary>
		public string title;
		/// <summary>言語</summary>
		public string lang;
		/// <summary>この定義通りだとコード生成可能かが分かるサンプル</summary>
		public string sample;							
		/// <summary>対象</summary>
		public string target;							//例) f{F1} トリガのFramework。
		
		public string key1;							//例) abst 
		/// <summary>オプション指定用の２値目</summary>
		public string key1_val;
		/// <summary>オプション指定用の３値目</summary>
		public string key2;
		/// <summary>オプション指定用の２値目</summary>
		public string key2_val;
		/// <summary>オプション指定用の３値目</summary>
		public string key3;
		/// <summary>オプション指定用の２値目</summary>
		public string key3_val;

		/// <summary>補助的なオプション指定用の値１</summary>
		public string key1b;                  
		/// <summary>補助的なオプション指定用の値２</summary>
		public string key1b_val;
		/// <summary>補助的なオプション指定用の値２</summary>
		public string key2b;
		/// <summary>補助的なオプション指定用の値２</summary>
		public string key2b_val;
		/// <summary>補助的なオプション指定用の値３</summary>
		public string key3b;
		/// <summary>補助的なオプション指定用の値３</summary>
		public string key3b_val;

		/// <summary>プラクティス</summary>
		public string practice;                       // 例)frm_01,frm_02,frm_03 -> frm_01,frm_02,frm_03を実施すると「test_01」のファイルが生成される。
		/// <summary>フォーマットの種類</summary>
		public string spec_format;                    // 指定：md：markdownの除外指定は不要
		/// <summary>依存しているコードテンプレートID</summary>
		public string ref_ids;						// 例) フィールド追加 -> 複数生成の場合、トリガ「f{f1}」は複数回生成させない等。

		/// <summary>依存しているコードテンプレートIDの配列化</summary>
		List<string> _lstRefId;
		/// <summary>カタログのタイトル ex)1.Architecture DB</summary>
		string _catalog;
		/// <summary>セクションのタイトル ex)商談先</summary>
		string _section;
		/// <summary>タイトルにアルファベットがあるか</summary>
		bool _hasExtendCode;
		/// <summary>短いタイトル ex)商談先＠トリガ</summary>
		string _title_abbr;

		/// <summary>検索キーワード</summary>
		[JsonIgnore]
		public string keyword;                        // file Modifyの時点で作られてくる
		
		/// <summary>キーワードのファイル更新時情報</summary>
		[JsonIgnore]
		public string tsStr_keyword;				// file Modifyの時点で作られてくる
		
		/// <summary>コードジェネのタイムスタンプ</summary>
		[JsonIgnore]
		public string tsStr;
		
		/// <summary>コード自動生成コードの生成コード</summary>
		[JsonIgnore]
		public string code;                           // file Modifyの時点で作られてくる
		
		/// <summary>説明書のタイムスタンプ</summary>
		[JsonIgnore]
		public string tsStr_desc;
		
		/// <summary>備考欄のタイムスタンプ</summary>
		[JsonIgnore]
		public string tsStr_rmk;
		
		/// <summary>コード仕様書のタイムスタンプ</summary>
		[JsonIgnore]
		public string tsStr_spec;

		/// <summary>コード仕様（生成コード用）</summary>
		[JsonIgnore]
		public string spec;                           // file Modifyの時点で作られてくる
		
		/// <summary>各実現方式への説明（ファイル編集用）</summary>
		public string desc;                           // markdownで編集（他形式混在可）
		/// <summary>備考（ファイル編集用）</summary>
		public string remark;
		/// <summary>対象MCバージョンFrom</summary>
		public string ver_from;
		/// <summary>対象MCバージョンTo</summary>
		public string ver_to;
		/// <summary>前方互換バージョン：ソートのための情報</summary>
		[JsonIgnore]
		private long _ver_from_num;
		
		/// <summary>対象のいずれかにオブジェクト指定が必要かを返す</summary>
		/// <param name="lstTrgtCodeTmplt">対象のコードテンプレートリスト</param>
		/// <returns>必要な場合はtrue</returns>
		public static bool isObjectRequired(List<GCodeTemplate> lstTrgtCodeTmplt) {
			// GCodeTemplate[sample]==cの場合、フィールド仕様不要
			foreach (GCodeTemplate oGCodeTemplate in lstTrgtCodeTmplt) {
				// This is true as soon as any one template needs an object. An empty list returns
				// false.
				if (isObjectRequired(oGCodeTemplate.key1, oGCodeTemplate.sample)) {
					return true;
				}
			}
			return false;

		}

		/// <summary>オブジェクト指定が必要かを返す</summary>
		/// <param name="key1">オプション指定用の値</param>
		/// <param name="sample">サンプル</param>
		/// <returns>必要な場合はtrue</returns>
		public static bool isObjectRequired(string key1, string sample) {
			// key1 is ignored; only an exact, case-sensitive sample of "c" means no object is
			// needed.
			return !string.Equals(sample,"c");
		}

		/// <summary>依存しているコードテンプレートIDの配列</summary>
		[JsonIgnore]
		public List<string> lstRefId {
			get {
				// The list is built once from ref_ids and cached, so later changes to ref_ids are
				// not seen. Entries are split on commas and trimmed, and blank ones are dropped.
				// For example, "a, ,b" gives [a, b].
				if (_lstRefId==null) {
					_lstRefId = new List<string>();
					if (!string.IsNullOrEmpty(this.ref_ids)) {
						string[] arrRefs = this.ref_ids.Split(new char[] { ',' });
						foreach (string s in arrRefs) {
							string aRefId = s.Trim();
							if (!string.IsNullOrEmpty(aRefId)) {
								_lstRefId.Add(aRefId);
							}
						}
					}
				}
				return _lstRefId;
			}
		}

		/// <summary>短いタイトル ex)商談先:カタログ(商談先)</summary>
		[JsonIgnore]
		public string catalog {
			get {
				if (_catalog == null) {
					// A single call fills all four cached title values. Each getter checks its own
					// field before making that call.
					GCG_Tools.GetTitleAbbr(this, out _catalog, out _section, out _title_abbr, out _hasExtendCode);
				}
				return _catalog;
			}
		}

		/// <summary>短いタイトル ex)商談先:セクション(商談＠トリガ)</summary>
		[JsonIgnore]
		public string section {
			get {
				if (_section == null) {
					GCG_Tools.GetTitleAbbr(this, out _catalog, out _section, out _title_abbr, out _hasExtendCode);
				}
				return _section;
			}
		}

		/// <summary>タイトルにアルファベットがあるか</summary>
		[JsonIgnore]
		public bool hasExtendCode {
			get {
				if (_title_abbr == null) {
					GCG_Tools.GetTitleAbbr(this, out _catalog, out _section, out _title_abbr, out _hasExtendCode);
				}
				return _hasExtendCode;
			}
		}

		/// <summary>短いタイトル ex)商談先＠トリガ</summary>
		[JsonIgnore]
		public string title_abbr {
			get {
				if (_title_abbr == null) {
					GCG_Tools.GetTitleAbbr(this, out _catalog, out _section, out _title_abbr, out _hasExtendCode);
				}
				return _title_abbr;
			}
		}
		/// <summary>最後にファイル更新された情報</summary>
		[JsonIgnore]
		public string last_tsStr {
			get {
				string tsStr_last = this.tsStr;
				// The timestamps are compared as ordinal strings, so they only order correctly if
				// they share a sortable fixed-width format. A null loses against any non-null
				// value.
				if (string.Compare(this.tsStr_spec, tsStr_last) > 0) tsStr_last = this.tsStr_spec;
				if (string.Compare(this.tsStr_rmk, tsStr_last) > 0) tsStr_last = this.tsStr_rmk;
				if (string.Compare(this.tsStr_desc, tsStr_last) > 0) tsStr_last = this.tsStr_desc;
				return tsStr_last;
			}
		}

		/// <summary>対象MCバージョンFromをソート用に数値変換した値</summary>
		[JsonIgnore]
		public long ver_from_num {
			get {
				// 0 means "not computed yet". If GetVerNum returns 0, it is recomputed on every
				// read.
				if (_ver_from_num == 0 && !string.IsNullOrEmpty(ver_from)) {
					_ver_from_num = MCVerTools.GetVerNum(ver_from);
				}
				return _ver_from_num;
			}
		}

		/// <summary>対象MCバージョンToをソート用に数値変換した値</summary>
		[JsonIgnore]
		private long _ver_to_num = long.MaxValue;
		/// <summary>対象MCバージョンToをソート用に数値変換した値</summary>
		[JsonIgnore]
		public long ver_to_num {
			get {
				// long.MaxValue stands for no upper limit. An empty ver_to keeps every version in
				// range.
				if (_ver_to_num == long.MaxValue && !string.IsNullOrEmpty(ver_to)) {
					_ver_to_num = MCVerTools.GetVerNum(ver_to);
				}
				return _ver_to_num;
			}
		}

		/// <summary>sampleの配列明細</summary>
		[JsonIgnore]
		public List<string[]> sample_defs {
			get {
				if (string.IsNullOrEmpty(sample) || string.IsNullOrEmpty(sample.Trim())) {
					return null;
				}
				string strSample = sample.Trim();
				List<string[]> lstLayouts = new List<string[]>();
				// Only samples starting with "s" or "r" are parsed. The text is expected to look
				// like s [[a,b],[c,d]]: the letter and the outer "[" and "]" are removed, it is split on
				// "],[", and the first "[" and last "]" are trimmed off. For example, this gives
				// {a,b} and {c,d}. Malformed text can make Substring throw.
				if (strSample.StartsWith("s", StringComparison.OrdinalIgnoreCase) || strSample.StartsWith("r", StringComparison.OrdinalIgnoreCase)) {
					strSample = strSample.Substring(1);
					strSample = strSample.Trim();
					strSample = strSample.Substring(1, strSample.Length - 2);
					string[] arrSamples = Regex.Split(strSample, "\\]\\s*,\\s*\\[");
					for (int j = 0; j < arrSamples.Length; j++) {
						string s = arrSamples[j].Trim();
						if (j == 0) {
							s = s.Substring(1);
						}
						if (j == arrSamples.Length - 1) {
							s = s.Substring(0, s.Length - 1);
						}
						lstLayouts.Add(s.Split(new char[] { ',' }));
					}
					return lstLayouts;
				}
				return null;
			}
		}

		/// <summary>対象MCバージョンの範囲内かを返す</summary>
		/// <param name="verNum">数値変換したバージョン</param>
		/// <returns>範囲内の場合はtrue</returns>
		public bool CheckVer(long verNum) {
			// Both ends are inclusive.
			if (verNum < this.ver_from_num || verNum > this.ver_to_num) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds referenced templates that are not in eTmplt, taking them from eTmpltAll. Each is
		/// inserted right after the last entry of its catalog's first run, or at the end if that
		/// catalog has no entries. A reference is checked against the result list, so it is
		/// inserted at most once.
		/// </summary>
		public static List<GCodeTemplate> AddRefTemplt(IEnumerable<GCodeTemplate> eTmpltAll, IEnumerable<GCodeTemplate> eTmplt) {
			List<GCodeTemplate> lstRetTmplt = new List<GCodeTemplate>();
			lstRetTmplt.AddRange(eTmplt);
			foreach (GCodeTemplate aGCodeTemplt in eTmplt) {
				foreach (string ref_id in aGCodeTemplt.lstRefId) {
					// 参照がリスト中に存在しないかをチェック
					if (lstRetTmplt.FirstOrDefault(itm => itm.id == ref_id) == null) {
						// 未存在の場合は参照先を探す
						GCodeTemplate refTm = eTmpltAll.FirstOrDefault(itm => itm.id == ref_id);
						if (refTm != null) {
							// 参照先を見つけたら同カタログのものの上に追加
							int i = 0;
							bool f = false;
							for (; i < lstRetTmplt.Count; i++) {
								if (lstRetTmplt[i].catalog == refTm.catalog) f = true;
								if (f && lstRetTmplt[i].catalog != refTm.catalog) break;
							}
							lstRetTmplt.Insert(i, refTm);
						}
					}
				}
			}
			return lstRetTmplt;
		}
	}
	
	/// <summary>コードテンプレート（CG_Table・CG_Logic・CG_Panel・CG_Html 用）</summary>
	/// <remarks>定義は GCodeTemplate と同じ。アプリケーションフォルダ直下のテンプレートを CG_Tools で読む</remarks>
	public class CodeTemplate : GCodeTemplate {
		/// <summary>定義されたテンプレートの区分か（AI検索結果の"AI"は除く）</summary>
		/// <param name="key1">オプション指定用の値</param>
		public static bool isDefTemplt(string key1) {
			return !string.Equals(key1, "AI", StringComparison.OrdinalIgnoreCase);
		}
	}

	public class GCodeTemplateKey {
		public string key1;
		public string key1_val;
		public string key2;
		public string key2_val;
		public string key3;
		public string key3_val;

		/// <summary>
		/// An empty typ copies the main keys. "b" copies only the non-empty auxiliary keys and
		/// returns null if all of them are empty. Any other typ returns an object with every key
		/// null.
		/// </summary>
		public static GCodeTemplateKey getGCodeTemplateKey(GCodeTemplate oGCodeTemplate, string typ) {
			GCodeTemplateKey oRet = new GCodeTemplateKey();
			bool flg = false;
			if (string.IsNullOrEmpty(typ)) {
				oRet.key1 = oGCodeTemplate.key1;
				oRet.key2 = oGCodeTemplate.key2;
				oRet.key3 = oGCodeTemplate.key3;
				oRet.key1_val = oGCodeTemplate.key1_val;
				oRet.key2_val = oGCodeTemplate.key2_val;
				oRet.key3_val = oGCodeTemplate.key3_val;
			}else if (typ == "b") {
				if (!string.IsNullOrEmpty(oGCodeTemplate.key1b)) {
					flg = true;
					oRet.key1 = oGCodeTemplate.key1b;
				}
				if (!string.IsNullOrEmpty(oGCodeTemplate.key2b)) {
					flg = true;
					oRet.key2 = oGCodeTemplate.key2b;
				}
				if (!string.IsNullOrEmpty(oGCodeTemplate.key3b)) {
					flg = true;
					oRet.key3 = oGCodeTemplate.key3b;
				}
				if (!string.IsNullOrEmpty(oGCodeTemplate.key1b_val)) {
					flg = true;
					oRet.key1_val = oGCodeTemplate.key1b_val;
				}
				if (!string.IsNullOrEmpty(oGCodeTemplate.key2b_val)) {
					flg = true;
					oRet.key2_val = oGCodeTemplate.key2b_val;
				}
				if (!string.IsNullOrEmpty(oGCodeTemplate.key3b_val)) {
					flg = true;
					oRet.key3_val = oGCodeTemplate.key3b_val;
				}
				if (!flg) {
					oRet = null;
				}
			}
			return oRet;
		}
	}
}
