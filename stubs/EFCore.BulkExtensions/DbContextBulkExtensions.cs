// Stand-in for EFCore.BulkExtensions (not served here): the two calls DorisLocalDb makes, handed on
// to EF Core itself. Each adds or updates the range, saves, and leaves nothing tracked.
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions
{
    public static class DbContextBulkExtensions
    {
        public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            context.AddRange(entities);
            await context.SaveChangesAsync();
            context.ChangeTracker.Clear();
        }

        public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            context.UpdateRange(entities);
            context.SaveChanges();
            context.ChangeTracker.Clear();
        }
    }
}
