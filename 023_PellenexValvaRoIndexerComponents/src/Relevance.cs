using System;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Implements methods used to quantify the relevance of a point in time to another.
    /// </summary>
    public static class Relevance
    {
        #region Methods

        /// <summary>
        /// Returns a value representing the relevance of a time.
        /// </summary>
        /// <param name="point">The point in time of interest (must be UTC).</param>
        /// <param name="check">The point in time to check against (must be UTC).</param>
        /// <param name="weight">The weight coefficient.</param>
        /// <returns>A value describing the proportional likelihood of time equivalence.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="point"/>'s <see cref="DateTime.Kind"/> is not <see cref="DateTimeKind.Utc"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="check"/>'s <see cref="DateTime.Kind"/> is not <see cref="DateTimeKind.Utc"/>.</para>
        /// </exception>
        public static double CalculateTimeProportion(DateTime point, DateTime check, double weight)
        {
            // Both times must be UTC so the tick difference is not shifted by a time-zone offset.
            if (point.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentOutOfRangeException("point", point, "Non-UTC date/time passed");
            }

            if (check.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentOutOfRangeException("check", check, "Non-UTC date/time passed");
            }

            // The result is 1 when the times match and falls as point moves after check. For
            // example, weight 0.5 with point two days after check gives 1 / (1 + 0.5 * 2) = 0.5.
            TimeSpan t = new TimeSpan(point.Ticks - check.Ticks); // if t > 0 then comparison time is less than point time
            // With check after point, t is negative, so the result can be above 1, infinite when
            // weight * days is exactly -1, or negative below that.
            return 1.0 / (1.0 + (weight * t.TotalDays));
        }

        #endregion
    }
}
