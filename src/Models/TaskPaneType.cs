namespace Torrora.Platform.Models
{
    /// <summary>
    /// The task panes the ribbon opens, one for each pane button.
    /// </summary>
    internal enum TaskPaneType
    {
        Login,
        GeneralData,
        Tags,
        Linkbase,
        Extensions,
        FactProperties
    }
}
