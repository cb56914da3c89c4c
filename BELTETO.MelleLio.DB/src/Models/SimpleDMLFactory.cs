/*
 * Holds per-table column lists for a simple DML statement, with a static helper that gets or
 * creates a table's entry in a shared dictionary.
 */
using System.Collections.Generic;
using System.Data.Common;
using static BELTETO.MelleLio.DB.AlterTblScript;
using Dapper;
using Newtonsoft.Json;

namespace BELTETO.MelleLio.DB.Models
{
	public class SimpleDMLFactory
	{
		/// <summary>
		/// Returns the existing entry for tblNm or adds a new one, so repeated calls with one name
		/// share a single object; names match by the dictionary's comparer.
		/// </summary>
		public static SimpleDMLFactory ensureDML(Dictionary<string, SimpleDMLFactory> dict_DML, string tblNm)
		{
			if (dict_DML.ContainsKey(tblNm))
			{
				return dict_DML[tblNm];
			}
			SimpleDMLFactory simpleDMLFactory = new SimpleDMLFactory();
			simpleDMLFactory.tblNm = tblNm;
			dict_DML.Add(tblNm, simpleDMLFactory);
			return simpleDMLFactory;
		}

		public string tblNm = string.Empty;
		public List<ColDataTransfer> lstColData_Where = new List<ColDataTransfer>();
		public List<ColDataTransfer> lstColData_Val = new List<ColDataTransfer>();
	}
}
