// Office Core (Microsoft.Office.Core) のコマンド バーと図形種別の代替。
// Excel の Application.CommandBars と Shape.Type がこれらの型を返すため、Excel の代替と同じアセンブリに置く
// (リボンと VSTO の代替 stubs/Office はこのアセンブリを参照する)。
// コマンド バーはメモリ上のもので、画面には何も出さない。ボタンの Click は Excel 本体が起こす。
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType
    {
        msoControlButton = 1,
    }

    public enum MsoShapeType
    {
        msoComment = 4,
        msoTextBox = 17,
    }

    /// <summary>名前で引くコマンド バーの集まり。初めて引いた名前のバーはその場で作る。</summary>
    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

        public CommandBar this[object Index]
        {
            get
            {
                // An unknown name makes a new empty bar here; Office raises an error instead.
                string nm = Index.ToString();
                if (!bars.TryGetValue(nm, out CommandBar bar))
                {
                    bar = new CommandBar();
                    bars.Add(nm, bar);
                }
                return bar;
            }
        }
    }

    public class CommandBar
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        /// <summary>ボタンを末尾に足す。</summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Type is ignored, so every control is a button, unlike Office, which adds the
            // requested control type.
            CommandBarControl ctrl = new CommandBarButton();
            controls.Add(ctrl);
            return ctrl;
        }

        public IEnumerator GetEnumerator() { return controls.GetEnumerator(); }
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; } = true;
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;
    }
}
