/*
 * Fixed texts of the pages.
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.Properties;

public static class Resources
{
    public static string GrdSeriesHeaderBreadcrumb_Tbl_Last_to_ => "» ";
}
