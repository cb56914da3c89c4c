/*
 * Holds process-wide static references to the workbook's worksheet host objects, the workbook
 * object, the tools factory and the ribbon collection, so any code in the namespace can reach them
 * through Globals. Each of these except Ribbons is filled through a write-once setter: the first
 * assignment is kept, and any later assignment throws NotSupportedException while the field is
 * non-null. Ribbons is built lazily from the stored factory, so Factory has to be assigned before
 * Ribbons is first read.
 */
namespace MC7_DB_ASST {
    using System;
    using Excel = Microsoft.Office.Interop.Excel;
    using Office = Microsoft.Office.Core;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed partial class Globals
    {
        /// <summary>
        /// Backing fields for the sheet properties below. They start null and stay null until the
        /// matching setter runs, so a caller reading a sheet before setup gets null.
        /// </summary>
        private static MC7_DB_ASST.Sheet1 _Sheet1;
        
        private static MC7_DB_ASST.Sheet10 _Sheet10;
        
        private static MC7_DB_ASST.Sheet11 _Sheet11;
        
        private static MC7_DB_ASST.Sheet12 _Sheet12;
        
        private static MC7_DB_ASST.Sheet13 _Sheet13;

        private static MC7_DB_ASST.Sheet2 _Sheet2;
        
        private static MC7_DB_ASST.Sheet3 _Sheet3;
        
        private static MC7_DB_ASST.Sheet4 _Sheet4;
        
        private static MC7_DB_ASST.Sheet5 _Sheet5;
        
        private static MC7_DB_ASST.Sheet6 _Sheet6;
        
        private static MC7_DB_ASST.Sheet7 _Sheet7;
        
        private static MC7_DB_ASST.Sheet8 _Sheet8;
        
        private static MC7_DB_ASST.Sheet9 _Sheet9;
        
        /// <summary>
        /// Stored factory. Ribbons reads it to obtain a ribbon factory when it builds the
        /// collection.
        /// </summary>
        private static Microsoft.Office.Tools.Excel.Factory _factory;
        
        /// <summary>
        /// Cache for Ribbons. It is created on the first read and reused after that.
        /// </summary>
        private static ThisRibbonCollection _ThisRibbonCollection;
        
        /// <summary>
        /// Write-once: the setter stores the value only while _Sheet1 is null. For example,
        /// assigning sheet A and then sheet B leaves A stored, and the second assignment throws.
        /// Assigning null first leaves the field null, so a later non-null assignment still
        /// succeeds.
        /// </summary>
        internal static MC7_DB_ASST.Sheet1 Sheet1 {
            get {
                return _Sheet1;
            }
            set {
                if ((_Sheet1 == null)) {
                    _Sheet1 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        /// <summary>
        /// Same write-once rule as Sheet1. This property and each sheet property below differ only
        /// in their backing field and type.
        /// </summary>
        internal static MC7_DB_ASST.Sheet10 Sheet10 {
            get {
                return _Sheet10;
            }
            set {
                if ((_Sheet10 == null)) {
                    _Sheet10 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet11 Sheet11 {
            get {
                return _Sheet11;
            }
            set {
                if ((_Sheet11 == null)) {
                    _Sheet11 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet12 Sheet12 {
            get {
                return _Sheet12;
            }
            set {
                if ((_Sheet12 == null)) {
                    _Sheet12 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet13 Sheet13 {
            get {
                return _Sheet13;
            }
            set {
                if ((_Sheet13 == null)) {
                    _Sheet13 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static MC7_DB_ASST.Sheet2 Sheet2 {
            get {
                return _Sheet2;
            }
            set {
                if ((_Sheet2 == null)) {
                    _Sheet2 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet3 Sheet3 {
            get {
                return _Sheet3;
            }
            set {
                if ((_Sheet3 == null)) {
                    _Sheet3 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet4 Sheet4 {
            get {
                return _Sheet4;
            }
            set {
                if ((_Sheet4 == null)) {
                    _Sheet4 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet5 Sheet5 {
            get {
                return _Sheet5;
            }
            set {
                if ((_Sheet5 == null)) {
                    _Sheet5 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet6 Sheet6 {
            get {
                return _Sheet6;
            }
            set {
                if ((_Sheet6 == null)) {
                    _Sheet6 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet7 Sheet7 {
            get {
                return _Sheet7;
            }
            set {
                if ((_Sheet7 == null)) {
                    _Sheet7 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet8 Sheet8 {
            get {
                return _Sheet8;
            }
            set {
                if ((_Sheet8 == null)) {
                    _Sheet8 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static MC7_DB_ASST.Sheet9 Sheet9 {
            get {
                return _Sheet9;
            }
            set {
                if ((_Sheet9 == null)) {
                    _Sheet9 = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        /// <summary>
        /// The private constructor keeps Globals from being instantiated, so all access goes
        /// through the static members.
        /// </summary>
        private Globals ()
        {
        }
        
        /// <summary>
        /// Follows the same write-once rule as the sheet properties, with _ThisWorkbook as the
        /// stored slot.
        /// </summary>
        internal static ThisWorkbook ThisWorkbook
        {
            get { return _ThisWorkbook; } 
            set
            {
                if (_ThisWorkbook == null)
                _ThisWorkbook = value;
                else
                throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Write-once like the others. Once it is set it can't be replaced, so the ribbon
        /// collection built from it always rests on the first factory assigned.
        /// </summary>
        internal static Microsoft.Office.Tools.Excel.Factory Factory
        {
            get { return _factory; } 
            set
            {
                if (_factory == null)
                _factory = value;
                else
                throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Has no setter. The collection is created on the first read, and the same instance is
        /// returned on every read after that.
        /// </summary>
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                // If _factory is still null here, calling GetRibbonFactory on it throws
                // NullReferenceException. The cache then stays empty, so a later read tries again.
                if (_ThisRibbonCollection == null)
                _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());

                // Returns the cached instance, so every caller shares one ribbon collection.
                return _ThisRibbonCollection;
            }
        }
    }
}
