// Stand-in for DevExpress.Data and DevExpress.Data.Filtering (DevExpress WinForms suite): sort
// order and search enums.
namespace DevExpress.Data
{
    public enum ColumnSortOrder { None = 0, Ascending = 1, Descending = 2 }
}

namespace DevExpress.Data.Filtering
{
    public enum FindPanelParserKind { Default, And, Or, Exact, Custom }

    public enum FilterCondition { Default, Contains, StartsWith, Like, Equals }
}
