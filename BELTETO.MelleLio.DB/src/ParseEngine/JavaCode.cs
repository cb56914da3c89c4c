/*
 * Pulls a method name out of a single line shaped like a Java method header, returning null when
 * the line does not fit the pattern.
 */
using System.Text.RegularExpressions;

namespace BELTETO.MelleLio.DB.ParseEngine
{
    class JavaCode
    {
        /// <summary>
        /// Accepts any run of modifiers, then a one-word return type, the name and a parameter list
        /// that ends the line. public static String getName(int id) gives getName, but a trailing {
        /// fails because ) must come last.
        /// </summary>
        private const string P_METHOD = @"^\s*(public|private|protected|static|final|\s)*\s*\w+\s+(?<methodNm>\w+)\s*\(.*\)$";

        public Workspace w { get; set; }

        Regex RX_METHOD = new Regex(P_METHOD);

        public static string[] RX_PARAMS = { "methodNm" };

        public JavaCode(Workspace w)
        {
            this.w = w;
        }

        public string Parse(string s)
        {
            var Mrpr = RX_METHOD.Match(s);
            if (Mrpr.Success)
            {
                GroupCollection oMrpCollection = Mrpr.Groups;
                return oMrpCollection["methodNm"].Value;
            }

            return null;
        }
    }
}
