using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;
using Task = System.Threading.Tasks.Task;
using System.Security.Cryptography;
using BELTETO.TALNORIO.AIAPI;
using Newtonsoft.Json;
namespace MC7_DB_ASST
{
    public partial class Ribbon : IRibbonExtensibility
    {
    }
}
