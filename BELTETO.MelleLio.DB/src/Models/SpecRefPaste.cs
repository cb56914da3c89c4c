/*
 * Search and paste settings for spec references, read and written as JSON. The computed properties
 * split the element-name condition into a block name and an element name. A static helper supplies
 * the SpecRef work folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTETO.MelleLio.DB.Models
{
	public class SpecRefPaste
	{
		public  string srchModuleID
		{
			get;
			set;
		}
		public  string	srchEleNm
		{
			get;
			set;						// 条件：要素名
		}
		public  string	srchElePos
		{
			get;
			set;						// 条件：位置名
		}
		public  string	revCmmt
		{
			get;
			set;
		}
		public  string	revCmmtOpt
		{
			get;
			set;
		}
		public  string	srchCmmt
		{
			get;
			set;
		}
		public List<EleRefDef>	lstEleRefDef
		{
			get;
			set;
		}

		/// <summary>
		/// Returns "L" or "R" when srchEleNm is that letter or starts with it followed by a dot, so
		/// "L.amount" gives "L"; otherwise null. srchEleNm must not be null.
		/// </summary>
		[JsonIgnore]
		public string getBlkNm
		{
			get {
				if (srchEleNm=="L"||srchEleNm.StartsWith("L."))
					return "L";
				if (srchEleNm=="R"||srchEleNm.StartsWith("R."))
					return "R";
				return null;
			}
		}
		/// <summary>
		/// A bare "L" or "R" means the whole block, so there is no element name; "L.amount" is
		/// returned unchanged.
		/// </summary>
		[JsonIgnore]
		public string getEleNm
		{
			get {
				if (srchEleNm=="L")
					return null;
				if (srchEleNm=="R")
					return null;
				return srchEleNm;
			}
		}

		/// <summary>
		/// False only when the position starts with "H"; an empty or null position gives true.
		/// </summary>
		[JsonIgnore]
		public bool getDescFlg
		{
			get {
				if (!string.IsNullOrEmpty(srchElePos) && srchElePos.StartsWith("H"))
					return false;
				return true;
			}
		}

		[JsonIgnore]
		public string fileFullName;

		public class EleRefDef
		{
			public string refEleNm;
			public string eleNm;
			public string eleNmJp;
			public string meta;
			public string target;
			public string parameters;
			public string remark;
			[JsonIgnore]
			public bool isEmpty {
				get {
					if (string.IsNullOrEmpty(refEleNm)
					&& string.IsNullOrEmpty(eleNm)
					&& string.IsNullOrEmpty(eleNmJp)
					&& string.IsNullOrEmpty(meta)
					&& string.IsNullOrEmpty(target)
					&& string.IsNullOrEmpty(parameters)
					&& string.IsNullOrEmpty(remark)
					) {
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Creates the SpecRef folder under the application folder when it does not exist yet.
		/// </summary>
		public static DirectoryInfo GetWorkFolderInfo_SPECREF()
		{
			// SPECREF作業フォルダのパスを取得
			DirectoryInfo di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpecRef"));
			if (!di.Exists)
			{
				di.Create();
			}
			return di;
		}
	}
}
