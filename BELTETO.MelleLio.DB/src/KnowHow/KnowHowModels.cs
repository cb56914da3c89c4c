/*
 * Data model of the know-how catalog kept in knowhow.json. Indexes form a tree through parent IDs,
 * and each item links to up to two indexes. Reading the file fills the JSON-ignored fields in a
 * fixed order. setIndexesDisplayOrder builds each index's path and dotted sort key, setModelItemEx
 * makes one ModelItemEx per resolved item-index link and may rename item files on disk, and
 * sortModelItemEx orders those entries. The chosen file path is static state shared by the load
 * and save methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB.KnowHow
{
	/// <summary>
	/// Node of the index tree; index_id is filled from the dictionary key after loading rather than
	/// stored in the JSON.
	/// </summary>
	public class ModelIndex
	{
		[JsonIgnore]
		public string index_id;

		public string parent_index_id;//親のIndex番号
		public string title;
		public int display_order;//兄弟関係にあるIndex間での並び順

		[JsonIgnore]
		public ModelIndex parent_modelIndex = null;

		/// <summary>
		/// Root-first list of IDs from the top index down to this one, such as ["E","E-1"].
		/// </summary>
		[JsonIgnore]
		public List<string> index_id_full_lst = null;//全階層のIndex_idのlist
		/// <summary>
		/// Dotted sort key of zero-padded display orders, such as "0010.0010" for E-1 under E.
		/// </summary>
		[JsonIgnore]
		public string display_order_full_str = null;//全階層のデリミタ付きdisplay_order文字列
	}

	/// <summary>
	/// One placement of an item under one of its two indexes.
	/// </summary>
	public class ModelItemEx
	{
		public string FullName;
		public string index_id;
		public int display_order;
		public string display_order_str;
		public ModelItem oItem;
		public int lineCnt;
		public int catalogCnt;
		public ModelIndex oModelIndex;

		/// <summary>
		/// idNum 1 or 2 selects the item's index link; any other value leaves index_id null and no
		/// index attached. setIndexesDisplayOrder must have run first, since the key builds on the
		/// index's full key. An ID absent from indexes throws KeyNotFoundException.
		/// </summary>
		public ModelItemEx(Dictionary<string, ModelIndex> indexes, ModelItem item, int idNum)
		{
			this.oItem = item;
			if (idNum==1)
			{
				index_id = item.index_id1;
				display_order = item.display_order1;
			}
			if (idNum==2)
			{
				index_id = item.index_id2;
				display_order = item.display_order2;
			}
			if (!string.IsNullOrEmpty(index_id))
			{
				oModelIndex = indexes[index_id];
				// Index key "0010.0010" and order 10 give "0010.0010.0010"; four-digit padding
				// keeps string order equal to numeric order up to 9999.
				display_order_str = oModelIndex.display_order_full_str + "." + display_order.ToString("0000");
			}
		}
	}

	/// <summary>
	/// Catalog entry as stored in JSON; index_id2 and display_order2 give an optional second
	/// placement.
	/// </summary>
	public class ModelItem
	{
		public string index_id1 = null;
		public int display_order1 = 0;
		public string index_id2 = null;
		public int display_order2 = 0;
		public List<string> keywords = null;
		public string doc_id = null;
		public string title = null;
		public string filename = null;
		public string folder_path = null;
		public string note = null;
		public string summary = null;
		public string remark = null;
		public string mark = null;
		public string ext = null;
		public bool invalidFlg = false;
		public string mcframe_ver_from = null;
		public string mcframe_ver_to = null;
	}

	public class ModelKeywords
	{
		private string keyword = null;         // KEY
		private ModelItem[] items = null;      // ITEM
	}

	public class ModelKnowHow
	{
		/// <summary>
		/// True when no custom file is set, meaning knowhow.json in the application folder is used.
		/// </summary>
		public static bool IsDefault()
		{
			if (_KnowHowJsonFI==null)
				return true;
			return false;
		}

		[JsonIgnore]
		public FileInfo fi = null;

		public string folder_path;
		public Dictionary<string, ModelIndex> indexes;//Index番号:Indexオブジェクト
		public Dictionary<string, ModelItem> items;//Item番号:Itemオブジェクト

		[JsonIgnore]
		public List<ModelItemEx> itmExLst = null;

		/// <summary>
		/// Null stands for the default path.
		/// </summary>
		private static FileInfo _KnowHowJsonFI = null;

		/// <summary>
		///		knowhow.jsonのパスを取得
		/// </summary>
		public static FileInfo GetKnowHowJsonFI()
		{
			// Without a custom file, the default is knowhow.json in the application's base folder.
			if (_KnowHowJsonFI==null)
			{
				return new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "knowhow.json"));
			}
			return _KnowHowJsonFI;
		}

		/// <summary>
		///		管理のknowhow.jsonファイルを指定する
		/// </summary>
		/// <param name="fileNm">パス（相対/絶対）付きのファイル名</param>
		public static void SetKnowHowJsonFile(string fileNm)
		{
			// An empty name, or one that resolves to the default file (compared
			// case-insensitively), resets to the default.
			FileInfo fi_JsonDefault = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "knowhow.json"));
			if (string.IsNullOrEmpty(fileNm))
			{
				_KnowHowJsonFI = null;
			}
			else
			{
				Uri baseUri = new Uri(AppDomain.CurrentDomain.BaseDirectory);
				// Combining with the base URI resolves a relative name against the application
				// folder, while an absolute name is used as is.
				Uri uri = new Uri(baseUri, fileNm);
				if (uri.IsAbsoluteUri)
				{
					_KnowHowJsonFI = new FileInfo(uri.LocalPath);
				}
				else
				{
					_KnowHowJsonFI = new FileInfo(uri.AbsolutePath);
				}
				if (fi_JsonDefault.FullName.ToLower()==_KnowHowJsonFI.FullName.ToLower())
				{
					_KnowHowJsonFI = null;
				}
			}
		}

		/// <summary>
		/// Writes a two-index, one-item example to the current knowhow.json path, replacing any
		/// existing file.
		/// </summary>
		public static void SaveToSampleJSON()
		{
			ModelKnowHow modelKnowHow = new ModelKnowHow();
			modelKnowHow.indexes=new Dictionary<string, ModelIndex>();
			modelKnowHow.items=new Dictionary<string, ModelItem>();
			modelKnowHow.folder_path=@"\KnowHow\";

			ModelIndex modelIndex = null;
			modelIndex = new ModelIndex();
			modelKnowHow.indexes.Add("E", modelIndex);
			modelIndex.parent_index_id=null;
			modelIndex.title="環境設定";
			modelIndex.display_order=10;

			modelIndex = new ModelIndex();
			modelKnowHow.indexes.Add("E-1", modelIndex);
			modelIndex.parent_index_id="E";
			modelIndex.title="作業報告";
			modelIndex.display_order=10;

			ModelItem modelItem = null;
			modelItem = new ModelItem();
			modelKnowHow.items.Add("E-0001", modelItem);
			modelItem.index_id1="E-1";
			modelItem.display_order1=10;
			modelItem.keywords=new List<string>
			{
				"サーバーアドレス",
				"パース"
			};
			modelItem.doc_id="doc_id";
			modelItem.title="title";
			modelItem.filename="filename";
			modelItem.folder_path="folder_path";
			modelItem.summary="summary";
			modelItem.remark="remark";
			modelItem.mark="mark";
			modelItem.mcframe_ver_from="mcframe_ver_from";
			modelItem.mcframe_ver_to="mcframe_ver_to";
			ModelKnowHow.SaveToJSON(modelKnowHow);
		}

		public static void SaveToJSON(ModelKnowHow oModelKnowHow)
		{
			// Writes indented UTF-8 without a byte-order mark, leaves out null fields, and
			// overwrites the file at the current path.
			JsonSerializer jser = JsonSerializer.Create(new JsonSerializerSettings{ Formatting=Formatting.Indented, NullValueHandling=NullValueHandling.Ignore});
			StreamWriter writer=new StreamWriter(ModelKnowHow.GetKnowHowJsonFI().FullName, false, new System.Text.UTF8Encoding(false));
			jser.Serialize(writer, oModelKnowHow);
			writer.Close();
		}

		public static ModelKnowHow ReadModelKnowHowFromJSON()
		{
			// Returns null when the file is absent. Index keys are built before placements, which
			// read them, and placements before sorting, which reads their keys.
			FileInfo fi = ModelKnowHow.GetKnowHowJsonFI();
			if (fi.Exists)
			{
				using (StreamReader reader=new StreamReader(fi.FullName, System.Text.Encoding.UTF8))
				{
					ModelKnowHow rtnKnwHw = (ModelKnowHow)new JsonSerializer().Deserialize(reader, typeof(ModelKnowHow));
					rtnKnwHw.fi = fi;
					rtnKnwHw.setIndexesDisplayOrder();
					rtnKnwHw.setModelItemEx();
					rtnKnwHw.sortModelItemEx();
					return rtnKnwHw;
				}
			}
			return null;
		}

		public void setIndexesDisplayOrder()
		{
			// Counts indexes whose key still depends on a parent; passes repeat until one finds
			// none left.
			int tbd_flg = 0;

			// 初回：全体Keyをセットする&&親がないものはそのまま
			foreach (KeyValuePair<string, ModelIndex> idx_kv in this.indexes)
			{
				idx_kv.Value.index_id = idx_kv.Key;
				idx_kv.Value.index_id_full_lst = new List<string>();
				idx_kv.Value.index_id_full_lst.Add(idx_kv.Value.index_id);
				if (string.IsNullOrEmpty(idx_kv.Value.parent_index_id))
				{
					idx_kv.Value.display_order_full_str = idx_kv.Value.display_order.ToString("0000");
				}
				else
				{
					// A parent ID missing from indexes throws here.
					idx_kv.Value.parent_modelIndex = this.indexes[idx_kv.Value.parent_index_id];
					tbd_flg++;
				}
			}
			// 親のdisプレイオーダーがないものを未処理とする。
			while (tbd_flg > 0)
			{
				tbd_flg = 0;
				foreach (ModelIndex idx in this.indexes.Values)
				{
					if (string.IsNullOrEmpty(idx.display_order_full_str))
					{
						if (string.IsNullOrEmpty(idx.parent_modelIndex.display_order_full_str))
						{
							tbd_flg++;
						}
						else
						{
							// Prefixing the parent's full list keeps the IDs in root-first order.
							idx.index_id_full_lst.InsertRange(0, idx.parent_modelIndex.index_id_full_lst);
							idx.display_order_full_str = idx.parent_modelIndex.display_order_full_str + "." + idx.display_order.ToString("0000");
						}
					}
				}//次のIdx（idx）
			}//未処理INDEXがある
		}

		public void setModelItemEx()
		{
			// Items with no resolved index are not listed, but they still get the doc_id default
			// and file renaming below.
			itmExLst = new List<ModelItemEx>();
			foreach (KeyValuePair<string, ModelItem> oModelItemKV in items)
			{
				#region INDEX1
				ModelItem oModelItem = oModelItemKV.Value;
				ModelItemEx oModelItemEx1 = new ModelItemEx(indexes, oModelItem, 1);
				if (oModelItemEx1.oModelIndex!=null)
				{
					itmExLst.Add(oModelItemEx1);
				}
				if (string.IsNullOrEmpty(oModelItemEx1.oItem.doc_id))
				{
					// A missing doc_id falls back to the item's dictionary key.
					oModelItemEx1.oItem.doc_id = oModelItemKV.Key;
				}
				if (!string.IsNullOrEmpty(oModelItem.filename) && !oModelItem.filename.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				{
					// The folder comes from StringTools.Coalesce over the item folder, the catalog
					// folder and the JSON file's folder. Filenames starting with "http" get no
					// path.
					oModelItemEx1.FullName = Path.Combine(StringTools.Coalesce(new string[] { oModelItem.folder_path, this.folder_path, this.fi.Directory.FullName }), oModelItem.filename);
					FileInfo fi = new FileInfo(oModelItemEx1.FullName);
					// A file name without the doc_id prefix gets it, so "a.pdf" with doc_id
					// "E-0001" becomes "E-0001_a.pdf". The file is moved only if it exists, but
					// the stored name changes either way.
					if (!string.IsNullOrEmpty(oModelItemEx1.oItem.doc_id) && !oModelItem.filename.StartsWith(oModelItemEx1.oItem.doc_id, StringComparison.OrdinalIgnoreCase))
					{
						oModelItem.filename = oModelItemEx1.oItem.doc_id + "_" + oModelItem.filename;
						oModelItemEx1.FullName = Path.Combine(StringTools.Coalesce(new string[] { oModelItem.folder_path, this.folder_path, this.fi.Directory.FullName }), oModelItem.filename);
						if (fi.Exists)
						{
							File.Move(fi.FullName, oModelItemEx1.FullName);
						}
					}
				}
				#endregion
				#region INDEX2
				ModelItemEx oModelItemEx2 = new ModelItemEx(indexes, oModelItem, 2);
				if (oModelItemEx2.oModelIndex!=null)
				{
					itmExLst.Add(oModelItemEx2);
				}
				if (string.IsNullOrEmpty(oModelItemEx2.oItem.doc_id))
				{
					oModelItemEx2.oItem.doc_id = oModelItemKV.Key;
				}
				if (!string.IsNullOrEmpty(oModelItem.filename) && !oModelItem.filename.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				{
					oModelItemEx2.FullName = Path.Combine(StringTools.Coalesce(new string[] { oModelItem.folder_path, this.folder_path, this.fi.Directory.FullName }), oModelItem.filename);
					FileInfo fi = new FileInfo(oModelItemEx2.FullName);
					if (!string.IsNullOrEmpty(oModelItemEx2.oItem.doc_id) && !oModelItem.filename.StartsWith(oModelItemEx2.oItem.doc_id, StringComparison.OrdinalIgnoreCase))
					{
						// Unlike the first pass, the name changes here only when the file exists.
						if (fi.Exists)
						{
							oModelItem.filename = oModelItemEx2.oItem.doc_id + "_" + oModelItem.filename;
							oModelItemEx2.FullName = Path.Combine(StringTools.Coalesce(new string[] { oModelItem.folder_path, this.folder_path, this.fi.Directory.FullName }), oModelItem.filename);
							File.Move(fi.FullName, oModelItemEx2.FullName);
						}
					}
				}
				#endregion
			}
		}

		public void sortModelItemEx()
		{
			// OrderBy is stable, so entries with equal keys keep their insertion order; string
			// order works because every key segment has four digits.
			this.itmExLst = System.Linq.Enumerable.OrderBy(this.itmExLst, (a) => { return a.display_order_str; }).ToList();
		}

	}
}
