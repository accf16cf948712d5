// Stand-in for Office's command bars (Microsoft.Office.Core): the named menus such as Excel's cell
// context menu ("Cell"), with popups and buttons added to them.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> _bars = new Dictionary<string, CommandBar>();

        /// <summary>
        /// An unknown name gives a new, empty bar here; Office raises an error instead.
        /// </summary>
        public CommandBar this[object Index] => _bars.TryGetValue((string)Index, out var bar) ? bar : _bars[(string)Index] = new CommandBar();
    }

    public class CommandBar
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            // Type is required here, a null one failing the cast; Office adds a button when it is
            // omitted.
            CommandBarControl control = (MsoControlType)Type == MsoControlType.msoControlPopup ? new CommandBarPopup() : new CommandBarButton();
            control.Parent = this;
            _controls.Add(control);
            return control;
        }

        internal void Remove(CommandBarControl control) => _controls.Remove(control);

        public IEnumerator GetEnumerator() => _controls.GetEnumerator();
    }

    public class CommandBarControl
    {
        internal CommandBarControls Parent;

        public string Caption { get; set; }

        public void Delete(object Temporary = null) => Parent.Remove(this);
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;
    }
}
