/*
 * Maps each kind of generated database object to a directory name. The field initialisers give one
 * set of names, and the constructor replaces most of them for a single version string.
 */
namespace BELTETO.MelleLio.DB
{
	public class MCDBDir
	{
		//oracle通常table
		public string TABLE = "OBJECT";

		//oracle通常一時table
		public string TEMP_TABLE = "OBJECT";

		//Rテーブル
		public string R_TABLE = "HST_TAB";

		//Coビュー
		public string CO_VIEW = "OBJECT";

		//置き換え用ビュー
		public string REPLACE_VIEW = "other";

		//R用トリガー
		public string R_TRIGGER = "HST_TR";

		//U用トリガー
		public string U_TRIGGER = "U_TR";

		//K用トリガー
		public string K_TRIGGER = "CO_VT";

		//L用トリガー
		public string L_TRIGGER = "OBJECT";

		//コメント
		public string COMMENT = "COMMENT";

		//PLSQL
		public string PLSQL = "PLSQL";

		//check制約作成sql出力先
		public string CHECK = "CHECK";


		/// <summary>
		/// Only an exact match with MCVerTools.MC702 switches to the CREATE_* names. CHECK stays
		/// "CHECK" in both cases, and PLSQL becomes an empty string.
		/// </summary>
		public MCDBDir(string MCVer)
		{
			if (MCVer == MCVerTools.MC702)
			{
				this.TABLE = @"CREATE_TABLE";
				this.TEMP_TABLE = @"CREATE_TEMPORARY_TABLE";
				this.R_TABLE = @"CREATE_R_TABLE";
				this.CO_VIEW = @"CREATE_CO_VIEW";
				this.REPLACE_VIEW = @"CREATE_OR_REPLACE_VIEW";
				this.R_TRIGGER = @"CREATE_R_TRIGGER";
				this.U_TRIGGER = @"CREATE_U_TRIGGER";
				this.K_TRIGGER = @"CREATE_K_TRIGGER";
				this.L_TRIGGER = @"CREATE_L_TRIGGER";
				this.PLSQL = @"";
				this.COMMENT = @"MAKE_COMMENT";
			}

		}
	}
}
