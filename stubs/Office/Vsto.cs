// Stand-in for the VSTO runtime (Microsoft.Office.Tools): the add-in base that Excel starts, the
// factory behind Globals.Factory, custom task panes and the ribbon classes. AddInRuntime.Start
// does what the runtime does when Excel loads an add-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        protected AddInBase(Excel.ApplicationFactory factory, ExcelApplication application)
        {
            HostApplication = application;
        }

        internal ExcelApplication HostApplication { get; }

        /// <summary>The ribbons Excel shows for the add-in, once it has started.</summary>
        public RibbonBase[] Ribbons { get; private set; } = new RibbonBase[0];

        public event EventHandler Startup;

        /// <summary>Where the generated code takes the host's objects.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>The ribbons the add-in shows.</summary>
        protected virtual RibbonBase[] CreateRibbonObjects() => new RibbonBase[0];

        /// <summary>The host application, as generated code asks for it.</summary>
        protected T GetHostItem<T>() => (T)(object)HostApplication;

        internal void Run()
        {
            Initialize();
            Ribbons = CreateRibbonObjects();
            foreach (var ribbon in Ribbons) ribbon.RaiseLoad();
            Startup?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What Excel and the VSTO runtime do when they load an add-in.</summary>
    public static class AddInRuntime
    {
        /// <summary>Creates the add-in for the application, loads its ribbons and raises Startup.</summary>
        public static T Start<T>(ExcelApplication application, Func<Excel.ApplicationFactory, ExcelApplication, T> createAddIn) where T : AddInBase
        {
            var addIn = createAddIn(new Excel.ApplicationFactory(), application);
            addIn.Run();
            return addIn;
        }
    }

    public class CustomTaskPane
    {
        public System.Windows.Forms.UserControl Control { get; internal set; }
        public string Title { get; internal set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
    }

    public class CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(System.Windows.Forms.UserControl control, string title)
        {
            var pane = new CustomTaskPane { Control = control, Title = title };
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane) => _panes.Remove(customTaskPane);
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection() => new CustomTaskPaneCollection();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public enum RibbonControlIdType { Custom, Office }
    public enum RibbonControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControl Control { get; internal set; }
    }

    /// <summary>Makes the ribbon controls; each ribbon made with it is kept, for the ribbon collection.</summary>
    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonLabel CreateRibbonLabel() => new RibbonLabel();
    }

    /// <summary>Base of Globals.Ribbons: finds a loaded ribbon by its type.</summary>
    public class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            _factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase => _factory.Ribbons.OfType<T>().FirstOrDefault();
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonControl : RibbonComponent
    {
        public bool Visible { get; set; } = true;
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonLabel : RibbonControl
    {
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public System.Drawing.Image Image { get; set; }
        public string OfficeImageId { get; set; }
        public bool ShowImage { get; set; }

        public event EventHandler<RibbonControlEventArgs> Click;

        /// <summary>What a click on the button in Excel does.</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs { Control = this });
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public event EventHandler<RibbonUIEventArgs> Load;

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        internal void RaiseLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }
}
