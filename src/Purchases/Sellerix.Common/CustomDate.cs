using System;

namespace Sellerix.Common
{
    /// <summary>
    /// Dates stored as whole seconds since the reference date, 2001-01-01 00:00:00 UTC.
    /// </summary>
    public static class CustomDate
    {
        private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int Now => SecondsSinceReferenceDate(DateTime.UtcNow);

        public static int SecondsSinceReferenceDate(DateTime date)
        {
            return (int)(date.ToUniversalTime() - ReferenceDate).TotalSeconds;
        }
    }
}
