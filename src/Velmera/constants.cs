/*
 * Keeps the fixed message texts as public const strings in one static class, so every place that
 * sets gcErrormessage or writes a log entry uses the same wording. Because they are const, the C#
 * compiler copies each value into the code that uses it, so an assembly built against an older
 * copy keeps the old text until it is rebuilt.
 */
namespace Velmera
{
    /// <summary>
    /// Messages the report jobs put into gcErrormessage, and the log type they write with.
    /// </summary>
    public static class constants
    {
        public const string connection = "Connection to the database is not open.";
        public const string os64notsupported = "A 32-bit process is not supported on a 64-bit operating system.";
        public const string settlementfilternullorempty = "Settlement filter is null or empty.";
        public const string nodelfilternullorempty = "No-delivery filter is null or empty.";
        public const string physicalfilternullorempty = "Physical filter is null or empty.";
        public const string dematfilternullorempty = "Demat filter is null or empty.";
        public const string financialyearnot = "Financial year not found for the firm.";
        public const string loginnotpresent = "Login entry not present for the firm and financial year.";
        public const string noprobableshortages = "No probable shortages found.";
        /// <summary>
        /// Unlike the entries above, this is a short label rather than a full sentence, and it has
        /// no trailing period.
        /// </summary>
        public const string logtypefinancialyear = "Financial year";
    }
}
