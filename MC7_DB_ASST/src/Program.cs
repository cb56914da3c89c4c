/*
 * Prints a banner to the console, then starts a new Excel instance, makes it visible and opens
 * MC7_DB_ASST.xlsx from the executable's folder. Main ends right after the open call, so the
 * console program exits while Excel keeps the workbook open.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.IO;

using System.Windows.Forms;

namespace MC7_DB_ASST
{
    class Program
    {
        

        static void Main(string[] args)
        {
            string dataPath = AppDomain.CurrentDomain.BaseDirectory;
            // The workbook is looked up in the application's base directory rather than the
            // current working directory, so starting the program from another folder still finds
            // the file next to the executable.
            string filePath = Path.Combine(dataPath, "MC7_DB_ASST.xlsx");
            Console.WriteLine("***************************************");
            Console.WriteLine("*** mellelio Devlopment Assist (MDA)  ***");
            Console.WriteLine("");

            Console.WriteLine("* Assistを名詞で使うのは主にスポーツなどでの「アシスト」です。\nサッカーのボールなどをチームメイトの得点につながるようにパスすることです。\n\n");

            Console.WriteLine("Copyright ©  2023 Sample Works Co,.ltd");
            Console.WriteLine("https://www.vendor.example/");
            Console.WriteLine("***************************************");
            Console.WriteLine("");

            Console.WriteLine("[Opening MC7_DB_ASST.xlsx ...]");

            Excel.Application app = new Excel.Application();
            app.Visible = true;     //これをしないと、MC7_DB_ASST.xlsxがexcel.exeプロセスとして終了されず、
                                    //コンソールが閉じない
                                    //結果、プロセスが残るようだ。
            app.Workbooks.Open(filePath);
        }


    }

}
